/*
 * Writes the card payments of the loaded file as a fixed-width text report: an FH header with
 * merchant and dates, one line per card payment, and an FT trailer with the line count and net
 * total. LoadData must be called first, because Export reads the static file field. A non-empty
 * onlyAccount limits the output to stores with that account.
 */
using System;
using System.Linq;
using System.IO;

namespace pos2camt54
{
	public static class TrxExport
	{

		private static CardPaymentFile file;

		public static void LoadData(CardPaymentFile infile)
		{
			file = infile;
		}

		public static void Export(string FileName, string onlyAccount)
		{
			using (StreamWriter outputFile = File.CreateText(FileName))
			{
				int counter = 0;
				decimal total = 0;

				outputFile.WriteLine(" FH {0}   {1}   {2:yyyy.MM.dd}       {3:yyyy.MM.dd}     ",
					file.MerchantNumber.PadRight(9),
					file.MerchantName.PadRight(30),
					file.FileDate,
					DateTime.Now);

				if (file.StoreRecords.Count() > 0)
				{

					foreach (var store in file.StoreRecords)
					{
						if (store.TransactionRecords.Any())
						{    // len ak ma zaznamy uctovane, nie ak je 0 zaznamov
							// An empty filter takes every store.
							if ((onlyAccount.Equals(string.Empty)) || ((onlyAccount.Equals(store.Account))))
							{
								foreach (var trns in store.TransactionRecords)
								{
									if (trns is CardPaymentTransactionRecord)
									{
										CardPaymentTransactionRecord trn = trns as CardPaymentTransactionRecord;
										counter++;
										total += trn.Netto;

										string Timestamp = trn.TimeStamp.ToString("yyMMddHHmmss");
										// Keeps the sequence number to four digits, so transaction
										// 10001 is written as 0001 after the timestamp.
										int TRXint = counter % 10000;
										string CardOrOrderMask;
										string TRXNote;
										// Characters 7 to 9 of Symbol select the card letter, and
										// unknown codes give X. Symbol must be at least 9
										// characters long.
										string trxType = trn.Symbol.Substring(6, 3);

										if (trxType == "222") { TRXNote = "M"; } // mastercard
										else if (trxType == "042") { TRXNote = "V"; } // visa
										else if (trxType == "062") { TRXNote = "D"; } // bankcard
										else if (trxType == "082") { TRXNote = "J"; } // jcb
										else { TRXNote = "X"; } // undefined

										// Keeps only the last four characters with asterisks in
										// front, so a 16-character value ending in 5678 becomes
										// eight asterisks followed by 5678.
										CardOrOrderMask = trn.CardOrOrder.Substring(trn.CardOrOrder.Length - 4);
										CardOrOrderMask = CardOrOrderMask.PadLeft(trn.CardOrOrder.Length - 4, '*');

										// Amounts are written as whole cents with no decimal
										// point, and the sign goes in its own column: -12.345
										// becomes - and 00001234. The provision is written without
										// any sign.
										outputFile.WriteLine("{0}{1:0000}   {2}  {3}      {4:yyyyMMdd}  {4:HHmmss}  {5}  {6}{7:00000000}     {8:0000000}    {9}{10:00000000}   {11}{12}",
											Timestamp,
											TRXint,
											trn.Terminal.PadRight(10),
											trn.AuthCode.PadRight(6),
											trn.TimeStamp,
											CardOrOrderMask.PadRight(19),
											trn.Brutto < 0 ? "-" : " ",
											Math.Truncate(Math.Abs(trn.Brutto) * 100),
											Math.Truncate(Math.Abs(trn.Provision) * 100),
											trn.Netto < 0 ? "-" : " ",
											Math.Truncate(Math.Abs(trn.Netto) * 100),
											store.StoreName.PadRight(30),
											TRXNote.PadRight(2));
									}
									else if (!(trns is CardPaymentSummaryRecord))
									{
										// Summary records are skipped silently. Any other record
										// type stops the export, and the using block closes the
										// partly written file.
										throw new Exception("Neznamy typ zaznamu: " + trns.GetType().Name);
									}


								} // koniec foreach transakcia
							}

						}

					}

				} // end if store.Count>0


				// The trailer counts only the card payment lines written and totals their Netto
				// values, again in cents with a separate sign column.
				outputFile.WriteLine(" FT {0}   {1:yyyy.MM.dd}           {2:0000000}       {3}{4:0000000000}",
					file.MerchantNumber.PadRight(9),
					file.FileDate,
					counter,
					total < 0 ? "-" : " ",
					Math.Truncate(Math.Abs(total) * 100));
			}
		}

	}
}
