/*
 * Appends one semicolon-separated line per card payment transaction to a text file, optionally for
 * a single store account. LoadData must first set the static file that Export reads, and each
 * Export then raises the settings' export counter.
 */
using System.Globalization;
using System.IO;

namespace pos2camt54
{
	public static class AxaSExport
	{

		private static CardPaymentFile file;

		public static void LoadData(CardPaymentFile infile)
		{
			file = infile;
		}

		public static void Export(string FileName, string onlyAccount, ProgramSettings settings)
		{
			// pripisujeme, vsetko z jedneho dna ide do jedneho suboru
			using (StreamWriter outputFile = File.AppendText(FileName))
			{
				foreach (var store in file.StoreRecords)
				{
					// An empty onlyAccount selects every store; otherwise only stores whose
					// account matches exactly are written.
					if ((onlyAccount.Equals(string.Empty)) || ((onlyAccount.Equals(store.Account))))
					{
						foreach (var trns in store.TransactionRecords)
						{
							// Summary records fail the cast and are skipped, so only individual
							// payments produce lines.
							CardPaymentTransactionRecord trn = trns as CardPaymentTransactionRecord;
							if (trn != null)
							{
								outputFile.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0};{1:dd.MM.yyyy};{2};{3};{4};{5:dd.MM.yyyy HH:mm:ss};{6};{7};{8:0.00};{9:0.00};{10:0.00};{11}",
									settings.AxaSNumber,
									file.FileDate,
									store.Account,
									store.BankCode,
									store.StoreName,
									trn.TimeStamp,
									trn.CardOrOrder,
									trn.Symbol,
									trn.Brutto,
									trn.Provision,
									trn.Netto,
									store.StoreCurrency));
							}
						}
					}
				}
			}

			// dalsi export dostane dalsie cislo
			settings.AxaSNumber++;
		}

	}
}
