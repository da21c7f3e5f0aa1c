/*
 * Builds the entry and edit form for a payment made out of a bank or cash account, and prepares
 * the Payment before it is shown and before it is saved. PreGet fills a new payment from the
 * optional public fields, and can copy a chosen existing payment or tie the first line to a
 * purchase or sales invoice. InnerGet writes the markup, whose inputs carry client-side binding
 * expressions that read the Payment's properties. The CreditAccount and Cleared fields are shared
 * state: PreGet can overwrite CreditAccount, and InnerGet reads both to decide whether to show
 * fixed values or editable selectors. BeforeCreateOrUpdate gives qualifying billable-expense lines
 * a disbursement key before the payment is stored.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.BankAccounts
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using Manager;
	using Manager.Query;
	using Manager.Globalization;
	using Manager.Model;
	using Manager.Model.Enums;
	using Manager.Model.Master;
	using ManagerServer.Helpers.Forms;
	using HttpFramework;
	using Query = Manager.Query;

	/// <summary>
	/// Public fields hold optional starting values for a new payment; PreGet applies them only when
	/// Key is null.
	/// </summary>
	sealed class PaymentForm : Form<Payment>
	{
		/// <summary>
		/// Account that cash was paid out of
		/// </summary>
		public Guid? CreditAccount;

		/// <summary>
		/// Assigned date
		/// </summary>
        public DateTime? Date;

		/// <summary>
		/// Pay-for for purchase invoice
		/// </summary>
		public Guid? PurchaseInvoice;

		/// <summary>
		/// Pay-for for sales invoice
		/// </summary>
		public Guid? SalesInvoice;

		/// <summary>
		/// Key of row to clone
		/// </summary>
		public Guid? Clone;

		/// <summary>
		/// Amount of payment
		/// </summary>
		public decimal Amount;

		/// <summary>
		/// Contact name
		/// </summary>
		public string Payee;

		/// <summary>
		/// The bank status - cleared or uncleared
		/// </summary>
		public bool? Cleared;

		protected override string Text
		{
            get { return Strings.Payment; }
		}

		/// <summary>
		/// The payment's own Date is the transaction date, and it may be null.
		/// </summary>
		protected override DateTime? GetTransactionDate(Payment o)
		{
			return o.Date;
		}

        /// <summary>
        /// Starting values are filled in only for a new payment; an existing payment is changed
        /// only when it has no lines.
        /// </summary>
        protected override void PreGet(Payment o)
        {
            if (Key == null)
            {
                // Falls back to today's date in the time zone from DateTimeWithTimeZone when no
                // Date was supplied.
                o.Date = Date ?? DateTimeWithTimeZone.Today;
                o.CreditAccount = CreditAccount;
                o.Payee = Payee;
                // Starts with one line carrying the requested Amount and no account, so Amount 150
                // gives a single line of 150.
                o.Lines = new TransactionLine[] { new TransactionLine { Amount = Amount } };
                // Status defaults to cleared, and only an explicit false makes it uncleared; a
                // null Cleared keeps it cleared.
                o.BankClearStatus = BankClearStatus.Cleared;
                if (Cleared != null && Cleared.Value == false)
                {
                    o.BankClearStatus = BankClearStatus.Uncleared;
                }

                // A clone overwrites the date, account, payee and lines set above, so the cloned
                // values win over the supplied ones.
                if (Clone != null)
                {
                    // Single needs exactly one Payment in the file with the Clone key, and throws
                    // if there is none or more than one.
                    var objToClone = this.Objects.Get(FileID.Value).OfType<Payment>().Single(x => x.Key == Clone.Value);
                    o.CreditAccount = objToClone.CreditAccount;
                    o.CustomFields = objToClone.CustomFields;
                    o.Description = objToClone.Description;
                    o.Date = objToClone.Date;
                    // The cloned payment's Lines array is assigned by reference, not copied, so
                    // the invoice branches below write into that same array.
                    o.Lines = objToClone.Lines;
                    o.Payee = objToClone.Payee;

                    // The field is updated as well as the object, so InnerGet's read-only account
                    // box follows the cloned account.
                    CreditAccount = objToClone.CreditAccount;
                }

                // Ties the first line, the seeded one or the clone's first, to the purchase
                // invoice through accounts payable.
                if (PurchaseInvoice != null)
                {
                    o.Lines[0].Account = ChartOfAccounts.AccountsPayable;
                    o.Lines[0].PurchaseInvoice = PurchaseInvoice.Value;
                }

                // This branch runs after the purchase branch, so if both keys are supplied the
                // account ends as accounts receivable.
                if (SalesInvoice != null)
                {
                    o.Lines[0].Account = ChartOfAccounts.AccountsReceivable;
                    o.Lines[0].SalesInvoice = SalesInvoice.Value;
                }
            }
            else if (o.Lines == null || o.Lines.Length == 0)
            {
                // The new array has length one, but its single element is null rather than a
                // TransactionLine.
                o.Lines = new TransactionLine[1];
            }
        }

        /// <summary>
        /// Writes the form body; each using block closes its element when it ends, so the nesting
        /// of blocks is the nesting of the markup.
        /// </summary>
        protected override void InnerGet()
		{
            using (Div(null, null, "float: right"))
            {
                using (Div(null, "form-group"))
                {
                    using (Label())
                        Write(Strings.Reference);

                    using (Div(null, "input-group"))
                    {
                        using (Span(@class: "input-group-addon"))
                        {
                            Write("#");
                        }
                        // The optional reference number floats to the right and binds to the
                        // Reference property.
                        InputText(null, "form-control input-sm", style: "width: 80px; text-align: center", placeholder: Strings.Optional, dataBindValue: "value: Reference");
                    }
                }
            }

            using (Div(null, "form-group"))
            {
                using (Label())
                    Write(Strings.Date);
                using (Div(null, "controls"))
                {
                    this.InputDate("Date");
                }
            }

            // The base currency may be null; then no option gets a currency attribute.
            var baseCurrency = Manager.Query.BaseCurrency.GetBaseCurrency(this.Objects, FileID.Value);
            // Maps each master currency key to its code for the option attributes below.
            var currencies = Manager.Model.Master.Currencies.Values.ToDictionary(x => x.Key, x => x.Code);
            using (Table())
            {
                using (Tr())
                {
                    using (Td())
                    {
                        using (Div(null, "form-group"))
                        {
                            using (Label())
                                Write(Strings.PaidFrom);
                            using (Div(null, "controls"))
                            {
                                // A new payment that already has an account shows it as disabled
                                // text bound to the selected option's text instead of a selector.
                                if (Key == null && CreditAccount != null)
                                {
                                    this.InputText(null, "form-control input-sm", style: "width: 300px", disabled: true, dataBindValue: "value: CreditAccount().text", placeholder: null);
                                }
                                else
                                {
                                    // The selector shows Suspense as its placeholder while nothing
                                    // is chosen.
                                    using (Select(null, null, style: "width: 300px", dataBindValue: "select2data: CreditAccount", multiple: false, placeholder: Strings.Suspense))
                                    {
                                        // The empty first option lets the selector start with no
                                        // account.
                                        Option();
                                        var bankAccounts = (this.Objects.Get(FileID.Value).OfType<BankAccount>().OrderBy(x => x.Name)).ToArray();
                                        if (bankAccounts.Any())
                                        {
                                            using (OptGroup(label: Strings.Cash_at_bank))
                                            {
                                                foreach (var bankAccount in bankAccounts)
                                                {
                                                    // The type attribute feeds the client-side checks
                                                    // CreditAccount().type == 'bank' further down.
                                                    var attributes = new List<Tuple<string, string>>();
                                                    attributes.Add(new Tuple<string, string>("type", "bank"));
                                                    if (baseCurrency != null)
                                                    {
                                                        // An account without its own currency uses the base
                                                        // currency, so an account with a null Currency shows
                                                        // the base currency's code.
                                                        var currency = bankAccount.Currency ?? baseCurrency.Value;
                                                        // The dictionary indexer throws if the currency key
                                                        // is not in the master list.
                                                        attributes.Add(new Tuple<string, string>("currency", currencies[currency]));
                                                    }

                                                    Option(value: bankAccount.Key.ToString(), name: bankAccount.Name, attributes: attributes.ToArray());
                                                }
                                            }
                                        }

                                        var cashAccounts = (this.Objects.Get(FileID.Value).OfType<CashAccount>().OrderBy(x => x.Name)).ToArray();
                                        if (cashAccounts.Any())
                                        {
                                            using (OptGroup(label: Strings.Cash_on_hand))
                                            {
                                                foreach (var cashAccount in cashAccounts)
                                                {
                                                    var attributes = new List<Tuple<string, string>>();
                                                    // Cash accounts get type cash, so the bank status
                                                    // and clear date columns stay hidden for them.
                                                    attributes.Add(new Tuple<string, string>("type", "cash"));
                                                    if (baseCurrency != null)
                                                    {
                                                        var currency = cashAccount.Currency ?? baseCurrency.Value;
                                                        attributes.Add(new Tuple<string, string>("currency", currencies[currency]));
                                                    }

                                                    Option(value: cashAccount.Key.ToString(), name: cashAccount.Name, attributes: attributes.ToArray());
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    using (Td())
                    {
                        // Clear status is only shown when the chosen account is a bank account.
                        using (Div(null, "form-group", style: null, dataBindValue: "visible: CreditAccount() != null && CreditAccount().type == 'bank'"))
                        {
                            using (Label())
                                Write(Strings.Status);
                            // A new payment with a supplied Cleared value shows that status as
                            // read-only text instead of a selector.
                            if (Key == null && Cleared != null)
                            {
                                InputText(null, "form-control input-sm", style: "width: 100px", readOnly: true, value: Cleared.Value ? Strings.Cleared : Strings.Uncleared);
                            }
                            else
                            {
                                using (Div(null, "controls"))
                                {
                                    using (Select(null, null, null, dataBindValue: "select2value: BankClearStatus"))
                                    {
                                        Option(null, null, null, BankClearStatus.Cleared.ToString(), null, Strings.Cleared);
                                        Option(null, null, null, BankClearStatus.Uncleared.ToString(), null, Strings.Uncleared);
                                    }
                                }
                            }
                        }
                    }
                    // The clear date column is only written when Cleared was not supplied.
                    if (Cleared == null)
                    {
                        using (Td())
                        {
                            // The enum value is written into the expression by name, so the date
                            // only appears while the status equals Cleared.
                            using (Div(null, "form-group", style: null, dataBindValue: "visible: CreditAccount() != null && CreditAccount().type == 'bank' && BankClearStatus() == '" + BankClearStatus.Cleared + "'"))
                            {
                                using (Label())
                                    Write("&nbsp;");
                                using (Div(null, "controls"))
                                {
                                    this.InputDate("BankClearDate", Strings.Date);
                                }
                            }
                        }
                    }
                }
            }

            // Payee, description, lines and notes stay hidden until an account is chosen.
            using (Div(null, null, null, dataBindValue: "visible: CreditAccount() != null"))
            {
                using (Div(null, "form-group"))
                {
                    using (Label())
                        Write(Strings.Payee);
                    using (Div(null, "controls"))
                    {
                        // Payee suggestions come from the contact autocomplete URL built for this
                        // file.
                        this.InputStringAutocomplete("Payee", style: "width: 300px", autocomplete: new ContactAutocomplete { FileID = FileID }.ToUrl());
                    }
                }

                using (Div(null, "form-group"))
                {
                    using (Label())
                        Write(Strings.Description);
                    this.InputText(null, "form-control input-sm", style: "width: 500px", dataBindValue: "value: Description, valueUpdate:'afterkeydown'");
                }

                // The final argument binds the lines to the currency attribute of the chosen
                // account option.
                this.DisplayLines("Lines", FileID, true, false, false, false, true, false, false, true, true, true, false, true, false, false, true, true, true, false, true, true, false, true, false, "Description", true, true, true, true, true, false, "CreditAccount().currency");
                using (Div(null, "form-group"))
                {
                    using (Label())
                        Write(Strings.Notes);
                    // The notes box asks for autofocus.
                    this.Textarea(null, "form-control input-sm", "width: 400px; height: 100px", dataBindValue: "value: Notes", autofocus: true);
                }
            }
        }

		/// <summary>
		/// Runs before a payment is created or updated and may change its lines.
		/// </summary>
		protected override void BeforeCreateOrUpdate(Payment o)
		{
            if (o.Lines != null)
            {
                foreach (var l in o.Lines)
                {
                    // Only lines on the billable expenses account that name a customer and have no
                    // disbursement yet qualify, so an existing key is kept on update.
                    if (l.Account == ChartOfAccounts.BillableExpensesAssetAccount
                        && l.Customer != null
                        && l.Disbursement == null)
                    {
                        // Each qualifying line gets its own new key.
                        l.Disbursement = Guid.NewGuid();
                    }
                }
            }
		}
	}
}
