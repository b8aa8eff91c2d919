using System;
using System.Globalization;
using NotVisualBasic.FileIO;

namespace pos2camt54
{
	public class InputRevolut : InputBaseClass
	{
		private AccountForm ibox;

		public InputRevolut(string name) : base(name)
		{
			ibox = new AccountForm();
		}
		
		/// <summary>
		/// Each character adds two decimal places of c - 'A': "AB" gives 0*100 + 1 = 1. Input is
		/// cut to 10 characters.
		/// </summary>
		private ulong GenerateNumber(string x)
		{
			ulong returnValue = 0;
			
			if (x.Length > 10) 
				x = x.Substring(0,10);
						
			foreach (char c in x) 
			{
				returnValue = returnValue*100 + (ulong)(c - 'A');
			}
			
			return returnValue;
		}

		override public CardPaymentFile Parse(string fname, FileSource src, ProgramSettings settings)
		{
			CardPaymentFile file = new CardPaymentFile(fname);
			string[] fields = new string[0];
			int counter = 0;

			file.source = src;
			file.MerchantName = "Revolut_Karty";
			file.MerchantNumber = this.GenerateNumber(file.MerchantName.Substring(0,10)).ToString();
			file.FileDate = DateTime.Now;
			file.FileIndex = 0;

						
			using (CsvTextFieldParser parser = new CsvTextFieldParser(fname))
			{
				parser.TrimWhiteSpace = true;

				if (!parser.EndOfData)
				{
					fields = parser.ReadFields();
				}

				// The first row is the header and must have 22 columns. An empty file leaves
				// fields empty and fails here too.
				if (fields.Length != 22)
				{
					throw new Exception(FormatName + ": Zly pocet zaznamov v hlavicke suboru");
				}

				// loopujem riadky CSV
				while (!parser.EndOfData)
				{
					// posualvam kurzora ParseCSV zbytku CSV
					fields = parser.ReadFields();
					// counter is the 1-based data row number used in errors, not counting the
					// header.
					counter++;

					if (fields.Length != 22)
					{
						throw new Exception(FormatName + ": Zly pocet zaznamov v riadku " + counter);
					}

					// CSV 4. stlcpec - State sloupec
					if (fields[4] != "COMPLETED")
					{
						// Any row not COMPLETED aborts the whole file, not only that row.
						throw new Exception(FormatName + ": Spracovavame iba zaznamy v stave COMPLETED / riadok " + counter);
					}

					// CSV 17. stlpec - Payer sloupec
					// hlada danu rekordspolocnost podla nazvu (CardPaymentStoreRecord)
					CardPaymentStoreRecord store = file.GetStoreByName(fields[17]);
					
					// Stores are grouped by payer name. The first row of a payer fixes its
					// account, bank code and currency.
					if (store == null)
					{
						// vytvaram novy STORE
						store = new CardPaymentStoreRecord();
						
						// CSV 17. stlpec - Payer sloupec
						store.StoreName = fields[17];
					
						// nastavujem default nic (0-0000000000)
						string bankcode = "0";
					
						string accountnum = settings.GetRevolutAccount(store.StoreName);
						
						if (accountnum.Equals(string.Empty))
						{
							// ak je pole prazdne, nastavi na 0
							accountnum = "0";
							bankcode = "0";
							
							// vyzve uzivatela na vyplnenie
							ibox.Show("Číslo účtu pre meno " + store.StoreName, ref accountnum, ref bankcode);
							
							// Saved in the same "account/bank" form that the else branch splits.
							settings.AddRevolutAccount(store.StoreName, accountnum + "/" + bankcode);
						}
						else
						{
							try
							{
								string[] a = accountnum.Split('/');
								// Without a '/', a[1] throws before accountnum is reassigned, so
								// the whole stored text stays as the account and the bank code is
								// 0.
								bankcode = a[1]; // cislo banky je 2. v poradi
								accountnum = a[0];
							}
							catch { 
								bankcode = "0"; // default pri exceptione
							}						
						}
						
						store.StoreNumber = this.GenerateNumber(store.StoreName.Length > 5 ? store.StoreName.Substring(0,5) : store.StoreName).ToString();
						store.MerchantNumber = file.MerchantNumber;
						store.Account = accountnum;
						store.BankCode = bankcode;
						
						// CSV 13. stlpec - From Currency
						store.StoreCurrency = fields[13];
						
						file.StoreRecords.Add(store);
					}
					
					// When TryParse fails, the value is 0 and the row still counts in the totals.
					decimal rt_Amount = 0;
					decimal rt_Fee = 0;

					// CSV 14. stlpec - Amount
					Decimal.TryParse(
						fields[14],
						System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint,
						CultureInfo.InvariantCulture, out rt_Amount);
				
					// CSV 15. stlpec - fee
					Decimal.TryParse(
						fields[15],
						System.Globalization.NumberStyles.AllowLeadingSign | System.Globalization.NumberStyles.AllowDecimalPoint,
						CultureInfo.InvariantCulture, out rt_Fee);
					
					CardPaymentTransactionRecord trnCh = new CardPaymentTransactionRecord
					{
						// CSV 2. stlpec, 3. stlpec
						TimeStamp = DateTime.ParseExact(fields[2] + " " + fields[3], "yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
						
						// CSV 14. stlpec - Amount
						Netto = rt_Amount,
						
						// CSV 15. stlpec - fee
						Provision = rt_Fee,
						
						Brutto = rt_Amount + rt_Fee,
						Cashback = 0,
						// Revolut neposiela kod autorizacie z karty
						AuthCode = "",
					};
					
					// klasifikovanie typu transferu
					if (fields[5] == "CARD_PAYMENT" || fields[5] == "CARD_REFUND")
					{
						// Other transaction types leave CardOrOrder and Symbol unset.
						trnCh.CardOrOrder = fields[10];
						trnCh.Symbol = fields[9] + ": " + fields[6];
					}
					else if (fields[5] == "FEE")
					{
						trnCh.CardOrOrder = "";
						trnCh.Symbol = "Poplatky: " + fields[6];
					}
					else if (fields[5] == "TRANSFER")
					{
						trnCh.CardOrOrder = fields[7];
						trnCh.Symbol = fields[8] + ": " + fields[6];
					}					
					
					// sumarizacia
					store.TotalNetto += trnCh.Netto;
					store.TotalBrutto += trnCh.Brutto;
					store.TotalProvisions += trnCh.Provision;
					store.TotalCashback += trnCh.Cashback;

					file.TotalNetto += trnCh.Netto;
					file.TotalBrutto += trnCh.Brutto;
					file.TotalProvisions += trnCh.Provision;
					file.TotalCashback += trnCh.Cashback;

					store.TransactionRecords.Add(trnCh);
				}
			}
			
			return file;
		}

	}
}
