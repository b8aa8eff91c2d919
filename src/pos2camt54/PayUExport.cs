using System;
using System.Linq;
using System.Globalization;
using System.IO;

namespace pos2camt54
{
	/// <summary>
	/// Writes one CSV per 04 summary. Transactions collect in a work file, and each summary closes
	/// it and renames it to its final name.
	/// </summary>
	public static class PayUExport
	{

		private const string HeaderConst = "Operacia;Datum;Transakcia;Ciastka;Zostatok;Zmena_zostatku;VS;Popis;Ucet;Mesto;PSC;Telefon;E-mail;Adr;Meno;Provizia;Mena";

		private static CardPaymentFile file;

		public static void LoadData(CardPaymentFile infile)
		{
			file = infile;
		}

		public static void Export(string FilePath, ProgramSettings settings)
		{
			int index = 0;
			StreamWriter outputFile;
			// Work file name comes from FileDate, e.g. 20261201_rozpracovane.csv. FilePath is
			// concatenated directly, so it must end with a separator.
			string outFileName = string.Format("{0:yyyyMMdd}_rozpracovane.csv", file.FileDate);

			// najskor vytvorim dajake zahlavie do noveho suboru (neskor sa zmaze)
			outputFile = File.AppendText(FilePath + outFileName);
			outputFile.WriteLine(HeaderConst);
			outputFile.Close();

			if (file.StoreRecords.Count() > 0)
			{

				foreach (var store in file.StoreRecords)
				{
					foreach (var trns in store.TransactionRecords)
					{
						if (trns is CardPaymentTransactionRecord)
						{
							// transakcii 
							outputFile = File.AppendText(FilePath + outFileName);
							outputFile.WriteLine("t;;;{0};;;{1};;;;;;;;;-{2};\"EUR\"",
								trns.Brutto.ToString("F2", CultureInfo.InvariantCulture),
								((CardPaymentTransactionRecord)trns).CardOrOrder.TrimStart(new char[] { '0' }),
								trns.Provision.ToString("F2", CultureInfo.InvariantCulture));
							outputFile.Close();
						}
						else if (trns is CardPaymentSummaryRecord)
						{
							// sumarbik na konci dna 
							index++;

							string DB = "CR";
							decimal SUMA = trns.Brutto;
							// The file name carries the absolute amount; the sign goes into CR/DB.
							if (SUMA < 0) { DB = "DB"; SUMA = -(SUMA); } // zmena znamienka

							// Date, sequence, association, whole euros, cents, CR/DB: 130.00 CR
							// gives 20261201_01_MC_130_0_CR.csv.
							string outFileName2 = string.Format("{0:yyyyMMdd}_{1:D2}_{2}_{3:F0}_{4:F0}_{5}.csv",
								file.FileDate,
								index,
								((CardPaymentSummaryRecord)trns).Assocciation,
								// zistime EURA a CENTY, bez toho, aby sme skonvertovali na string a neskor naspat
								decimal.Truncate(SUMA),
								(SUMA * 100) % 100,
								DB);

							// najskor vytvorim sumarbik v rozpracovanom
							outputFile = File.AppendText(FilePath + outFileName);
							outputFile.WriteLine("w;;;;;;;;;;;;;;;;");
							outputFile.Close();

							// presuniem sumarbik do vzorenho a konciaeho
							File.Move(FilePath + outFileName, FilePath + outFileName2);

							// vygenerujem novy header do suboru s rozpracvanou
							outputFile = File.AppendText(FilePath + outFileName);
							outputFile.WriteLine(HeaderConst);
							outputFile.Close();
						}

					}
				}
			}

			// ak by celym dnom neprisli ziadne transakcie a suumarbiky, tak treba zmazat nepotrebny subor
			if (File.Exists(FilePath + outFileName) && File.ReadLines(FilePath + outFileName).All(l => l == HeaderConst))
			{
				File.Delete(FilePath + outFileName);
			}



		}
	}
}
