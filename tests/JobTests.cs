/*
 * Runs pos2xml.exe end to end through the Exe helpers, much as a user would. Each test gets a
 * fresh temp folder with copies of data files and an empty out/. It starts the program in batch,
 * test or window mode, then checks the output files, the captured stdout or pos2xml.log. When a
 * test needs non-default settings, it saves them with Settings and starts the run inside that
 * using block with testSettings true. HOME is then left alone, so the process reads the same
 * registry, and the key is deleted once the block ends.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Pos2xml.Tests
{
	// ulohy z pohladu pouzivatela: pos2xml.exe v davkovom a testovacom mode, okno so suborom z prikazoveho riadku
	public class JobTests
	{
		[Fact]
		public void XmlCsobFromUnicard()
		{
			string dir = Exe.Folder("unicard.pos");
			Assert.Equal(0, Exe.Run(dir, "-batch", "unicard.pos", "out", "-csob"));
			string xml = Exe.Read(dir, "out/unicard_pos.XML");
			Assert.Contains("<firm_id>M000123</firm_id><firm_name><![CDATA[Firma Test s.r.o.]]></firm_name><date>2026-12-01</date><order>7</order>", xml);
			Assert.Contains("<bank_account>9876543210</bank_account><bank_code>0200</bank_code>", xml);
			Assert.Contains("<variable_symbol>000000042000003</variable_symbol><card_number>4999999999999999</card_number>", xml);
			Assert.Contains("<netto>19.70</netto><netto_CRDB>DB</netto_CRDB>", xml);
			Assert.Contains("<asoc>MC</asoc><sum_brutto_transaction_currency>130.00</sum_brutto_transaction_currency>", xml);
			Assert.Contains("<sum_firm_transaction>3</sum_firm_transaction>", xml);
			Assert.Contains("<sum_firm_netto>108.35</sum_firm_netto><sum_firm_netto_CRDB>CR</sum_firm_netto_CRDB>", xml);
			// The log records the chosen format and the output path relative to the working
			// folder.
			Assert.Contains("Subor vyexportovany vo formate 'XML (ČSOB)' ako 'out/unicard_pos.XML'", Exe.Read(dir, "pos2xml.log"));
			// subor bez pripony
			File.Copy(Path.Combine(dir, "unicard.pos"), Path.Combine(dir, "unicard"));
			// A copy named without an extension must still be accepted, with the same -csob
			// export.
			Assert.Equal(0, Exe.Run(dir, "-batch", "unicard", "out", "-csob"));
			// The output name comes from the input name with its dot replaced by an underscore:
			// "unicard.pos" becomes "unicard_pos.XML" and "unicard" becomes "unicard_.XML". The
			// content must match the first run exactly.
			Assert.Equal(xml, Exe.Read(dir, "out/unicard_.XML"));
		}

		[Fact]
		public void TrxFromUnicard()
		{
			string dir = Exe.Folder("unicard.pos");
			Assert.Equal(0, Exe.Run(dir, "-batch", "unicard.pos", "out", "-trx"));
			string[] lines = File.ReadAllLines(Path.Combine(dir, "out/unicard_TRX_pos.txt"));
			// The assertions put the FH header first and the FT trailer last.
			Assert.Equal(5, lines.Length);
			Assert.StartsWith(" FH M000123     Firma Test s.r.o.                2026.12.01", lines[0]);
			// Amounts are written in hundredths with zero padding and no decimal point: 100.00 as
			// 00010000, 1.50 as 0000150 and 98.50 as 00009850.
			Assert.Equal("2612010000000001   T0000001    A12345      20261201  000000  ********1234          00010000     0000150     00009850   Obchod Jeden                  M ", lines[1]);
			// Debit amounts carry a leading minus inside the padded field, for example -20.00 as
			// -00002000.
			Assert.Contains("-00002000     0000030    -00001970   Obchod Dva                    V ", lines[3]);
			Assert.Equal(" FT M000123     2026.12.01           0000003        0000010835", lines[4]);
		}

		[Fact]
		public void PayUFromUnicard()
		{
			string dir = Exe.Folder("unicard.pos");
			Assert.Equal(0, Exe.Run(dir, "-batch", "unicard.pos", "out", "-payu"));
			// The file is named after a summary: date, order number, association, a total of 130
			// (100.00 + 30.00 from its two transactions) and CR. Skip(1) drops the first line and
			// checks only the t rows and the closing w row.
			string[] mc = File.ReadAllLines(Path.Combine(dir, "out/20261201_01_MC_130_0_CR.csv"));
			Assert.Equal(new[] { "t;;;100.00;;;5412345678901234;;;;;;;;;-1.50;\"EUR\"", "t;;;30.00;;;4111111111111111;;;;;;;;;-0.45;\"EUR\"", "w;;;;;;;;;;;;;;;;" }, mc.Skip(1));
			Assert.Contains("t;;;-20.00;;;4999999999999999;;;;;;;;;-0.30;\"EUR\"", Exe.Read(dir, "out/20261201_02_VISA_20_0_DB.csv"));
			// Exactly two files are expected, MC and VISA, and nothing else in out/.
			Assert.Equal(2, Directory.GetFiles(Path.Combine(dir, "out")).Length);
			// transakcia po poslednom sumari ostava v rozpracovanom subore
			File.WriteAllLines(Path.Combine(dir, "unicard.pos"), File.ReadAllLines(Path.Combine(dir, "unicard.pos")).SelectMany(l => l.StartsWith("042")
				? new[] { l, "03T0000002  D22222202612010000000420000044999999999999999        0000000000010.00CR0000000000000.150000000000009.85CR" } : new[] { l }));
			// out/ is recreated so files from the first run cannot satisfy the next assertions.
			Directory.Delete(Path.Combine(dir, "out"), true);
			Directory.CreateDirectory(Path.Combine(dir, "out"));
			Assert.Equal(0, Exe.Run(dir, "-batch", "unicard.pos", "out", "-payu"));
			// The transaction added after the last summary line ends up as the last line of the
			// file for unfinished work.
			Assert.Equal("t;;;10.00;;;4999999999999999;;;;;;;;;-0.15;\"EUR\"", File.ReadAllLines(Path.Combine(dir, "out/20261201_rozpracovane.csv")).Last());
		}

		[Fact]
		public void C53FromUnicard()
		{
			string dir = Exe.Folder("unicard.pos");
			Assert.Equal(0, Exe.Run(dir, "-batch", "unicard.pos", "out", "-c53"));
			string xml = Exe.Read(dir, "out/unicard_pos.XML");
			Assert.Contains("<Document xmlns=\"urn:iso:std:iso:20022:tech:xsd:camt.053.001.02\"><BkToCstmrStmt>", xml);
			Assert.Contains("<Stmt><Id>S01</Id>", xml);
			// The IBAN is derived from account 1234567890 and bank code 1100; TestModePrintsIban
			// checks the same mapping.
			Assert.Contains("<Acct><Id><IBAN>SK7111000000001234567890</IBAN></Id><Ccy>EUR</Ccy></Acct>", xml);
			// 128.05 = 98.50 + 29.55, the two credit netto values of the first account.
			Assert.Contains("<Ntry><Amt Ccy=\"EUR\">128.05</Amt><CdtDbtInd>CRDT</CdtDbtInd><Sts>BOOK</Sts><BookgDt><Dt>2026-12-01</Dt></BookgDt>", xml);
			Assert.Contains("<Amt Ccy=\"EUR\">19.70</Amt><CdtDbtInd>DBIT</CdtDbtInd>", xml);
			// Splitting on "<Ntry>" gives one more piece than there are matches, so two entries
			// yield three pieces.
			Assert.Equal(2, xml.Split(new[] { "<Ntry>" }, StringSplitOptions.None).Length - 1);
			// Without joining, a separate POS file is written next to the statement.
			Assert.Contains("<netto>29.55</netto><netto_CRDB>CR</netto_CRDB>", Exe.Read(dir, "out/unicard_POS_pos.XML"));
		}

		[Fact]
		public void C53JoinedFromUnicard()
		{
			string dir = Exe.Folder("unicard.pos");
			using (new Settings(s => s.C53_joinFiles = true))
			{
				// testSettings is true so the process reads the joinFiles value just saved to the
				// registry.
				Assert.Equal(0, Exe.Run(dir, true, out _, "-batch", "unicard.pos", "out", "-c53"));
			}
			string xml = Exe.Read(dir, "out/unicard_pos.XML");
			// With joining, three entries appear and 98.50 becomes its own entry instead of part
			// of 128.05.
			Assert.Equal(3, xml.Split(new[] { "<Ntry>" }, StringSplitOptions.None).Length - 1);
			Assert.Contains("<Amt Ccy=\"EUR\">98.50</Amt><CdtDbtInd>CRDT</CdtDbtInd>", xml);
			Assert.Contains("<Amt Ccy=\"EUR\">19.70</Amt><CdtDbtInd>DBIT</CdtDbtInd>", xml);
			Assert.Contains("<AddtlNtryInf><![CDATA[4999999999999999 000000042000003]]></AddtlNtryInf>", xml);
			// With joining, no separate POS file is produced.
			Assert.False(File.Exists(Path.Combine(dir, "out/unicard_POS_pos.XML")));
		}

		[Fact]
		public void CsvCsobGathersOneDay()
		{
			string dir = Exe.Folder("unicard.pos");
			File.Copy(Path.Combine(dir, "unicard.pos"), Path.Combine(dir, "druhy.pos"));
			// Start quotes every argument and runs without a shell, so the pattern "*.pos" reaches
			// the program unexpanded.
			Assert.Equal(0, Exe.Run(dir, "-batch", "*.pos", "out", "-csv"));
			// Both inputs share one day, so they are gathered into a single COTO file.
			string[] lines = File.ReadAllLines(Path.Combine(dir, "out/CO261201.COTO"));
			Assert.Equal(6, lines.Length);
			Assert.Equal("1;01.12.2026;1234567890;1100;Obchod Jeden;01.12.2026 00:00:00;5412345678901234;000000222000001;100.00;1.50;98.50;EUR", lines[0]);
			Assert.Equal("1;01.12.2026;1234567890;1100;Obchod Jeden;01.12.2026 00:00:00;4111111111111111;000000042000002;30.00;0.45;29.55;EUR", lines[1]);
			Assert.Equal("1;01.12.2026;9876543210;0200;Obchod Dva;01.12.2026 00:00:00;4999999999999999;000000042000003;-20.00;0.30;-19.70;EUR", lines[2]);
			// The last three lines match the first three except for the leading field, which is 2
			// instead of 1.
			Assert.Equal(lines.Take(3).Select(l => "2" + l.Substring(1)), lines.Skip(3));
		}

		[Fact]
		public void MaskWithAccountInFileName()
		{
			string dir = Exe.Folder("unicard.pos");
			File.Copy(Path.Combine(dir, "unicard.pos"), Path.Combine(dir, "druhy.pos"));
			// ExportAccountToName makes one file per input and account, with the account in the
			// name.
			using (new Settings(s => s.ExportAccountToName = true))
			{
				Assert.Equal(0, Exe.Run(dir, true, out _, "-batch", "*.pos", "out"));
			}
			// The names are sorted ordinally because Directory.GetFiles returns no guaranteed
			// order.
			Assert.Equal(new[] { "druhy_1234567890_pos.XML", "druhy_9876543210_pos.XML", "unicard_1234567890_pos.XML", "unicard_9876543210_pos.XML" },
				Directory.GetFiles(Path.Combine(dir, "out")).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
			string xml = Exe.Read(dir, "out/druhy_9876543210_pos.XML");
			Assert.Contains("Obchod Dva", xml);
			Assert.DoesNotContain("Obchod Jeden", xml);
			// The file for account 9876543210 holds only its single 20.00 transaction.
			Assert.Contains("<sum_firm_transaction>1</sum_firm_transaction><sum_firm_brutto_transaction_currency>20.00</sum_firm_brutto_transaction_currency>", xml);
		}

		[Fact]
		public void BackupMovesInputToOriginal()
		{
			string dir = Exe.Folder("unicard.pos");
			using (new Settings(s => s.SaveToOriginal = true))
			{
				Assert.Equal(0, Exe.Run(dir, true, out _, "-batch", "unicard.pos", "out", "-trx"));
			}
			// The input is moved into an original/ folder under the working folder, not copied.
			Assert.True(File.Exists(Path.Combine(dir, "original/unicard.pos")));
			Assert.False(File.Exists(Path.Combine(dir, "unicard.pos")));
		}

		[Fact]
		public void RevolutUsesSavedAccounts()
		{
			string dir = Exe.Folder("revolut.csv");
			// Accounts are saved under the names that occur in the CSV, and the export matches
			// them by name.
			using (new Settings(s => { s.AddRevolutAccount("Jan Novak", "1234567890/1100"); s.AddRevolutAccount("Eva Mala", "2222222222/0900"); }))
			{
				Assert.Equal(0, Exe.Run(dir, true, out _, "-batch", "revolut.csv", "out", "-camt"));
			}
			string xml = Exe.Read(dir, "out/revolut_csv.XML");
			Assert.Contains("<merchant_name><![CDATA[Jan Novak]]></merchant_name><firm_identificator>", xml);
			Assert.Contains("<bank_account>1234567890</bank_account><bank_code>1100</bank_code>", xml);
			Assert.Contains("<bank_account>2222222222</bank_account><bank_code>0900</bank_code>", xml);
			Assert.Contains("<invoice_number>Visa: Nakup</invoice_number><card_number>459999******1234</card_number><brutto_transaction_currency>25.00</brutto_transaction_currency>", xml);
			// The ampersand in the name is escaped as &amp; in the XML.
			Assert.Contains("<invoice_number>Firma X &amp; Y: Vratenie</invoice_number><card_number>REF123</card_number>", xml);
			Assert.Contains("<netto>10.00</netto><netto_CRDB>DB</netto_CRDB>", xml);
			Assert.Contains("Nacitanie suboru 'revolut.csv', Revolut, z prikazoveho riadku.", Exe.Read(dir, "pos2xml.log"));
		}

		[Fact]
		public void TestModePrintsIban()
		{
			string dir = Exe.Folder();
			// Output is captured from stdout; HOME points to the temp folder, so no test settings
			// are read.
			Assert.Equal(0, Exe.Run(dir, false, out string output, "-test", "-account", "1234567890", "-bank", "1100"));
			Assert.Contains("1234567890/1100->SK7111000000001234567890", output);
			// Without -account and -bank, test mode exits with 1.
			Assert.Equal(1, Exe.Run(dir, "-test"));
		}

		[Theory]
		[InlineData("unicard.pos out navyse", "Nemame spravny pocet parametrov")]
		[InlineData("unicard.pos chyba", "Vystupny adresar 'chyba' neexistuje")]
		[InlineData("zly.txt out", "Unicard: Unicard: Zly text v subore zly.txt na riadku 1")]
		[InlineData("unicard.pos out", "-> 'out/unicard_pos.XML'")]
		public void BatchErrorsEndWithMinusOne(string args, string logged)
		{
			string dir = Exe.Folder("unicard.pos");
			File.WriteAllText(Path.Combine(dir, "zly.txt"), "zly obsah");
			Directory.CreateDirectory(Path.Combine(dir, "out/unicard_pos.XML"));    // zapis vystupu zlyha
			// The expected 255 is -1 as a process exit code, truncated to one byte.
			Assert.Equal(255, Exe.Run(dir, new[] { "-batch" }.Concat(args.Split(' ')).ToArray()));
			string log = Exe.Read(dir, "pos2xml.log");
			// The log quotes every argument; for "unicard.pos out" the expected text is "-batch"
			// "unicard.pos" "out".
			Assert.Contains("program spusteny s parametrami \"-batch\" \"" + args.Replace(" ", "\" \"") + "\"", log);
			Assert.Contains(logged, log);
		}

		[Fact]
		public void WindowLoadsFilesFromCommandLine()
		{
			string dir = Exe.Folder("unicard.pos");
			string log = Path.Combine(dir, "pos2xml.log");
			// No -batch is passed, so the program opens its window and stays running.
			using (new Settings(s => s.OutputDirectory = dir))
			using (var p = Exe.Start(dir, true, "unicard.pos"))
			{
				// The log is polled every 100 ms, up to 300 times (about 30 seconds), until the
				// load message appears.
				for (int i = 0; i < 300 && !(File.Exists(log) && File.ReadAllText(log).Contains("Nacitanie")); i++) Thread.Sleep(100);
				Assert.False(p.HasExited);
				// The window never exits by itself, so the process is killed before the settings
				// are deleted.
				p.Kill();
			}
			Assert.Contains("Nacitanie suboru 'unicard.pos', Unicard, z prikazoveho riadku.", File.ReadAllText(log));
		}
	}
}
