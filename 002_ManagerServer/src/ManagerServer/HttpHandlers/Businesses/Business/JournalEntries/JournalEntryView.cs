/*
 * Renders a read-only HTML page for one journal entry, found by Key among the file's objects. If
 * no entry matches, the page redirects to the journal entries list instead. Otherwise it builds an
 * account lookup, picks the display currency and writes some CSS. It then writes a header panel
 * with Edit, print/email and Clone buttons. Last comes a printable block with the date, reference
 * and narration, a table of lines with debit and credit totals, and any notes.
 */
using HttpFramework;
using HttpFramework.Html;
using ManagerServer.Extensions;
using Manager.Globalization;
using Manager.Model;
using Manager.Query;
using System;
using System.Linq;
using System.Net;

namespace ManagerServer.HttpHandlers.Businesses.Business.JournalEntries
{
    internal sealed class JournalEntryView : HtmlResource
    {
        /// <summary>
        /// Identifies the entry to show: it is compared with each JournalEntry's Key in Get, and no
        /// match leads to the redirect.
        /// </summary>
        public Guid Key;

        public override void Get()
        {
            using (new Template(this, Strings.Journal_entry))
            {
                // SingleOrDefault gives null when no entry has this Key, and throws if more than
                // one does.
                var entry = Objects.Get(FileID.Value).OfType<JournalEntry>().SingleOrDefault(x => x.Key == Key);
                if (entry == null)
                {
                    // Only the redirect location is set. Returning here still disposes the
                    // Template, so the page wrapper is closed.
                    Response.RedirectLocation = new JournalEntries { FileID = FileID }.ToUrl();
                    return;
                }
                // Keyed by account Key so each line's account name can be looked up. ToDictionary
                // throws if two accounts share a Key.
                var accounts = this.GetAccounts().ToDictionary(x => x.Key);
                var taxCodes = Manager.Query.TaxCodes.GetTaxCodes(Objects, FileID.Value).ToDictionary(x => x.Key);
                var defaultCurrency = this.GetBaseCurrencyGuid();
                // Currency stays null when there is no base currency, even if the entry names one.
                // With a base currency, the entry's own currency wins when set, else the base is
                // used. For example: base B and entry null gives B, base B and entry E gives E,
                // and no base gives null.
                Guid? currency;
                currency = null;
                if (defaultCurrency.HasValue)
                {
                    var value = entry.Currency;
                    currency = value.HasValue ? value : defaultCurrency;
                }
                using (Style())
                {
                    // Under print media, h3 headings inside div.frame are left-aligned at 24pt.
                    Write("@media print { div.frame h3 { text-align: left; font-size: 24pt } }");
                    Write("table.invoice-lines td.description { padding: 5px; padding-left: 10px }");
                    Write("table.invoice-lines td.account { padding: 5px; padding-left: 10px }");
                    Write("table.invoice-lines td.amount { padding: 5px; padding-right: 10px; text-align: right }");
                }
                using (Div(@class: "panel panel-default"))
                {
                    using (var panelHeading = Div(@class: "panel-heading"))
                    {
                        using (Span(@class: "header")) Write(Strings.Journal_entry);
                        Write("&nbsp;&nbsp;");
                        // Edit passes this entry's Key, plus a referrer back to this page.
                        using (A(href: new JournalEntryForm { FileID = FileID, Key = Key, Referrer = this.ToReferrer() }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold"))
                        {
                            Write(Strings.Edit);
                        }
                        Write("&nbsp;");
                        this.WritePrintEmailButtons(Strings.Journal_entry);
                        Write("&nbsp;");
                        // Clone passes the entry as Source instead of Key. Its referrer is a
                        // JournalEntryView with no Key, and AppendKeyToReferrer is set.
                        using (A(href: new JournalEntryForm { FileID = FileID, Source = Key, Referrer = new JournalEntryView { FileID = FileID }.ToReferrer(), AppendKeyToReferrer = true }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold"))
                        {
                            Write(Strings.Clone);
                        }
                    }
                    using (var frame = Div(@class: "panel-body well"))
                    using (Div(id: "printable-content", @class: "panel", style: "max-width: 800px; font-size: 12px; padding: 30px"))
                    {
                        using (H1(style: "margin-bottom: 20px; margin-top: 0px")) Write(Strings.Journal_entry);
                        using (Table(style: "width: 100%"))
                        using (Tr())
                        {
                            // The Date cell is always written. The Reference and Narration cells
                            // are added only when non-blank, so this row has one to three cells.
                            using (Td(style: "line-height: 175%"))
                            {
                                Write("<b>" + Strings.Date + "</b>");
                                Br();
                                Write(entry.Date.ToLocalShortDisplayString());
                            }
                            if (!string.IsNullOrWhiteSpace(entry.Reference))
                            {
                                using (Td(style: "line-height: 175%"))
                                {
                                    Write("<b>" + Strings.Reference + "</b>");
                                    Br();
                                    // User-entered text is HTML-encoded, while the localized
                                    // labels are written as they are.
                                    Write(WebUtility.HtmlEncode(entry.Reference));
                                }
                            }
                            if (!string.IsNullOrWhiteSpace(entry.Narration))
                            {
                                using (Td(style: "line-height: 175%"))
                                {
                                    Write("<b>" + Strings.Narration + "</b>");
                                    Br();
                                    Write(WebUtility.HtmlEncode(entry.Narration));
                                }
                            }
                        }
                        // The Description column appears only when at least one line has a
                        // non-blank description; it is false when Lines is null. The header, each
                        // body row, the spacer row and the totals row all test this same flag, so
                        // their column counts stay equal.
                        var displayTransactionLineDescription = entry.Lines != null && entry.Lines.Any(x => !string.IsNullOrWhiteSpace(x.Description));
                        using (Table(@class: "invoice-lines", style: "width: 100%; margin-top: 40px; border-spacing: 0px; margin-bottom: 0px; border-top: 1px solid #000; border-right: 1px solid #000"))
                        {
                            using (THead())
                            using (Tr())
                            {
                                using (Th(style: "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; padding-left: 10px; text-align: left; vertical-align: top")) Write("<b>" + Strings.Account + "</b>");
                                if (displayTransactionLineDescription) using (Th(style: "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px")) Write("<b>" + Strings.Description + "</b>");
                                using (Th(style: "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 80px; text-align: center")) Write("<b>" + Strings.Debit + "</b>");
                                using (Th(style: "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 80px; text-align: center")) Write("<b>" + Strings.Credit + "</b>");
                            }
                            using (TBody())
                            {
                                // With null Lines the body stays empty, and neither the spacer row
                                // nor the totals row is written.
                                if (entry.Lines != null)
                                {
                                    foreach (var transactionLine in entry.Lines)
                                    {
                                        using (Tr())
                                        {
                                            // The account cell is always written but left empty
                                            // when the line has no account or its account is not
                                            // in the lookup.
                                            using (Td(@class: "account", style: "border-left: 1px solid #000; vertical-align: top")) if (transactionLine.Account.HasValue && accounts.ContainsKey(transactionLine.Account.Value)) Write(WebUtility.HtmlEncode(accounts[transactionLine.Account.Value].Name));
                                            if (displayTransactionLineDescription)
                                            {
                                                using (Td(@class: "account", style: "border-left: 1px solid #000; vertical-align: top")) Write(WebUtility.HtmlEncode(transactionLine.Description));
                                            }
                                            using (Td(@class: "amount", style: "border-left: 1px solid #000; vertical-align: top")) Write(transactionLine.Debit.ToCurrencyString(currency));
                                            using (Td(@class: "amount", style: "border-left: 1px solid #000; vertical-align: top")) Write(transactionLine.Credit.ToCurrencyString(currency));
                                        }
                                    }
                                    // A spacer row of non-breaking spaces whose bottom borders
                                    // close off the line columns above the totals.
                                    using (Tr())
                                    {
                                        using (Td(style: "border-left: 1px solid #000; border-bottom: 1px solid #000")) Write("&nbsp;");
                                        if (displayTransactionLineDescription) using (Td(style: "border-left: 1px solid #000; border-bottom: 1px solid #000")) Write("&nbsp;");
                                        using (Td(style: "border-left: 1px solid #000; border-bottom: 1px solid #000")) Write("&nbsp;");
                                        using (Td(style: "border-left: 1px solid #000; border-bottom: 1px solid #000")) Write("&nbsp;");
                                    }
                                    using (Tr())
                                    {
                                        // Empty cells under Account (and Description when shown)
                                        // push the two totals under the Debit and Credit columns.
                                        using (Td(style: "padding: 5px; text-align: right; padding-right: 10px")) { }
                                        if (displayTransactionLineDescription)
                                        {
                                            using (Td(style: "padding: 5px; text-align: right; padding-right: 10px")) { }
                                        }
                                        // Null amounts count as 0. For example, debits 100, null
                                        // and 50 give a total of 150, formatted in the same
                                        // currency as the lines.
                                        using (Td(@class: "amount", style: "border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px")) Write("<b>" + entry.Lines.Sum(x => x.Debit ?? 0).ToCurrencyString(currency) + "</b>");
                                        using (Td(@class: "amount", style: "border-left: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000; width: 100px")) Write("<b>" + entry.Lines.Sum(x => x.Credit ?? 0).ToCurrencyString(currency) + "</b>");
                                    }
                                }
                            }
                        }
                        using (Table(style: "width: 100%; margin-top: 20px"))
                        using (Tr())
                        {
                            if (!string.IsNullOrWhiteSpace(entry.Notes))
                            {
                                using (Td())
                                using (Div(style: "line-height: 175%"))
                                {
                                    using (Span(style: "font-weight: bold")) Write(Strings.Notes);
                                    Br();
                                    // Encoding happens before newlines are turned into br tags, so
                                    // the inserted tags are not themselves encoded.
                                    Write(WebUtility.HtmlEncode(entry.Notes).Replace("\n", "<br />"));
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
