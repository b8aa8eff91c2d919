/*
 * Writes a card-payment report as an XML file from a CardPaymentFile held in a static field, so
 * LoadData must run before Export. Export walks the file's store records, optionally keeping only
 * one bank account. For each store it groups the records by terminal, renders transaction and
 * summary records through TransactionBlock and SummaryBlock, and then writes a per-store total.
 * Store totals are summed into a firm total written after the stores, followed by one block per
 * special category. All amounts use two decimals and the invariant culture, and most are written
 * as absolute values with a separate CR or DB flag.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace pos2camt54
{
    public static class C54Export
    {
        /// <summary>
        /// Shared by every call to Export. It is set only through LoadData and read without a null
        /// check, so it must be loaded first. Being static, one loaded file serves all later
        /// exports until it is replaced.
        /// </summary>
        static CardPaymentFile file;

        public static void LoadData(CardPaymentFile infile)
        {
            file = infile;
        }

        /// <summary>
        /// Renders one transaction record as a single indented XML line. expandempty decides what
        /// happens to an empty invoice, variable symbol or card number: with true it is still
        /// written as an empty pair such as &lt;card_number&gt;&lt;/card_number&gt;, with false the
        /// element is left out.
        /// </summary>
        public static string TransactionBlock(CardPaymentTransactionRecord trans, bool expandempty)
        {
            // The date and the time are formatted separately because the time element is optional.
            string timestamp = trans.TimeStamp.ToString("yyyyMMdd");
            string tstime = trans.TimeStamp.ToString("HHmmss");

            // The card number and a textual symbol pass through SecurityElement.Escape, so
            // characters such as < and & become XML entities; a purely numeric symbol needs no
            // escaping.
            string invoice, numbers, card = System.Security.SecurityElement.Escape(trans.CardOrOrder);
            // A symbol made only of ASCII digits is written as a variable symbol, and anything
            // else as an invoice number; for example 12345 goes to variable_symbol and INV-7 goes
            // to invoice_number. An empty symbol passes All, so it takes the numeric branch with
            // an empty value.
            if (trans.Symbol.All(c => (c >= '0' && c <= '9')))
            {
                // je to cislo => variable symbol
                invoice = string.Empty;
                numbers = trans.Symbol;
            }
            else
            {
                // je to text => invoice
                invoice = System.Security.SecurityElement.Escape(trans.Symbol);
                numbers = string.Empty;
            }
            // This amounts to numbers being non-empty or expandempty being set, which is the same
            // rule as the two checks below.
            if (numbers.Length > 0 || expandempty && (numbers.Length == 0))
                numbers = "<variable_symbol>" + numbers + "</variable_symbol>";
            if (invoice.Length > 0 || (expandempty && (invoice.Length == 0)))
                invoice = "<invoice_number>" + invoice + "</invoice_number>";
            if (card.Length > 0 || (expandempty && (card.Length == 0)))
                card = "<card_number>" + card + "</card_number>";

            // A time of exactly 12:00:00 is treated as no time and the time element is dropped
            // entirely. Any other time, such as 093015, is written as <time>093015</time>.
            if (tstime != "120000")
                tstime = "<time>" + tstime + "</time>";
            else
                tstime = string.Empty;
            
            // The element order is fixed: header fields, time, invoice, variable symbol, card,
            // then amounts. Brutto is written twice with the same value, IF and AF are constant
            // zeros, and the fee keeps its sign. Brutto, netto and cashback are written as
            // absolute values with CR for zero or positive and DB for negative; for example Brutto
            // -12.5 gives 12.50 and DB.
            string str = string.Empty
            + "     " + string.Format("<transaction><type>03</type><terminal_id>{0}</terminal_id><auth_code>{1}</auth_code><date>{2}</date>{3}", trans.Terminal, trans.AuthCode, timestamp, tstime)
            + (string.Format("{0}{1}{2}", invoice, numbers, card))
            + string.Format("<brutto_transaction_currency>{0}</brutto_transaction_currency><brutto_account_currency>{0}</brutto_account_currency>", (Math.Abs(trans.Brutto)).ToString("0.00", CultureInfo.InvariantCulture))
            + string.Format("<brutto_CRDB>{0}</brutto_CRDB><IF>0.00</IF><AF>0.00</AF><fee>{1}</fee>", (trans.Brutto >= 0) ? "CR" : "DB", trans.Provision.ToString("0.00", CultureInfo.InvariantCulture))
            + string.Format("<netto>{0}</netto><netto_CRDB>{1}</netto_CRDB>", (Math.Abs(trans.Netto)).ToString("0.00", CultureInfo.InvariantCulture), (trans.Netto >= 0) ? "CR" : "DB")
            + string.Format("<cashback>{0}</cashback><cashback_CRDB>{1}</cashback_CRDB>", (Math.Abs(trans.Cashback)).ToString("0.00", CultureInfo.InvariantCulture), (trans.Cashback >= 0) ? "CR" : "DB")
            + string.Format("</transaction>");
            return str;
        }

        /// <summary>
        /// Renders a summary record found among a store's transaction records as one card_total
        /// line of type 04. Amounts follow the same rules as TransactionBlock: absolute values with
        /// CR/DB, a signed fee, and IF and AF fixed at zero.
        /// </summary>
        public static string SummaryBlock(CardPaymentSummaryRecord summ)
        {
            // C54 - sumar
            string str = string.Empty
            + "     " + (string.Format("<card_total><type>04</type><num_sum>{0}</num_sum><asoc>{1}</asoc>", summ.ID, summ.Assocciation))
            + (string.Format("<sum_brutto_transaction_currency>{0}</sum_brutto_transaction_currency>", (Math.Abs(summ.Brutto)).ToString("0.00", CultureInfo.InvariantCulture)))
            + (string.Format("<sum_brutto_account_currency>{0}</sum_brutto_account_currency><sum_brutton_CRDB>{1}</sum_brutton_CRDB>"
                , (Math.Abs(summ.Brutto)).ToString("0.00", CultureInfo.InvariantCulture)
                , (summ.Brutto >= 0) ? "CR" : "DB"))
            + (string.Format("<sum_IF>0.00</sum_IF><sum_AF>0.00</sum_AF><sum_fee>{0}</sum_fee>", summ.Provision.ToString("0.00", CultureInfo.InvariantCulture)))
            + (string.Format("<sum_netto>{0}</sum_netto><sum_netto_CRDB>{1}</sum_netto_CRDB>"
                , (Math.Abs(summ.Netto)).ToString("0.00", CultureInfo.InvariantCulture)
                , (summ.Netto >= 0) ? "CR" : "DB"))
            + (string.Format("<sum_cashback>{0}</sum_cashback><sum_cashback_CRDB>{1}</sum_cashback_CRDB>"
                , (Math.Abs(summ.Cashback)).ToString("0.00", CultureInfo.InvariantCulture)
                , (summ.Cashback >= 0) ? "CR" : "DB"))
            + (string.Format("</card_total>"));
            return str;
        }

        /// <summary>
        /// Renders one special category as a type 07 line tagged with the firm identifier. Both
        /// currency elements are fixed to EUR, and the absolute brutto appears twice, the second
        /// time with its CR/DB flag.
        /// </summary>
        public static string TransactionCategorySummary(string firm, CardSpecialCategory cat)
        {
            string str = string.Empty
            + " " + (string.Format("<report_transaction_category><type>07</type><firm_id>{0}</firm_id>", firm))
            + (string.Format("<transaction_category>{0}</transaction_category><sum_transaction>{1}</sum_transaction>", cat.TransCategory, cat.TransCount))
            + (string.Format("<sum_brutto_transaction_currency>{0}</sum_brutto_transaction_currency><transaction_currency>EUR</transaction_currency>"
                , (Math.Abs(cat.Brutto)).ToString("0.00", CultureInfo.InvariantCulture)))
            + (string.Format("<sum_brutto>{0}</sum_brutto><sum_brutto_CRDB>{1}</sum_brutto_CRDB>"
                , (Math.Abs(cat.Brutto)).ToString("0.00", CultureInfo.InvariantCulture)
                , (cat.Brutto >= 0) ? "CR" : "DB"))
            + (string.Format("<sum_fee>{0}</sum_fee>", cat.Provisions.ToString("0.00", CultureInfo.InvariantCulture)))
            + (string.Format("<sum_netto>{0}</sum_netto><sum_netto_CRDB>{1}</sum_netto_CRDB>"
                , (Math.Abs(cat.Netto)).ToString("0.00", CultureInfo.InvariantCulture)
                , (cat.Netto >= 0) ? "CR" : "DB"))
            + (string.Format("<account_currency>EUR</account_currency></report_transaction_category>"));
            return str;
        }

        /// <summary>
        /// Writes the whole report to FileName, creating or overwriting the file. An empty
        /// onlyAccount exports every store; otherwise only stores whose Account equals it exactly
        /// are exported. From settings, only ExportEmptyTags is used here.
        /// </summary>
        public static void Export(string FileName, ProgramSettings settings, string onlyAccount)
        {
            // The using block disposes the writer, flushing what has been written, even when an
            // exception leaves the loops early.
            using (StreamWriter sw = File.CreateText(FileName))
            {
                string filedate = file.FileDate.ToString("yyyy-MM-dd");
                // sumar firmy iba za exportovane strediska
                int firmtnas = 0;
                // firmtnas counts transaction records only, and summary records are excluded, just
                // as in each store total.
                decimal firmbrutto = 0, firmprovisions = 0, firmnetto = 0, firmcashback = 0;

                sw.WriteLine(@"<?xml version=""1.0"" encoding=""utf-8""?><report>");
                // The merchant name goes into a CDATA section instead of being escaped, so
                // characters like & appear in it literally.
                sw.WriteLine(@" <firm_header><type>01</type><firm_id>{0}</firm_id><firm_name><![CDATA[{1}]]></firm_name><date>{2}</date><order>{3}</order></firm_header>", file.MerchantNumber, file.MerchantName, filedate, file.FileIndex);

                // The merchants wrapper depends only on whether any stores exist, so it is still
                // written, empty, when onlyAccount matches none of them.
                if (file.StoreRecords.Count > 0)
                {
                    sw.WriteLine(@" <merchants>");
                    foreach (CardPaymentStoreRecord store in file.StoreRecords)
                    {
                        if (onlyAccount.Equals(string.Empty) || onlyAccount.Equals(store.Account))
                        {
                            // jeden merchant
                            List<string> termarray = new List<string>();
                            foreach (CardPaymentTransactionOrSummaryRecord trs in store.TransactionRecords)
                            {
                                termarray.Add(trs.Terminal);
                            }
                            // Distinct keeps first-seen order, so terminals appear in the order in
                            // which their first record occurs in the store.
                            string[] distinctterminals = termarray.Distinct().ToArray();

                            sw.WriteLine(@"  <merchant><merchant_header><type>02</type><merchant_id>{0}</merchant_id><merchant_name><![CDATA[{1}]]></merchant_name><firm_identificator>{2}</firm_identificator><bank_account>{3}</bank_account><bank_code>{4}</bank_code><transaction_currency>EUR</transaction_currency><account_currency>EUR</account_currency></merchant_header>",
                                store.StoreNumber, store.StoreName, store.MerchantNumber, store.Account, store.BankCode);
                            // A store with no records gets no terminals element but still receives
                            // a merchant_total with a zero count.
                            if (distinctterminals.Any())
                            {
                                sw.WriteLine(@"   <terminals>");
                                foreach (string ter in distinctterminals)
                                {
                                    sw.WriteLine(string.Empty + @"    <terminal>");
                                    // Each terminal rescans all of the store's records, so records
                                    // keep their original order within a terminal; with 3
                                    // terminals and 100 records, the terminal test runs 300 times.
                                    foreach (CardPaymentTransactionOrSummaryRecord trs in store.TransactionRecords)
                                    {
                                        if (trs.Terminal == ter)
                                        {
                                            if (trs is CardPaymentTransactionRecord)
                                            {
                                                sw.WriteLine(TransactionBlock((CardPaymentTransactionRecord)trs, settings.ExportEmptyTags));
                                            }
                                            else if (trs is CardPaymentSummaryRecord)
                                            {
                                                sw.WriteLine(SummaryBlock((CardPaymentSummaryRecord)trs));
                                            }
                                            else
                                            {
                                                // A record that is neither kind aborts the export,
                                                // and whatever was written before it stays in the
                                                // file.
                                                throw new Exception("Neznamy typ zaznamu: " + trs.GetType().Name);
                                            }
                                        }
                                    }
                                    sw.WriteLine(@"    </terminal>");
                                }
                                sw.WriteLine(@"   </terminals>");
                            }
                            // The count covers transaction records only, while the amounts come
                            // from the store's own totals rather than from summing the rendered
                            // lines.
                            int numberoftnas = store.TransactionRecords.Count(ar => ar is CardPaymentTransactionRecord);
                            sw.Write(@"   <merchant_total><type>05</type><merchant_id>{0}</merchant_id><sum_merchant_transaction>{1}</sum_merchant_transaction>"
                                , store.StoreNumber, numberoftnas);
                            sw.Write(@"<sum_merchant_brutto_transaction_currency>{0}</sum_merchant_brutto_transaction_currency><sum_merchant_brutto_account_currency>{0}</sum_merchant_brutto_account_currency>"
                                , Math.Abs(store.TotalBrutto).ToString("0.00", CultureInfo.InvariantCulture));
                            sw.Write(@"<sum_merchant_brutto_CRDB>{0}</sum_merchant_brutto_CRDB><sum_merchant_IF>0.00</sum_merchant_IF><sum_merchant_AF>0.00</sum_merchant_AF>"
                                , (store.TotalBrutto >= 0) ? "CR" : "DB");
                            sw.Write(@"<sum_merchant_fee>{0}</sum_merchant_fee><sum_merchant_netto>{1}</sum_merchant_netto><sum_merchant_netto_CRDB>{2}</sum_merchant_netto_CRDB>"
                                , store.TotalProvisions.ToString("0.00", CultureInfo.InvariantCulture)
                                , Math.Abs(store.TotalNetto).ToString("0.00", CultureInfo.InvariantCulture)
                                , (store.TotalNetto >= 0) ? "CR" : "DB");
                            sw.Write(@"<sum_merchant_cashback>{0}</sum_merchant_cashback><sum_merchant_cashback_CRDB>{1}</sum_merchant_cashback_CRDB>", Math.Abs(store.TotalCashback).ToString("0.00", CultureInfo.InvariantCulture), (store.TotalCashback >= 0) ? "CR" : "DB");
                            sw.WriteLine(@"</merchant_total>");
                            firmtnas += numberoftnas;
                            firmbrutto += store.TotalBrutto; firmprovisions += store.TotalProvisions; firmnetto += store.TotalNetto; firmcashback += store.TotalCashback;

                            sw.WriteLine(@"  </merchant>");
                        }
                    }
                    sw.WriteLine(@" </merchants>");
                }

                // basket summary
                sw.Write(@" <firm_total><type>06</type><firm_id>{0}</firm_id><sum_firm_transaction>{1}</sum_firm_transaction>"
                    , file.MerchantNumber, firmtnas);
                sw.Write(@"<sum_firm_brutto_transaction_currency>{0}</sum_firm_brutto_transaction_currency><transaction_currency>EUR</transaction_currency>"
                    , Math.Abs(firmbrutto).ToString("0.00", CultureInfo.InvariantCulture));
                sw.Write(@"<sum_firm_brutto_account_currency>{0}</sum_firm_brutto_account_currency><sum_firm_brutto_CRDB>{1}</sum_firm_brutto_CRDB>"
                    , Math.Abs(firmbrutto).ToString("0.00", CultureInfo.InvariantCulture), (firmbrutto >= 0) ? "CR" : "DB");
                sw.Write(@"<sum_firm_IF>0.00</sum_firm_IF><sum_firm_AF>0.00</sum_firm_AF><sum_firm_fee>{0}</sum_firm_fee>"
                    , firmprovisions.ToString("0.00", CultureInfo.InvariantCulture));
                sw.Write(@"<sum_firm_netto>{0}</sum_firm_netto><sum_firm_netto_CRDB>{1}</sum_firm_netto_CRDB>"
                    , Math.Abs(firmnetto).ToString("0.00", CultureInfo.InvariantCulture), (firmnetto >= 0) ? "CR" : "DB");
                sw.Write(@"<sum_firm_cashback>{0}</sum_firm_cashback><sum_firm_cashback_CRDB>{1}</sum_firm_cashback_CRDB><account_currency>EUR</account_currency>"
                    , Math.Abs(firmcashback).ToString("0.00", CultureInfo.InvariantCulture), (firmcashback >= 0) ? "CR" : "DB");
                sw.WriteLine(@" </firm_total>");

                // Category blocks are written after firm_total regardless of the account filter,
                // so they are not narrowed to the exported stores.
                foreach (CardSpecialCategory cat in file.cats)
                {
                    sw.WriteLine(TransactionCategorySummary(file.MerchantNumber, cat));
                }

                sw.WriteLine(@"</report>");
            }
        }

    }

    /// <summary>
    /// Plain data holder for one category line. TransactionCategorySummary reads all five fields,
    /// writing Brutto and Netto as absolute values with CR/DB flags and Provisions with its sign.
    /// </summary>
    public class CardSpecialCategory
    {
        public string TransCategory;
        public int TransCount;
        public decimal Brutto, Provisions, Netto;
    }

}
