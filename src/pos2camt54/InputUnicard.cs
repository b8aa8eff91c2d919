/*
 * Reads a fixed-width ASCII card-payment statement line by line and builds a CardPaymentFile from
 * it. Parse dispatches on each line's two-character record type: 01 and 06 fill the file header
 * and control totals, and 02 opens a store record. 03 and 04 append transactions and terminal
 * summaries to that store, 05 closes it with store totals and adds it to the file, and 07 adds
 * special categories. The current store and the last 03 terminal are carried across lines, so a
 * store's 02 must come before its 03, 04 and 05 records. Amounts are unsigned text followed by a
 * two-character marker, where "DB" negates the value.
 */
using System;
using System.IO;
using System.Text;
using System.Globalization;

namespace pos2camt54
{
	public class InputUnicard : InputBaseClass
	{
		public InputUnicard(string name) : base(name)
		{
		}

		public override CardPaymentFile Parse(string fname, FileSource src, ProgramSettings settings)
		{
			string[] fl = System.IO.File.ReadAllLines(fname, System.Text.Encoding.ASCII);

			// analýza POS súboru
			CardPaymentFile cpayf = new CardPaymentFile(fname);
			// Store between its 02 and 05 records; null until the first 02 line is met.
			CardPaymentStoreRecord cstore = null;
			// Terminal of the most recent 03 transaction, which Parse04 copies into the following
			// summary record.
			string Terminal = string.Empty;

			cpayf.source = src;

			// One-based line counter, used only in error messages.
			int aline = 0;
			foreach (string line in fl)
			{
				aline++;
				// A fresh store is created on each 02 and added to the file only when its 05
				// arrives, so a store without a 05 never reaches StoreRecords. Empty lines are
				// skipped, and any other text throws with the format name, file and line number.
				if (line.StartsWith("01", StringComparison.InvariantCulture)) { Parse01(cpayf, aline, line); }
				else if (line.StartsWith("02", StringComparison.InvariantCulture)) { cstore = new CardPaymentStoreRecord(); Parse02(cstore, aline, line); }
				else if (line.StartsWith("03", StringComparison.InvariantCulture)) { CardPaymentTransactionRecord trn = new CardPaymentTransactionRecord(); Parse03(trn, aline, line); Terminal = trn.Terminal; cstore.TransactionRecords.Add(trn); }
				else if (line.StartsWith("04", StringComparison.InvariantCulture)) { CardPaymentSummaryRecord smm = new CardPaymentSummaryRecord(); Parse04(smm, aline, line, Terminal); cstore.TransactionRecords.Add(smm); }
				else if (line.StartsWith("05", StringComparison.InvariantCulture)) { Parse05(cstore, aline, line); cpayf.StoreRecords.Add(cstore); }
				else if (line.StartsWith("06", StringComparison.InvariantCulture)) { Parse06(cpayf, aline, line); }
				else if (line.StartsWith("07", StringComparison.InvariantCulture)) { CardSpecialCategory cscat = new CardSpecialCategory(); Parse07(cscat, aline, line); cpayf.cats.Add(cscat); }
				else if (line.Length != 0) { throw new Exception(FormatName + ": Zly text v subore " + fname + " na riadku " + aline.ToString() + ": " + line); }
			}
			return cpayf;
		}

		/// <summary>
		/// metóda pre spracovanie zaznamu 01 hlavicka suboru
		/// </summary>
		private void Parse01(CardPaymentFile file, int aline, string line)
		{
			// Any Substring past the end of a short line throws, and the exception is rewrapped
			// with the line number.
			try
			{
				// Zero-based columns: merchant number 2–17, name 18–47, date yyyy-MM-dd at 48–57,
				// file index 58–63. A bad date falls back to today and a bad index to 0.
				file.MerchantNumber = line.Substring(2, 16).Trim();
				file.MerchantName = line.Substring(18, 30).Trim();
				if (!DateTime.TryParseExact(line.Substring(48, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out file.FileDate)) { file.FileDate = DateTime.Today; }
				if (!Int32.TryParse(line.Substring(58, 6).Trim(), out file.FileIndex)) { file.FileIndex = 0; }
			}
			catch (Exception ex) { throw new Exception("Spracovanie zaznamu 01 na riadku " + aline.ToString(), ex); }
		}
		/// <summary>
		/// metóda pre spracovanie zaznamu 06 - kontrolný súčet
		/// </summary>
		private void Parse06(CardPaymentFile file, int aline, string line)
		{
			try
			{
				// Brutto is at 24–39 with marker 40–41, provisions at 42–57 with no marker, and
				// netto at 58–73 with marker 74–75. An unparseable amount is left at zero by
				// TryParse. For example, "          125.50" followed by "DB" gives -125.50.
				decimal.TryParse(line.Substring(24, 16), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out file.TotalBrutto);
				if (line.Substring(40, 2) == "DB") { file.TotalBrutto = -file.TotalBrutto; }

				decimal.TryParse(line.Substring(42, 16), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out file.TotalProvisions);

				decimal.TryParse(line.Substring(58, 16), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out file.TotalNetto);
				if (line.Substring(74, 2) == "DB") { file.TotalNetto = -file.TotalNetto; }

				// Cashback na rovnakom podklade ako Brutto (vratane jeho znamienka)
				if (line.Length > 76)
				{
					decimal.TryParse(line.Substring(76, 12), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out file.TotalCashback);
					if (line.Substring(88, 2) == "DB") { file.TotalCashback = -file.TotalCashback; }
				}

			}
			catch (Exception ex) { throw new Exception("Spracovanie zaznamu 06 na riadku " + aline.ToString() + "(" + ex.Message + ")", ex); }  
		}

		/// <summary>
		/// metóda pre spracovanie zaznamu 02 zaciatok prevadzky
		/// </summary>
		private void Parse02(CardPaymentStoreRecord store, int aline, string line)
		{
			try
			{
				// The layout is chosen by exact length. 88 and 100 share the same columns with a
				// 30-character name. 98 widens the name to 40, which shifts every later field by
				// 10. Only the 100-character form carries a currency (88–93); the others set EUR.
				if (line.Length == 88)
				{
					store.StoreNumber = line.Substring(2, 16).Trim();
					store.StoreName = line.Substring(18, 30).Trim();
					store.MerchantNumber = line.Substring(48, 16).Trim();
					store.Account = line.Substring(64, 20).Trim();
					store.BankCode = line.Substring(84, 4).Trim();
					store.StoreCurrency = "EUR";
				}
				else if (line.Length == 98)
				{
					store.StoreNumber = line.Substring(2, 16).Trim();
					store.StoreName = line.Substring(18, 40).Trim();
					store.MerchantNumber = line.Substring(58, 16).Trim();
					store.Account = line.Substring(74, 20).Trim();
					store.BankCode = line.Substring(94, 4).Trim();
					store.StoreCurrency = "EUR";
				}
				else if(line.Length == 100)
				{
					store.StoreNumber = line.Substring(2, 16).Trim();
					store.StoreName = line.Substring(18, 30).Trim();
					store.MerchantNumber = line.Substring(48, 16).Trim();
					store.Account = line.Substring(64, 20).Trim();
					store.BankCode = line.Substring(84, 4).Trim();
					store.StoreCurrency = line.Substring(88, 6).Trim();
				}
				else
				{
					throw new Exception("Nespravna dlzka zaznamu (ma byt 88/98/100 znakov)");
				}
			}
			catch (Exception ex)
			{
				// The error is rewrapped with the line number and inner message, plus any
				// key=value pairs found in the inner exception's Data dictionary.
				string msg = "Spracovanie zaznamu 02 na riadku " + aline.ToString() + "(" + ex.Message + ")";
				if (ex.Data.Count > 0)
				{
					msg += ": ";
					foreach (System.Collections.DictionaryEntry item in ex.Data)
					{
						msg += item.Key?.ToString() + "=" + item.Value?.ToString() + "; ";
					}
				}
				throw new Exception(msg, ex);
			}
		}

		/// <summary>
		/// metóda pre spracovanie zaznamu 05 - suhrn predajne
		/// </summary>
		private void Parse05(CardPaymentStoreRecord store, int aline, string line)
		{
			try
			{
				decimal.TryParse(line.Substring(24, 16), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out store.TotalBrutto);
				if (line.Substring(40, 2) == "DB") { store.TotalBrutto = -store.TotalBrutto; }
				decimal.TryParse(line.Substring(42, 16), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out store.TotalProvisions);
				decimal.TryParse(line.Substring(58, 16), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out store.TotalNetto);
				if (line.Substring(74, 2) == "DB") { store.TotalNetto = -store.TotalNetto; }

				// Cashback na rovnakom podklade ako Brutto (vratane jeho znamienka)
				if (line.Length > 76)
				{
					decimal.TryParse(line.Substring(76, 12), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out store.TotalCashback);
					if (line.Substring(88, 2) == "DB") { store.TotalCashback = -store.TotalCashback; }
				}

			}
			catch (Exception ex) { throw new Exception("Spracovanie zaznamu 05 na riadku " + aline.ToString() + "(" + ex.Message + ")", ex); }
		}

		/// <summary>
		/// metóda pre spracovanie zaznamu 03 transakcia
		/// </summary>
		private void Parse03(CardPaymentTransactionRecord trans, int aline, string line)
		{
			try
			{
				string dfmt;
				bool bTimeSec = false;
				bool bLongCurNumber = false;
				bool bLongCashback = false;

				// Length selects the variant: 123 and 137 carry seconds in the timestamp, 131 and
				// 137 append cashback, and 133 adds 16 characters before Brutto.
				switch (line.Length)
				{
					case 117: bTimeSec = false; bLongCurNumber = false; bLongCashback = false; break;
					case 123: bTimeSec = true; bLongCurNumber = false; bLongCashback = false; break;
					case 131: bTimeSec = false; bLongCurNumber = false; bLongCashback = true; break;
					case 133: bTimeSec = false; bLongCurNumber = true; bLongCashback = false; break;
					case 137: bTimeSec = true; bLongCurNumber = false; bLongCashback = true; break;
					default: throw new Exception("Nespravna dlzka zaznamu (ma byt 117/123/131/134/137 znakov)");
				}

				// Offsets and lengths, in order: terminal, auth code, date, symbol, card/order,
				// brutto, brutto marker, provision, netto, netto marker, cashback, cashback
				// marker.
				int[] start = new int[] { 2, 12, 18, 26, 41, 65, 81, 83, 99, 115, 117, 129 };
				int[] dlzka = new int[] { 10, 6, 8, 15, 24, 16, 2, 16, 16, 2, 12, 2 };

				// Seconds add six characters to the timestamp, so every field after it moves by 6.
				// In a 123-character line, for example, the netto marker goes from 115 to 121 and
				// ends exactly at 123.
				if (bTimeSec) { for (int i = 3; i < start.Length; i++) { start[i] = start[i] + 6; } }
				// In the 133-character form, fields from Brutto onward move by 16, so the netto
				// marker lands at 131 and ends at 133.
				if (bLongCurNumber) { for (int i = 5; i < start.Length; i++) { start[i] = start[i] + 16; } }

				trans.Terminal = line.Substring(start[0], dlzka[0]).Trim();
				trans.AuthCode = line.Substring(start[1], dlzka[1]);
				dfmt = bTimeSec ? "yyyyMMddHHmmss" : "yyyyMMdd";
				// The date is read with the format's own length (8 or 14), not dlzka[2], and local
				// time is assumed. An invalid date throws, whereas an unparseable amount just
				// stays zero.
				if (!DateTime.TryParseExact(line.Substring(start[2], dfmt.Length), dfmt, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out trans.TimeStamp)) { throw new Exception("Zly udaj datumu/casu"); }
				
				trans.Symbol = line.Substring(start[3], dlzka[3]).Trim();
				trans.CardOrOrder = line.Substring(start[4], dlzka[4]).Trim();

				decimal.TryParse(line.Substring(start[5], dlzka[5]), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out trans.Brutto);
				if (line.Substring(start[6], dlzka[6]) == "DB") { trans.Brutto = -trans.Brutto; }

				decimal.TryParse(line.Substring(start[7], dlzka[7]), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out trans.Provision);

				decimal.TryParse(line.Substring(start[8], dlzka[8]), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out trans.Netto);
				if (line.Substring(start[9], dlzka[9]) == "DB") { trans.Netto = -trans.Netto; }

				// Cashback na rovnakom podklade ako Brutto (vratane jeho znamienka)
				if (bLongCashback)
				{
					decimal.TryParse(line.Substring(start[10], dlzka[10]), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out trans.Cashback);
					if (line.Substring(start[11], dlzka[11]) == "DB") { trans.Cashback = -trans.Cashback; }
				}
			}
			catch (Exception ex) { throw new Exception("Spracovanie zaznamu 03 na riadku " + aline.ToString() + "(" + ex.Message + ")", ex); }
		}

		/// <summary>
		/// metóda pre spracovanie zaznamu 04 - suhrn terminalu
		/// </summary>
		private void Parse04(CardPaymentSummaryRecord summ, int aline, string line, string terminal)
		{
			try
			{
				bool bLongCashback = false;
				bool bReserved = false;

				// 68 is the base layout, 82 appends cashback and its marker, and 84 inserts 16
				// reserved characters after the association code.
				switch (line.Length)
				{
					case 68: bLongCashback = false; break;
					case 82: bLongCashback = true; break;
					case 84: bLongCashback = false; bReserved = true; break;
					default: throw new Exception("Nespravna dlzka zaznamu (ma byt 68/82 znakov)");
				}

				// f is a running cursor. In the 68-character form it reads ID 2–11, association
				// 12–15, brutto 16–31, marker 32–33, provision 34–49, netto 50–65 and marker
				// 66–67, ending at 68.
				int f = 2;
				// The terminal comes from the last 03 line read, not from this record. It is an
				// empty string if no 03 came first.
				summ.Terminal = terminal;
				summ.ID = line.Substring(f, 10).Trim(); f += 10;
				summ.Assocciation = line.Substring(f, 4).Trim(); f += 4;
				if (bReserved) { f += 16; }
				decimal.TryParse(line.Substring(f, 16), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out summ.Brutto); f += 16;
				if (line.Substring(f, 2) == "DB") { summ.Brutto = -summ.Brutto; } f += 2;
				decimal.TryParse(line.Substring(f, 16), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out summ.Provision); f += 16;
				decimal.TryParse(line.Substring(f, 16), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out summ.Netto); f += 16;
				if (line.Substring(f, 2) == "DB") { summ.Netto = -summ.Netto; } f += 2;

				// Cashback na rovnakom podklade ako Brutto (vratane jeho znamienka)
				if (bLongCashback)
				{
					// In the 82-character form, cashback sits at 68–79 and its marker at 80–81.
					decimal.TryParse(line.Substring(f, 12), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out summ.Cashback); f += 12;
					if (line.Substring(f, 2) == "DB") { summ.Cashback = -summ.Cashback; } f += 2;
				}

			}
			catch (Exception ex) { throw new Exception("Spracovanie zaznamu 04 na riadku " + aline.ToString() + "(" + ex.Message + ")", ex); }
		}

		/// <summary>
		/// metóda pre spracovanie zaznamu 07 - špecifické transakcie
		/// </summary>
		public void Parse07(CardSpecialCategory cat, int aline, string line)
		{
			try
			{
				// Category is at 18–21, count at 22–31, brutto at 54–69 with marker 70–71,
				// provisions at 72–87, and netto at 88–103 with marker 104–105. Columns 2–17 and
				// 32–53 are not read.
				cat.TransCategory = line.Substring(18, 4).Trim();
				Int32.TryParse(line.Substring(22, 10).Trim(), out cat.TransCount);
				decimal.TryParse(line.Substring(54, 16), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out cat.Brutto);
				if (line.Substring(70, 2) == "DB") { cat.Brutto = -cat.Brutto; }
				decimal.TryParse(line.Substring(72, 16), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out cat.Provisions);
				decimal.TryParse(line.Substring(88, 16), System.Globalization.NumberStyles.Currency, CultureInfo.InvariantCulture, out cat.Netto);
				if (line.Substring(104, 2) == "DB") { cat.Netto = -cat.Netto; }
				// Any currency other than EUR at 106–111 rejects the line. A line shorter than 112
				// characters fails on this Substring.
				if ((line.Substring(106, 6)).Trim() != "EUR") { throw new Exception("Mena zaznamu nieje EUR"); }
			}
			catch (Exception ex) { throw new Exception("Spracovanie zaznamu 07 na riadku " + aline.ToString() + ": " + ex.Message); }
		}
	}
}
