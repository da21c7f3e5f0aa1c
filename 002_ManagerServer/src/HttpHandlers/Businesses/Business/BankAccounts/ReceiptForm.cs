/*
 * Builds the create and edit form for a receipt, meaning money received into a bank or cash
 * account. PreGet fills in a new receipt from the public fields before the form is drawn. InnerGet
 * writes inputs whose dataBindValue expressions tie them to the receipt's properties on the
 * client. BeforeCreateOrUpdate runs on save and gives billable expense lines a disbursement id. A
 * null Key marks a new receipt, and the account and status inputs become read-only when their
 * values were supplied through the public fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Manager;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Globalization;
using Manager.Query;
using HttpFramework;
using HttpFramework.Html;
using ManagerServer.Helpers.Forms;

namespace ManagerServer.HttpHandlers.Businesses.Business.BankAccounts
{
    sealed class ReceiptForm : Form<Receipt>
    {
        /// <summary>
        /// Form title, taken from the localized string table.
        /// </summary>
        protected override string Text
        {
            get
            {
                return Strings.Receipt;
            }
        }

        /// <summary>
        /// These fields only affect a new receipt (Key null): PreGet copies them into it, and
        /// InnerGet checks DebitAccount and Cleared to decide whether to show a locked input or a
        /// selector.
        /// </summary>
        public Guid? DebitAccount;
        public DateTime? Date;
        public Guid? SalesInvoice, PurchaseInvoice;        
        public Guid? Clone;
        public decimal Amount;
        public string Payer;
        public bool? Cleared;

        /// <summary>
        /// The base form gets the transaction date from the receipt's own Date, which may be null.
        /// </summary>
        protected override DateTime? GetTransactionDate(Receipt o)
        {
            return o.Date;
        }

        protected override void PreGet(Receipt o)
        {
            // Seeding runs in a fixed order: defaults first, then a clone overwrites them, then an
            // invoice link retargets the first line. Swapping the order would let the defaults
            // wipe out cloned data.
            if (Key == null)
            {
                // With no Date supplied, the receipt is dated today.
                o.Date = Date ?? DateTimeWithTimeZone.Today;
                o.DebitAccount = DebitAccount;
                o.Payer = Payer;
                // The receipt starts with one line carrying the supplied Amount, which is zero if
                // none was given.
                o.Lines = new[] { new TransactionLine { Amount = Amount } };

                // Only an explicit Cleared == false gives Uncleared. A null or true value leaves
                // the receipt Cleared.
                o.BankClearStatus = BankClearStatus.Cleared;
                if (Cleared != null && Cleared == false)
                {
                    o.BankClearStatus = BankClearStatus.Uncleared;
                }

                if (Clone != null)
                {
                    // Single throws if this file has no receipt with the Clone key, or more than
                    // one. FileID must also have a value.
                    var original = Objects.Get(FileID.Value).OfType<Receipt>().Single(x => x.Key == Clone.Value);
                    o.DebitAccount = original.DebitAccount;
                    o.CustomFields = original.CustomFields;
                    o.Description = original.Description;
                    o.Date = original.Date;
                    // The clone's lines replace the single Amount line, so the Amount field has no
                    // effect when cloning.
                    o.Lines = original.Lines;
                    o.Payer = original.Payer;
                    // Copying the account back into the field makes InnerGet show it as a locked
                    // text box rather than a selector.
                    DebitAccount = original.DebitAccount;
                }

                // Both invoice branches write to Lines[0], so at least one line must exist. If
                // both ids are given, the purchase branch runs last and its AccountsPayable
                // account wins, while the line keeps both invoice ids.
                if (SalesInvoice != null)
                {
                    o.Lines[0].Account = ChartOfAccounts.AccountsReceivable;
                    o.Lines[0].SalesInvoice = SalesInvoice.Value;
                }
                if (PurchaseInvoice != null)
                {
                    o.Lines[0].Account = ChartOfAccounts.AccountsPayable;
                    o.Lines[0].PurchaseInvoice = PurchaseInvoice.Value;
                }
            }
            else if (o.Lines == null || o.Lines.Length == 0)
            {
                // An existing receipt with no lines gets a one-slot array, so the line editor has
                // a row to bind to.
                o.Lines = new TransactionLine[1];
            }
        }

        protected override void InnerGet()
        {
            // reference
            using (Div(style: "float: right"))
            {
                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Strings.Reference);
                    using (Div(@class: "input-group", style: "margin-bottom: 0px"))
                    {
                        using (Span(@class: "input-group-addon")) Write("#");
                        // An optional free-text reference, bound to Reference and floated to the
                        // right of the form.
                        InputText(@class: "form-control input-sm", style: "width: 80px; text-align: center", placeholder: Strings.Optional, dataBindValue: "value: Reference");
                    }
                }
            }

            // date
            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Date);
                using (Div(@class: "controls")) InputDate("Date");
            }

            // The base currency may be null. In that case account options carry no currency
            // attribute.
            var baseCurrency = Manager.Query.BaseCurrency.GetBaseCurrency(Objects, FileID.Value);
            // Maps each master currency key to its code so account options can be tagged, for
            // example a key mapping to "EUR".
            var currencyCodes = Manager.Model.Master.Currencies.Values.ToDictionary(x => x.Key, x => x.Code);

            // received
            using (Table())
            using (Tr())
            {
                using (Td())
                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Strings.ReceivedIn);
                    using (Div(@class: "controls"))
                    {
                        // For a new receipt with a preset account, a disabled box shows the
                        // selected account's text in place of the dropdown.
                        if (Key == null && DebitAccount != null)
                        {
                            InputText(@class: "form-control input-sm", style: "width: 300px", disabled: true, dataBindValue: "value: DebitAccount().text");
                        }
                        else
                        {
                            // The leading empty Option lets the selection stay blank, which shows
                            // the Suspense placeholder.
                            using (var select = Select(style: "width: 300px", dataBindValue: "select2data: DebitAccount", attributes: new Tuple<string, string>("placeholder", Strings.Suspense)))
                            {
                                Option();
                                var bankAccounts = Objects.Get(FileID.Value).OfType<BankAccount>().OrderBy(x => x.Name).ToArray();
                                if (bankAccounts.Any())
                                {
                                    using (OptGroup(label: Strings.Cash_at_bank))
                                    {
                                        foreach (var i in bankAccounts)
                                        {
                                            var meta = new List<Tuple<string, string>>();
                                            // The client visibility expressions below check this
                                            // "type" value. Only "bank" shows the clear-status
                                            // controls.
                                            meta.Add(new Tuple<string, string>("type", "bank"));
                                            if (baseCurrency != null)
                                            {
                                                // An account without its own currency falls back to
                                                // the base currency.
                                                var uid = i.Currency != null ? i.Currency.Value : baseCurrency.Value;
                                                // The indexer throws if the account's currency key
                                                // is not among the master currencies.
                                                meta.Add(new Tuple<string, string>("currency", currencyCodes[uid]));
                                            }
                                            Option(value: i.Key.ToString(), name: i.Name, attributes: meta.ToArray());
                                        }
                                    }
                                }
                                var cashAccounts = Objects.Get(FileID.Value).OfType<CashAccount>().OrderBy(x => x.Name).ToArray();
                                if (cashAccounts.Any())
                                {
                                    using (OptGroup(label: Strings.Cash_on_hand))
                                    {
                                        foreach (var i in cashAccounts)
                                        {
                                            var meta = new List<Tuple<string, string>>();
                                            // Cash accounts are tagged "cash", so the status and
                                            // clear-date controls stay hidden for them.
                                            meta.Add(new Tuple<string, string>("type", "cash"));
                                            if (baseCurrency != null)
                                            {
                                                var uid = i.Currency != null ? i.Currency.Value : baseCurrency.Value;
                                                meta.Add(new Tuple<string, string>("currency", currencyCodes[uid]));
                                            }
                                            Option(value: i.Key.ToString(), name: i.Name, attributes: meta.ToArray());
                                        }
                                    }
                                }
                            }
                        }
                    }
                }


                // The status column only becomes visible once a bank account is selected.
                using (Td())
                using (Div(@class: "form-group", dataBindValue: "visible: DebitAccount() != null && DebitAccount().type == 'bank'"))
                {
                    using (Label()) Write(Strings.Status);
                    using (Div(@class: "controls"))
                    {
                        // When the status came from the Cleared field, a fixed label shows what
                        // PreGet already set, and the user cannot change it.
                        if (Key == null && Cleared != null)
                        {
                            InputText(
                                @class: "form-control input-sm",
                                style: "width: 100px",
                                disabled: true,
                                value: Cleared.Value ? Strings.Cleared : Strings.Uncleared);
                        }
                        else
                        {
                            using (var select = Select(dataBindValue: "select2value: BankClearStatus"))
                            {
                                // Option values are the enum names, and the clear-date visibility
                                // test below compares against exactly these strings.
                                Option(name: Strings.Cleared, value: BankClearStatus.Cleared.ToString());
                                Option(name: Strings.Uncleared, value: BankClearStatus.Uncleared.ToString());
                            }
                        }
                    }
                }

                // The clear-date column is left out entirely when Cleared was supplied, even when
                // it is true.
                if (Cleared == null)
                {
                    // Shown only for a bank account whose status equals the enum name "Cleared",
                    // built from the same ToString as the option values.
                    using (Td())
                    using (Div(@class: "form-group", dataBindValue: "visible: DebitAccount() != null && DebitAccount().type == 'bank' && BankClearStatus() == '" + BankClearStatus.Cleared.ToString() + "'"))
                    {
                        using (Label()) Write("&nbsp;");
                        using (Div(@class: "controls")) InputDate("BankClearDate", placeholder: Strings.Date);
                    }
                }
            }

            // Payer, description, lines and notes stay hidden until an account is chosen.
            using (Div(dataBindValue: "visible: DebitAccount() != null"))
            {

                // payer
                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Strings.Payer);
                    // Payer suggestions come from the contacts autocomplete scoped to this file.
                    using (Div(@class: "controls")) InputStringAutocomplete("Payer", style: "width: 300px", autocomplete: new ContactAutocomplete { FileID = FileID }.ToUrl());
                }

                // description
                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Strings.Description);
                    InputText(@class: "form-control input-sm", style: "width: 500px", dataBindValue: "value: Description, valueUpdate:'afterkeydown'");
                }

                // Draws the line editor bound to Lines. The last argument is the client expression
                // for the selected account's currency code, which is set on each option above.
                this.DisplayLines(
                    "Lines", FileID.Value,
                    true,
                    false,
                    false,
                    false,
                    true,
                    false,
                    false,
                    true,
                    true,
                    true,
                    false,
                    true,
                    false,
                    false,
                    true,
                    true,
                    true,
                    false,
                    true,
                    true,
                    false,
                    true,
                    false,
                    "Description",
                    true,
                    true,
                    true,
                    true,
                    true,
                    false,
                    "DebitAccount().currency");

                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Strings.Notes);
                    // Free-text notes bound to Notes, shown after the lines.
                    Textarea(@class: "form-control input-sm", style: "width: 400px; height: 100px", dataBindValue: "value: Notes");
                }
            }
        }

        /// <summary>
        /// Runs on save, for both new and existing receipts. A receipt with null Lines is left
        /// untouched.
        /// </summary>
        protected override void BeforeCreateOrUpdate(Receipt o)
        {
            if (o.Lines != null)
            {
                foreach (var line in o.Lines)
                {
                    // A line posting to the billable-expenses asset account with a customer gets a
                    // new disbursement id. Lines that already have one keep it, so saving again
                    // does not change existing ids.
                    if (line.Account == ChartOfAccounts.BillableExpensesAssetAccount && line.Customer != null && line.Disbursement == null)
                    {
                        line.Disbursement = Guid.NewGuid();
                    }
                }
            }
        }
    }
}
