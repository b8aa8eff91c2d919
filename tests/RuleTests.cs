/*
 * Tests the input parsers and IBAN helpers directly, with no separate process. Fixed-width Unicard
 * lines of chosen lengths are built, written to a temp file and parsed, then the one store and its
 * records are checked. Revolut CSV rows are checked for the messages they are rejected with.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using pos2camt54;
using Xunit;

namespace Pos2xml.Tests
{
	// pravidla vstupnych formatov a IBAN
	public class RuleTests
	{
		/// <summary>
		/// 2+16+30+16+20+4 gives 88 characters, the shortest accepted 02 record.
		/// </summary>
		static readonly string Store02 = "02" + "S1".PadRight(16) + "Obchod".PadRight(30) + "M1".PadRight(16) + "1234567890".PadRight(20) + "1100";
		static readonly string End05 = "05".PadRight(76);

		/// <summary>
		/// Pads to 16 characters with zeros: 1.5m becomes "0000000000001.50".
		/// </summary>
		static string Amount(decimal value)
		{
			return value.ToString("0.00", CultureInfo.InvariantCulture).PadLeft(16, '0');
		}

		static string Write(params string[] lines)
		{
			string fname = Path.GetTempFileName();
			File.WriteAllLines(fname, lines);
			return fname;
		}

		static CardPaymentStoreRecord Unicard(params string[] lines)
		{
			// Single() requires the file to produce exactly one store.
			return new InputUnicard("Unicard").Parse(Write(lines), FileSource.FileFromCommandLine, null).StoreRecords.Single();
		}

		[Theory]
		[InlineData(88, 30, "", "EUR")]
		[InlineData(98, 40, "", "EUR")]
		[InlineData(100, 30, "CZK   XXXXXX", "CZK")]
		public void Unicard02Lengths(int length, int nameLength, string tail, string currency)
		{
			// A 40-character name gives 98 characters. A 12-character tail gives 100, and the
			// currency is then read from the tail instead of defaulting to EUR.
			string line = "02" + "S1".PadRight(16) + "Obchod".PadRight(nameLength) + "M1".PadRight(16) + "1234567890".PadRight(20) + "1100" + tail;
			Assert.Equal(length, line.Length);
			CardPaymentStoreRecord store = Unicard(line, End05);
			Assert.Equal("Obchod", store.StoreName);
			Assert.Equal("M1", store.MerchantNumber);
			Assert.Equal("1234567890", store.Account);
			Assert.Equal("1100", store.BankCode);
			Assert.Equal(currency, store.StoreCurrency);
		}

		[Theory]
		[InlineData(117, false, false, false)]
		[InlineData(123, true, false, false)]
		[InlineData(131, false, false, true)]
		[InlineData(133, false, true, false)]
		[InlineData(137, true, false, true)]
		public void Unicard03Lengths(int length, bool seconds, bool longCard, bool cashback)
		{
			// Base length 2+10+6+8+15+24+16+2+16+16+2 = 117. Seconds add 6 (123), cashback adds 14
			// (131), a long card field adds 16 (133), and seconds with cashback give 137.
			string line = "03" + "T1".PadRight(10) + "AUTH01" + (seconds ? "20261201123456" : "20261201") + "123".PadRight(15)
				+ "4111".PadRight(longCard ? 40 : 24) + Amount(100m) + "CR" + Amount(1.5m) + Amount(98.5m) + "DB" + (cashback ? "000000010.00DB" : "");
			Assert.Equal(length, line.Length);
			CardPaymentTransactionRecord trn = (CardPaymentTransactionRecord)Unicard(Store02, line, End05).TransactionRecords.Single();
			Assert.Equal(seconds ? new DateTime(2026, 12, 1, 12, 34, 56) : new DateTime(2026, 12, 1), trn.TimeStamp);
			Assert.Equal("T1", trn.Terminal);
			Assert.Equal("123", trn.Symbol);
			Assert.Equal("4111", trn.CardOrOrder);
			Assert.Equal(100m, trn.Brutto);
			Assert.Equal(1.5m, trn.Provision);
			// The DB suffix makes netto negative, while brutto marked CR stays positive.
			Assert.Equal(-98.5m, trn.Netto);
			Assert.Equal(cashback ? -10m : 0m, trn.Cashback);
		}

		[Theory]
		[InlineData(68, "", "")]
		[InlineData(82, "", "000000005.00CR")]
		[InlineData(84, "RESERVED", "")]
		public void Unicard04Lengths(int length, string reserved, string cashback)
		{
			// Base length 2+10+4+16+2+16+16+2 = 68. The reserved field adds 16 (84) and cashback
			// adds 14 (82).
			string line = "04" + "1".PadRight(10) + "VISA" + (reserved.Length > 0 ? reserved.PadRight(16) : "") + Amount(50m) + "DB" + Amount(0.75m) + Amount(49.25m) + "DB" + cashback;
			Assert.Equal(length, line.Length);
			CardPaymentSummaryRecord summ = (CardPaymentSummaryRecord)Unicard(Store02, line, End05).TransactionRecords.Single();
			Assert.Equal("VISA", summ.Assocciation);
			Assert.Equal(-50m, summ.Brutto);
			Assert.Equal(0.75m, summ.Provision);
			Assert.Equal(-49.25m, summ.Netto);
			Assert.Equal(cashback.Length > 0 ? 5m : 0m, summ.Cashback);
		}

		[Theory]
		[InlineData("02", 90, "Spracovanie zaznamu 02 na riadku 2(Nespravna dlzka zaznamu")]
		[InlineData("03", 118, "Spracovanie zaznamu 03 na riadku 2(Nespravna dlzka zaznamu")]
		[InlineData("04", 70, "Spracovanie zaznamu 04 na riadku 2(Nespravna dlzka zaznamu")]
		[InlineData("99", 20, "Unicard: Zly text v subore")]
		public void UnicardRejectsBadLines(string type, int length, string message)
		{
			// Lengths 90, 118 and 70 fall between or beside the accepted lengths, and type 99 is
			// unknown.
			Exception ex = Assert.Throws<Exception>(() => Unicard(Store02, type.PadRight(length), End05));
			Assert.StartsWith(message, ex.Message);
		}

		[Theory]
		[InlineData(21, 22, "COMPLETED", "Revolut: Zly pocet zaznamov v hlavicke suboru")]
		[InlineData(22, 21, "COMPLETED", "Revolut: Zly pocet zaznamov v riadku 1")]
		[InlineData(22, 22, "PENDING", "Revolut: Spracovavame iba zaznamy v stave COMPLETED / riadok 1")]
		public void RevolutRejectsBadRows(int headerColumns, int rowColumns, string state, string message)
		{
			string[] row = Enumerable.Repeat("x", rowColumns).ToArray();
			// Column 4 holds the state, and only COMPLETED rows are accepted.
			row[4] = state;
			string fname = Write(string.Join(",", Enumerable.Repeat("h", headerColumns)), string.Join(",", row));
			Exception ex = Assert.Throws<Exception>(() => new InputRevolut("Revolut").Parse(fname, FileSource.FileFromCommandLine, null));
			Assert.Equal(message, ex.Message);
		}

		[Fact]
		public void IbanRules()
		{
			// A lowercase country code is accepted.
			Assert.Equal("CZ6508000000192000145399", Iban.IbanFromAccount("cz", "19", "2000145399", "0800"));
			// An unsupported country yields an empty string, not an exception.
			Assert.Equal("", Iban.IbanFromAccount("DE", "0", "1234567890", "1100"));
			Assert.True(Iban.ValidateIban("SK7111000000001234567890"));
			// Changing the check digits from 71 to 72 fails validation.
			Assert.False(Iban.ValidateIban("SK7211000000001234567890"));
			Assert.False(Iban.ValidateIban("DE89370400440532013000"));
		}
	}
}
