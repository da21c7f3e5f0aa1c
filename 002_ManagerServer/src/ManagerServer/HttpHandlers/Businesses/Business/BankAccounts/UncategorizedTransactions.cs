/*
 * Lists the payment and receipt lines on one bank account whose account is unset or is not among
 * the business's accounts (with the Suspense key removed), then lets the user assign them in bulk.
 * Get gathers those lines into Row objects, newest first, applies the optional search Term and the
 * Skip/Take paging, and matches each shown row against the stored BankRule objects. Only rows with
 * a matching rule get a checkbox and hidden inputs carrying the rule's account and tax code. Post
 * reads those inputs back into FormData, writes the account and tax code onto each checked line
 * that is still uncategorized, saves the parent object and redirects.
 */
using HttpFramework;
using HttpFramework.Html;
using ManagerServer.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using Manager.Globalization;
using Manager.Model;

namespace ManagerServer.HttpHandlers.Businesses.Business.BankAccounts
{
    /// <summary>
    /// Handler for the uncategorized transactions page; its public fields are bound from the query
    /// string and reused when building links back to this page.
    /// </summary>
    internal sealed class UncategorizedBankTransactions : HtmlResource
    {
        /// <summary>
        /// Key of the bank account whose payments (by credit account) and receipts (by debit
        /// account) are listed.
        /// </summary>
        public Guid BankAccount;
        /// <summary>
        /// Paging offset and page size; Get defaults them to 0 and 50 when absent.
        /// </summary>
        public int? Skip;
        public int? Take;
        /// <summary>
        /// Optional search text matched case-insensitively against a row's description or contact.
        /// </summary>
        public string Term;

        /// <summary>
        /// One uncategorized line, flattened from a Payment or Receipt so both kinds can be sorted,
        /// filtered and paged together.
        /// </summary>
        public sealed class Row
        {
            public Guid Key;
            /// <summary>
            /// Index of the line inside its parent's Lines array; with Key it identifies the exact
            /// line Post must update.
            /// </summary>
            public int Line;
            public DateTime Date;
            public decimal Amount;
            public string Description;
            public string Contact;
            /// <summary>
            /// Either typeof(Payment) or typeof(Receipt); used to pick the matching edit form link.
            /// </summary>
            public Type Type;
        }

        /// <summary>
        /// Builds the row list, filters and pages it, then renders the search form, the bulk-update
        /// table and pagination.
        /// </summary>
        public override void Get()
        {
            // Accounts by key, minus Suspense; a line pointing at a key outside this dictionary
            // counts as uncategorized, and bank rules may only target keys inside it.
            var accounts = this.GetAccounts().ToDictionary(x => x.Key);

            if (accounts.ContainsKey(ChartOfAccounts.Suspense))
            {
                accounts.Remove(ChartOfAccounts.Suspense);
            }

            var items = new List<Row>();

            // Payments reduce the bank balance, so only those credited to this bank account are
            // relevant.
            foreach (var item in Objects.Get(FileID.Value).OfType<Payment>().Where(x => x.CreditAccount == BankAccount))
            {
                if (item.Lines != null)
                {
                    for (int i = 0; i < item.Lines.Length; i++)
                    {
                        var line = item.Lines[i];

                        // Null lines are skipped; a line qualifies when it has no account or its
                        // account is Suspense or unknown.
                        if (line != null && (!line.Account.HasValue || !accounts.ContainsKey(line.Account.Value)))
                        {
                            var description = line.Description;

                            // The separator is added only when both parts have text, e.g. "Fuel"
                            // and "Card 1234" give "Fuel | Card 1234", while an empty line
                            // description gives just "Card 1234".
                            if (!string.IsNullOrWhiteSpace(line.Description) && !string.IsNullOrWhiteSpace(item.Description))
                            {
                                description += " | ";
                            }

                            // Concatenating two nulls yields an empty string, so a row description
                            // is never null, which the bank rule Contains test relies on.
                            description += item.Description;

                            // Payment amounts are negated so they show as outflows, e.g. a line of
                            // 120.00 becomes -120.00 and is shown in red.
                            items.Add(new Row
                            {
                                Key = item.Key,
                                Line = i,
                                Description = description,
                                Date = item.Date,
                                Contact = item.Payee,
                                Amount = line.Amount * -1M,
                                Type = typeof(Payment),
                            });
                        }
                    }
                }
            }

            // Same gathering for receipts debited to this bank account, keeping amounts positive
            // and using the payer as contact.
            foreach (var item in Objects.Get(FileID.Value).OfType<Receipt>().Where(x => x.DebitAccount == BankAccount))
            {
                if (item.Lines != null)
                {
                    for (int i = 0; i < item.Lines.Length; i++)
                    {
                        var line = item.Lines[i];

                        if (line != null && (!line.Account.HasValue || !accounts.ContainsKey(line.Account.Value)))
                        {
                            var description = line.Description;

                            if (!string.IsNullOrWhiteSpace(line.Description) && !string.IsNullOrWhiteSpace(item.Description))
                            {
                                description += " | ";
                            }

                            description += item.Description;

                            items.Add(new Row
                            {
                                Key = item.Key,
                                Line = i,
                                Description = description,
                                Date = item.Date,
                                Contact = item.Payer,
                                Amount = line.Amount,
                                Type = typeof(Receipt),
                            });
                        }
                    }
                }
            }

            // Sorting happens before the Term filter and paging so every page is cut from one
            // date-descending sequence.
            items = items.OrderByDescending(x => x.Date).ToList();

            // Total before filtering, kept to work out how many rows the search hides.
            var result = items.Count;

            // A row matches when either its description or its contact contains Term; empty fields
            // are skipped before Contains is called.
            if (!string.IsNullOrWhiteSpace(Term))
            {
                items = items.Where(x =>
                    !string.IsNullOrWhiteSpace(x.Description) && x.Description.Contains(Term, StringComparison.CurrentCultureIgnoreCase) ||
                    !string.IsNullOrWhiteSpace(x.Contact) && x.Contact.Contains(Term, StringComparison.CurrentCultureIgnoreCase)
                ).ToList();
            }

            // Loaded once and checked against each row on the current page only.
            var bankRules = Objects.Get(FileID.Value).OfType<BankRule>().ToArray();

            if (!Skip.HasValue)
            {
                Skip = 0;
            }

            if (!Take.HasValue)
            {
                Take = 50;
            }

            // Paging runs on the filtered list, e.g. Skip 50 and Take 50 shows rows 51 to 100.
            var pageItems = items.Skip(Skip.Value).Take(Take.Value).ToList();

            // Captured once so every new bank rule link returns to this same page state.
            var referrer = ToReferrer();
            var taxCodes = Manager.Query.TaxCodes.GetTaxCodes(Objects, FileID.Value).ToDictionary(x => x.Key);
            var currency = Manager.Query.BaseCurrency.GetBaseCurrency(Objects, FileID.Value);

            using (new Template(this, Strings.UncategorizedTransactions))
            {
                // The assembly version is appended to the script URL, so it changes whenever the
                // version does.
                Script("resources/jquery/jquery-1-8-2-min.js?v=" + typeof(Template).Assembly.GetName().Version);

                using (Script())
                {
                    // The header checkbox copies its checked state to every input with class
                    // "bulk", which only rule-matched rows have.
                    Write(@"$(function() {
$('#checkAll').click(function(){ $('input.bulk').not(this).prop('checked', this.checked); });
                });");
                }
                using (Div(@class: "panel panel-default"))
                {
                    // The search form submits by GET to this handler, and the hidden FileID and
                    // BankAccount inputs keep the page scoped after a search.
                    using (var form = Form(new UncategorizedBankTransactions().ToUrl(), method: "GET", @class: "form-inline"))
                    using (var header = Div(@class: "panel-heading", style: "border-bottom: 1px solid #ddd"))
                    {
                        using (Span(@class: "header", style: "margin-right: 10px")) Write(Strings.UncategorizedTransactions);
                        InputHidden(name: "FileID", value: FileID.ToString());
                        InputHidden(name: "BankAccount", value: BankAccount.ToString());

                        using (Div(@class: "form-group")) InputText(@class: "form-control input-sm", name: "Term", value: Term, placeholder: Strings.Search);

                        Write("&nbsp;");

                        using (Button(@class: "btn btn-default btn-sm")) Write(Strings.Search);
                    }

                    // Rows hidden by the search, e.g. 120 uncategorized rows of which 7 match
                    // gives 113; the link passed omits Term so it clears the search.
                    var count = result - items.Count;

                    HiddenRows(Term, count, new UncategorizedBankTransactions { BankAccount = BankAccount, FileID = FileID }.ToUrl());

                    // An empty page shows a placeholder and returns early; leaving the using
                    // blocks still closes the open markup.
                    if (pageItems.Count == 0)
                    {
                        using (Div(@class: "well", style: "text-align: center; padding: 50px"))
                        using (Span(style: "color: #ccc; font-size: 18px; font-weight: bold; text-shadow: 1px 1px 0px #fff"))
                        {
                            Write(Strings.Empty);
                        }

                        return;
                    }

                    // Posts back to this handler's own URL, reaching Post.
                    using (var form = Form(ToUrl(), method: "POST"))
                    {
                        using (Table(@class: "table table-striped", style: "margin-bottom: 0px"))
                        {
                            using (THead())
                            using (var row = Tr())
                            {
                                using (Th(style: "text-align: center")) InputCheckbox(id: "checkAll");
                                using (Th(style: "text-align: center")) Img("resources/webalys/_16px/edition-35.png");
                                using (Th(style: "text-align: center")) Write(Strings.Date);
                                using (Th()) Write(Strings.Account);
                                using (Th()) Write(Strings.Description);
                                using (Th()) Write(Strings.Contact);
                                using (Th(style: "text-align: center")) Write(Strings.Amount);
                            }

                            // Counts only rule-matched rows, so form indices stay contiguous from
                            // 0 even when unmatched rows sit between them.
                            var i = 0;

                            foreach (var item in pageItems)
                            {
                                // The first rule whose bank account is unset or equal to this one,
                                // whose description appears in the row description
                                // (case-sensitive), and whose ledger account is a non-Suspense
                                // account.
                                var bankRule = bankRules
                                    .Where(x => !x.BankAccount.HasValue || x.BankAccount.Value == BankAccount)
                                    .Where(x => item.Description.Contains(x.Description) && x.GeneralLedgerAccount.HasValue && accounts.ContainsKey(x.GeneralLedgerAccount.Value))
                                    .FirstOrDefault();

                                using (var row = Tr())
                                {
                                    using (Td(style: "width: 1px"))
                                    {
                                        if (bankRule != null)
                                        {
                                            // An unchecked checkbox is not submitted, so Key stays
                                            // null for that item and Post skips it; Line is always
                                            // sent.
                                            InputCheckbox(name: "Items[" + i + "].Key", value: item.Key.ToString(), @class: "bulk");
                                            InputHidden(name: "Items[" + i + "].Line", value: item.Line.ToString());
                                        }
                                        else
                                        {
                                            // Rows without a rule show a disabled, unnamed
                                            // checkbox that contributes nothing to the form.
                                            InputCheckbox(disabled: true);
                                        }
                                    }
                                    using (Td(style: "width: 1px"))
                                    {
                                        // The edit button opens the payment or receipt form for
                                        // the whole parent, with a referrer back to this page.
                                        if (item.Type == typeof(Payment))
                                        {
                                            var editLink = new PaymentForm
                                            {
                                                FileID = FileID,
                                                Key = item.Key,
                                                Referrer = ToReferrer(),
                                            }.ToUrl();

                                            using (A(editLink, @class: "btn btn-default btn-xs")) Write(Strings.Edit);
                                        }

                                        if (item.Type == typeof(Receipt))
                                        {
                                            var editLink = new ReceiptForm
                                            {
                                                FileID = FileID,
                                                Key = item.Key,
                                                Referrer = ToReferrer(),
                                            }.ToUrl();

                                            using (A(editLink, @class: "btn btn-default btn-xs")) Write(Strings.Edit);
                                        }
                                    }
                                    using (Td(style: "text-align: center; width: 1px; white-space: nowrap")) Write(item.Date.ToLocalShortDisplayString());
                                    using (Td())
                                    {
                                        if (bankRule != null)
                                        {
                                            // Suspense is struck out and the rule's account shown
                                            // in its place, with hidden inputs carrying the
                                            // account key for Post.
                                            using (Span(style: " text-decoration: line-through; color: red")) Write(Strings.Suspense);
                                            using (Span(style: "color: green; margin-left: 5px"))
                                            {
                                                Write(accounts[bankRule.GeneralLedgerAccount.Value].Name);
                                                InputHidden(name: "Items[" + i + "].Account", value: bankRule.GeneralLedgerAccount.Value.ToString());

                                                // The rule's tax code, when present, is shown by
                                                // name and posted with the account.
                                                if (bankRule.TaxCode.HasValue)
                                                {
                                                    Write(" (" + taxCodes[bankRule.TaxCode.Value].Name + ")");
                                                    InputHidden(name: "Items[" + i + "].TaxCode", value: bankRule.TaxCode.Value.ToString());
                                                }
                                            }

                                            // Advanced here, after all hidden inputs for this
                                            // index are written, and only on the rule branch.
                                            i++;
                                        }
                                        else
                                        {
                                            using (Span(style: "color: #999")) Write(Strings.Suspense);
                                            // Without a rule, a link opens a new bank rule
                                            // prefilled with this bank account and the full row
                                            // description.
                                            var newBankRuleLink = new ManagerServer.HttpHandlers.Businesses.Business.Settings.BankRules.BankRuleForm
                                            {
                                                BankAccount = BankAccount,
                                                Description = item.Description,
                                                FileID = FileID,
                                                Referrer = referrer,
                                            }.ToUrl();

                                            using (A(newBankRuleLink, @class: "btn btn-xs btn-default", style: "margin-left: 5px")) Write(Strings.NewBankRule);
                                        }
                                    }
                                    // Newlines become line breaks, and WriteMark receives Term for
                                    // the search match.
                                    using (Td(style: "font-size: 11px; color: #666")) WriteMark((item.Description ?? string.Empty).Replace("\n", "<br />"), Term);
                                    using (Td()) WriteMark(item.Contact, Term);
                                    // Negative amounts, which are payments, are styled red.
                                    using (Td(@class: "text-align-right", style: "font-weight: bold; width: 100px; white-space: nowrap"))
                                    using (Span(style: item.Amount < 0 ? "color: red" : null)) Write(item.Amount.ToCurrencyString(currency, true));
                                }
                            }

                            // Writes the number of indexed items, i.e. the count of rule-matched
                            // rows on this page.
                            InputHidden(name: "Items", value: i.ToString());
                        }
                        using (Div(@class: "panel-footer"))
                        {
                            Img("resources/webalys/_32px/interface-1.png", style: "opacity: 0.1");
                            InputSubmit(@class: "btn btn-success", value: Strings.BulkUpdate, style: "font-weight: bold; margin-left: 10px");
                        }
                        // Pagination uses the filtered count and a URL keeping Term, so page links
                        // stay within the search results.
                        Pagination(Skip.Value, Take.Value, items.Count, new UncategorizedBankTransactions { FileID = FileID, BankAccount = BankAccount, Term = Term }.ToUrl(), true);
                    }
                }
            }
        }

        /// <summary>
        /// Shape of the posted bulk update, parsed from Items[n].Key, Line, Account and TaxCode
        /// fields.
        /// </summary>
        public sealed class FormData
        {
            public Item[] Items;

            public sealed class Item
            {
                /// <summary>
                /// Null when the row's checkbox was not checked.
                /// </summary>
                public Guid? Key;
                public int Line;
                public Guid? Account;
                public Guid? TaxCode;
            }
        }

        /// <summary>
        /// Applies the bulk update, then redirects back to this page.
        /// </summary>
        public override void Post()
        {
            var form = HttpFramework.Serialization.Parse<FormData>(Request.Form);

            // Nothing parsed into Items, so the redirect is done without changes.
            if (form.Items == null)
            {
                Response.RedirectLocation = ToUrl();
                return;
            }

            // Same Suspense-free dictionary as Get, so "uncategorized" means the same thing here.
            var accounts = this.GetAccounts().ToDictionary(x => x.Key);

            if (accounts.ContainsKey(ChartOfAccounts.Suspense))
            {
                accounts.Remove(ChartOfAccounts.Suspense);
            }

            // Keyed lookups let each posted item be matched to its parent payment or receipt.
            var payments = Objects.Get(FileID.Value).OfType<Payment>().ToDictionary(x => x.Key);
            var receipts = Objects.Get(FileID.Value).OfType<Receipt>().ToDictionary(x => x.Key);

            // Items may target several lines of one parent; the dictionaries hold one shared
            // object per key, so each Put stores the earlier edits too.
            foreach (var item in form.Items)
            {
                if (!item.Key.HasValue)
                {
                    continue;
                }

                if (payments.ContainsKey(item.Key.Value))
                {
                    var payment = payments[item.Key.Value];

                    // A line index beyond the array is ignored rather than raising.
                    if (payment.Lines == null || payment.Lines.Length <= item.Line)
                    {
                        continue;
                    }

                    var line = payment.Lines[item.Line];

                    // A line that already has a real account is left alone, so a line categorized
                    // since the page was shown is not overwritten.
                    if (line.Account.HasValue && accounts.ContainsKey(line.Account.Value))
                    {
                        continue;
                    }

                    // The values come straight from the form; a null Account leaves the line
                    // uncategorized.
                    line.Account = item.Account;
                    line.TaxCode = item.TaxCode;

                    Objects.Put(FileID.Value, payment);
                }

                // Checked even when the key was found among payments, since the payment branch has
                // no continue.
                if (receipts.ContainsKey(item.Key.Value))
                {
                    var receipt = receipts[item.Key.Value];

                    if (receipt.Lines == null || receipt.Lines.Length <= item.Line)
                    {
                        continue;
                    }

                    var line = receipt.Lines[item.Line];

                    if (line.Account.HasValue && accounts.ContainsKey(line.Account.Value))
                    {
                        continue;
                    }

                    line.Account = item.Account;
                    line.TaxCode = item.TaxCode;

                    Objects.Put(FileID.Value, receipt);
                    continue;
                }
            }

            // Redirects to this handler's own URL after updating.
            Response.RedirectLocation = ToUrl();
        }
    }
}
