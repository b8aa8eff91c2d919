/*
 * Writes a camt.053 bank statement XML file from the loaded card payment file, with one Stmt per
 * selected store. In joined mode each payment's net amount becomes its own entry. Otherwise each
 * store gets one entry with its total net amount, and C54Export afterwards writes the individual
 * payments to a separate camt.054 file. LoadData must run before Export, which reads the shared
 * static file.
 */
using System;
using System.Globalization;
using System.IO;

namespace pos2camt54
{
    public static class C53Export
    {
        static CardPaymentFile file;

        public static void LoadData(CardPaymentFile infile)
        {
            file = infile;
        }

        // jeden pohyb na ucte (Ntry)
        static string EntryBlock(decimal amount, string currency, DateTime date, string text)
        {
            string dt = date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
            // The sign picks the direction and only the magnitude is printed: -12.5 gives 12.50
            // with DBIT, while zero and positive amounts count as CRDT. The same date is used for
            // booking and value date, and the text sits in CDATA.
            return string.Empty
            + "   " + string.Format("<Ntry><Amt Ccy=\"{0}\">{1}</Amt><CdtDbtInd>{2}</CdtDbtInd><Sts>BOOK</Sts>"
                , currency, Math.Abs(amount).ToString("0.00", CultureInfo.InvariantCulture), (amount >= 0) ? "CRDT" : "DBIT")
            + string.Format("<BookgDt><Dt>{0}</Dt></BookgDt><ValDt><Dt>{0}</Dt></ValDt><AddtlNtryInf><![CDATA[{1}]]></AddtlNtryInf></Ntry>", dt, text);
        }

        public static void Export(string FileName, string PosFileName, string onlyAccount, ProgramSettings settings)
        {
            // One creation timestamp, in local time, is shared by the group header and every
            // statement.
            string now = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);

            using (StreamWriter sw = File.CreateText(FileName))
            {
                sw.WriteLine(@"<?xml version=""1.0"" encoding=""utf-8""?><Document xmlns=""urn:iso:std:iso:20022:tech:xsd:camt.053.001.02""><BkToCstmrStmt>");
                // The message id joins merchant number, file date as yyyyMMdd and file index with
                // no separator.
                sw.WriteLine(@" <GrpHdr><MsgId>{0}{1}{2}</MsgId><CreDtTm>{3}</CreDtTm></GrpHdr>"
                    , file.MerchantNumber, file.FileDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture), file.FileIndex, now);

                foreach (CardPaymentStoreRecord store in file.StoreRecords)
                {
                    if (onlyAccount.Equals(string.Empty) || onlyAccount.Equals(store.Account))
                    {
                        sw.WriteLine(@"  <Stmt><Id>{0}</Id><CreDtTm>{1}</CreDtTm><Acct><Id><IBAN>{2}</IBAN></Id><Ccy>{3}</Ccy></Acct>"
                            , store.StoreNumber, now, Iban.IbanFromAccount("SK", "0", store.Account, store.BankCode), store.StoreCurrency);

                        if (settings.C53_joinFiles)
                        {
                            // spojene: kazda POS platba je pohybom na ucte
                            foreach (CardPaymentTransactionOrSummaryRecord trs in store.TransactionRecords)
                            {
                                CardPaymentTransactionRecord trn = trs as CardPaymentTransactionRecord;
                                if (trn != null)
                                    sw.WriteLine(EntryBlock(trn.Netto, store.StoreCurrency, trn.TimeStamp, trn.CardOrOrder + " " + trn.Symbol));
                            }
                        }
                        else
                        {
                            // oddelene: na ucte je suma strediska, POS platby idu do C54
                            sw.WriteLine(EntryBlock(store.TotalNetto, store.StoreCurrency, file.FileDate, store.StoreName));
                        }
                        sw.WriteLine(@"  </Stmt>");
                    }
                }

                sw.WriteLine(@"</BkToCstmrStmt></Document>");
            }

            // In separate mode the C54 file is written after the statement file is closed, using
            // the same file and account filter.
            if (!settings.C53_joinFiles)
            {
                C54Export.LoadData(file);
                C54Export.Export(PosFileName, settings, onlyAccount);
            }
        }
    }
}
