/*
 * Renders a printable HTML statement for one customer, covering activity up to the date in To. It
 * loads the business file's objects once and looks up the customer, invoice template, payment slip
 * settings, envelope padding and logo, then writes a header and an address block. When From is
 * null it shows an aging summary built from accounts receivable transactions, then a list of the
 * customer's invoices that still have a balance. When From has a value it shows a running debit
 * and credit ledger with an opening balance instead. Afterwards it adds the template's terms and
 * an optional cut-off card payment slip, unless the ledger's running balance finished at zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using ManagerServer.Extensions;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.Logo;
using HttpFramework;
using HttpFramework.Html;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CustomerStatement
{
	sealed class CustomerStatement : HtmlResource
	{
		/// <summary>
		/// Key of the customer being reported on; exactly one Customer object must carry it, or the
		/// Single call in Get throws.
		/// </summary>
		public Guid Customer;
		/// <summary>
		/// Null selects the aging statement; a value selects the transaction ledger, where earlier
		/// activity is folded into an opening balance row.
		/// </summary>
		public DateTime? From;
		/// <summary>
		/// Inclusive cutoff: only transactions dated on or before it are used. It is also the
		/// printed statement date and the reference point for the aging buckets.
		/// </summary>
		public DateTime To;
		/// <summary>
		/// PNG bytes for the cut-line icon, loaded once per process and embedded as base64 in every
		/// payment slip.
		/// </summary>
		public static Byte[] scissors;

		/// <summary>
		/// Reads the embedded resource into a buffer sized from the stream length, so the image is
		/// read only once for all requests.
		/// </summary>
		static CustomerStatement()
		{
			var s = typeof(CustomerStatement).Assembly.GetManifestResourceStream("ManagerServer.Resources.scissors.png");
			scissors = new Byte[s.Length];
			s.Read(scissors, 0, scissors.Length);
		}

		/// <summary>
		/// Builds the whole page inside the Template scope, which is disposed last and so wraps
		/// every element written here.
		/// </summary>
		public override void Get()
		{
			using (new Template(this, Strings.CustomerStatement))
			{
				var objects = Objects.Get(FileID.Value);
				// Single throws when no customer, or more than one, has the requested key, so the
				// rest of Get can assume a non-null customer.
				var customer = objects.OfType<Manager.Model.Customer>().Single(x => x.Key == Customer);
				// May stay null; it is checked before the terms and payment advice are rendered.
				var invoiceTemplate = objects.OfType<SalesInvoiceTemplate>().FirstOrDefault(x => x.Key == Manager.Serialization.SalesInvoiceTemplate);
				// Falls back to a default instance so that later reads of Enabled and the card
				// flags need no null check; the same applies to the envelope below.
				var cutaway = objects.OfType<Manager.Model.PaymentAdviceCutaway>().FirstOrDefault(x => x.Key == Manager.Serialization.PaymentAdviceCutaway) ?? new Manager.Model.PaymentAdviceCutaway();
				var details = BusinessName.GetBusinessDetails(this);
				var envelope = objects.OfType<WindowFacedEnvelope>().FirstOrDefault(x => x.Key == Manager.Serialization.WindowFacedEnvelope) ?? new WindowFacedEnvelope();
				var baseCurrency = this.GetBaseCurrencyGuid();
				// Stays null when the business has no base currency. Otherwise it is the
				// customer's currency, or the base currency when the customer has none. Every
				// amount is formatted with it.
				Guid? rate = null;
				if (baseCurrency.HasValue)
					rate = customer.Currency ?? baseCurrency.Value;

				// Uses the plain business name when the detailed settings leave the name blank.
				if (String.IsNullOrWhiteSpace(details.BusinessName))
					details.BusinessName = BusinessName.GetBusinessName(this);

				// All of this customer's invoices, keyed by invoice key, with no date filter; the
				// date cutoff comes from the transactions that are matched against these keys.
				// ToDictionary would throw on a repeated key.
				var salesInvoices = objects
					.OfType<Manager.Model.SalesInvoice>()
					.Where(x => x.To.HasValue && x.To == Customer)
					.ToDictionary(x => x.Key);

				using (Div(null, "panel panel-default"))
				{
					using (var panelHeader = Div(null, "panel-heading"))
					{
						using (Span(null, "header", "margin-right: 10px"))
							this.Write(Strings.CustomerStatement);

						// The email button is prefilled from the customer statement email template
						// and the customer's email address.
						var template = this.GetEmailTemplate(Manager.Serialization.EmailTemplateCustomerStatement);
						this.WritePrintEmailButtons(template.Subject, customer.Email, template.Body);
					}

					// Set only at the end of the ledger branch, when the final running balance is
					// zero; while true, the terms and the payment slip are left out.
					var scroll = false;
					using (var panelBody = Div(null, "panel-body well"))
					using (Div("printable-content", "panel", "max-width: 800px; font-size: 12px; padding: 30px"))
					{
						// Padding and alignment rules for the center, description and amount cell
						// classes used in the invoice-lines tables below.
						using (Style())
						{
							Write("@media print { div.frame h3 { text-align: left; font-size: 24pt } }");
							Write("table.invoice-lines td.center { padding: 5px }");
							Write("table.invoice-lines td.description { padding: 5px 10px; }");
							Write("table.invoice-lines td.amount { padding: 5px; padding-right: 10px; text-align: right; white-space: nowrap }");
						}

						using (Div(null, null, "line-height: 175%"))
						{
							using (Div(null, null, "float: right"))
							{
								// Only the first Logo object is used, and only when it has
								// content; the image URL points at the logo resource for this file
								// and key.
								var logo = objects.OfType<Manager.Model.Logo>().FirstOrDefault();
								if (logo != null)
								{
									var content = logo.Content;
									if (content != null && content.Length > 0)
									{
										Img(new BusinessLogo
										{
											FileID = FileID,
											Key = logo.Key
										}
										.ToUrl(), "max-width: 300px; max-height: 150px");
									}
								}
							}

							using (H1(null, null, "float: left; margin-bottom: 20px; margin-top: 0px"))
								Write(Strings.Statement);

							// The spacer above the address is 20 px plus the envelope's vertical
							// padding; for example, a padding of 15 gives 35 px.
							var height = 20;
							if (envelope.CustomerAddressVerticalPadding.HasValue)
								height += envelope.CustomerAddressVerticalPadding.Value;

							using (Div(null, null, "clear: both; height: " + height + "px"))
							{
							}

							var customerName = customer.Name;
							var address = customer.BillingAddress;
							// The To block is skipped entirely when the customer has neither a
							// name nor a billing address.
							if (!string.IsNullOrWhiteSpace(customerName) || !string.IsNullOrWhiteSpace(address))
							{
								// The gap between the To label and the address is 10 px plus the
								// envelope's horizontal padding.
								var left = 10;
								if (envelope.CustomerAddressHorizontalPadding.HasValue)
									left += envelope.CustomerAddressHorizontalPadding.Value;

								using (Div(null, null, "float: left; padding-right: " + left + "px"))
									Write("<b>" + Strings.To + "</b>");

								using (Div(null, null, "float: left; max-width: 250px"))
								{
									if (!string.IsNullOrWhiteSpace(customerName))
										Write(System.Net.WebUtility.HtmlEncode(customerName));

									if (!string.IsNullOrWhiteSpace(address))
									{
										Br();
										Write(System.Net.WebUtility.HtmlEncode(address).Replace("\n", "<br />"));
									}

									if (customer != null && !string.IsNullOrWhiteSpace(customer.BusinessIdentifier))
									{
										Br();
										Write(customer.BusinessIdentifier);
									}
								}
							}

							// Right-hand block: the statement date (To) beside the business name,
							// contact details and identifier.
							using (var table = Table(null, null, "float: right"))
							using (var tr = Tr())
							{
								using (var td = Td(null, null, "padding-right: 20px; border-right: 1px solid #000; text-align: right; vertical-align: top"))
								{
									Write("<b>" + Strings.Date + "</b>");
									Br();
									Write(To.ToLocalShortDisplayString());

								}
								using (var td = Td(null, null, "padding-left: 20px; vertical-align: top"))
								{
									Write("<b>" + details.BusinessName + "</b>");
									if (!string.IsNullOrWhiteSpace(details.BusinessContactInformation))
									{
										Br();
										// Line breaks in the contact information are turned into
										// br tags so that each line of the setting prints on its
										// own line.
										Write(details.BusinessContactInformation.Replace("\n", "<br />"));
									}
									if (!string.IsNullOrWhiteSpace(details.BusinessIdentifier))
									{
										Br();
										Write(details.BusinessIdentifier);
									}
								}
							}
						}

						using (Div(null, null, "clear: both"))
						{
						}

						// Both branches below draw on the same accrual-basis general ledger, but
						// they pick and present its transactions differently.
						IEnumerable<Transaction> transactions;
						if (!From.HasValue)
						{
							// Every accounts receivable posting up to To, for all customers; later
							// lookups keep only this customer's invoices by matching their keys.
							transactions = Manager.Query.GeneralLedgerTransactions
								.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual)
								.Where(x => x.Date <= To)
								.Where(x => x.Account == ChartOfAccounts.AccountsReceivable)
								.ToArray();

							// The original amount of each invoice, taken from the invoice's own
							// posting, whose key equals the invoice key. ToDictionary would throw
							// if two such postings shared a key.
							var invoiceAmounts = transactions
								.Where(x =>
									x.SalesInvoice == x.Key &&
									x.Type == TransactionType.SalesInvoice
								)
								.Select(x => new { x.Key, Amount = x.AccountAmount })
								.ToDictionary(x => x.Key, x => x.Amount);

							// Outstanding balance per invoice, as the sum of all its receivable
							// postings up to To. For example, an invoice posted at 100 with a
							// receipt of -40 has a balance of 60.
							var salesInvoiceBalances = transactions
								.GroupBy(x => x.SalesInvoice)
								.Select(x => new { x.Key, Balance = x.Sum(y => y.AccountAmount) })
								.ToDictionary(x => x.Key, x => x.Balance);

							// Bucket boundaries, counted back from To: 30, 60 and 90 days earlier.
							var date = this.To;
							var days30 = date.AddDays(-30);
							var days60 = date.AddDays(-60);
							var days90 = date.AddDays(-90);

							// Current covers invoices due on or after To. An invoice without a due
							// date uses To in its place, so it always counts as current. Invoices
							// with no receivable postings up to To are left out of every bucket.
							var currentBalance =
								salesInvoices.Values.Where(y => (y.GetDueDate() ?? date) >= date)
								.Where(x => salesInvoiceBalances.ContainsKey(x.Key))
								.Sum(y => salesInvoiceBalances[y.Key]);

							// Due before To but no earlier than 30 days before it. An invoice due
							// exactly 30 days before To lands here; one due 31 days before falls
							// into the next bucket.
							var days30Balance =
								salesInvoices.Values
								.Where(y => (y.GetDueDate() ?? date) < date && (y.GetDueDate() ?? date) >= days30)
								.Where(x => salesInvoiceBalances.ContainsKey(x.Key))
								.Sum(y => salesInvoiceBalances[y.Key]);

							// Due more than 30 days and at most 60 days before To.
							var days60Balance =
								salesInvoices.Values
								.Where(y => (y.GetDueDate() ?? date) < days30 && (y.GetDueDate() ?? date) >= days60)
								.Where(x => salesInvoiceBalances.ContainsKey(x.Key))
								.Sum(y => salesInvoiceBalances[y.Key]);

							// Due more than 60 days and at most 90 days before To; an invoice due
							// exactly 90 days earlier is counted here, not under 90+.
							var days90Balance =
								salesInvoices.Values
								.Where(y => (y.GetDueDate() ?? date) < days60 && (y.GetDueDate() ?? date) >= days90)
								.Where(x => salesInvoiceBalances.ContainsKey(x.Key))
								.Sum(y => salesInvoiceBalances[y.Key]);

							// Due more than 90 days before To.
							var older = 
								salesInvoices.Values
								.Where(y =>(y.GetDueDate() ?? date) < days90)
								.Where(x => salesInvoiceBalances.ContainsKey(x.Key))
								.Sum(y => salesInvoiceBalances[y.Key]);

							// The total uses the same invoice filter without any due-date
							// condition, so it equals the sum of the five buckets.
							var total = salesInvoices.Where(x => salesInvoiceBalances.ContainsKey(x.Key)).Sum(y => salesInvoiceBalances[y.Key]);

							using (var table = Table(null, "invoice-lines", "width: 100%; margin-top: 20px; border-spacing: 0px; margin-bottom: 0px"))
							{
								using (var tHead = THead())
								{
									using (var tr = Tr())
									{
										// Current and Total span both header rows, and Overdue
										// spans the four bucket columns, which the second row
										// labels.
										using (var th = Th(null, null, "border: 1px solid #000; text-align: center; vertical-align: middle", null, null, 2))
											Write("<b>" + Strings.Current + "</b>");

										using (var th = Th(null, null, "border-top: 1px solid #000; padding: 5px; text-align: center", colspan: 4))
											Write(Strings.Overdue);

										using (var th = Th(null, null, "border: 1px solid #000; text-align: center; vertical-align: middle", null, null, 2))
											Write("<b>" + Strings.Total + "</b>");

									}

									using (var tr = Tr())
									{
										using (var th = Th(null, null, "border-bottom: 1px solid #000; padding: 5px; text-align: center; width: 16%"))
											Write("<b>" + string.Format(Strings.XXX_days, "1-30") + "</b>");

										using (var th = Th(null, null, "border-bottom: 1px solid #000; padding: 5px; text-align: center; width: 16%"))
											Write("<b>" + string.Format(Strings.XXX_days, "31-60") + "</b>");

										using (var th = Th(null, null, "border-bottom: 1px solid #000; padding: 5px; text-align: center; width: 16%"))
											Write("<b>" + string.Format(Strings.XXX_days, "61-90") + "</b>");

										using (var th = Th(null, null, "border-bottom: 1px solid #000; padding: 5px; text-align: center; width: 16%"))
											Write("<b>" + string.Format(Strings.XXX_days, "90+") + "</b>");
									}

									using (var tr = Tr())
									{
										// A zero bucket shows a dash instead of a formatted
										// amount; the same rule applies to the next four cells.
										using (var td = Td(null, "center", "border-left: 1px solid #000; border-bottom: 1px solid #000; text-align: center"))
										{
											if (currentBalance == 0)
												Write("-");
											else
												Write(currentBalance.ToCurrencyString(rate));
										}

										using (var td = Td(null, "center", "border-left: 1px solid #000; border-bottom: 1px solid #000; text-align: center"))
										{
											if (days30Balance == 0)
												Write("-");
											else
												Write(days30Balance.ToCurrencyString(rate));
										}

										using (var td = Td(null, "center", "border-left: 1px solid #000; border-bottom: 1px solid #000; text-align: center"))
										{
											if (days60Balance == 0)
												Write("-");
											else
												Write(days60Balance.ToCurrencyString(rate));
										}

										using (var td = Td(null, "center", "border-left: 1px solid #000; border-bottom: 1px solid #000; text-align: center"))
										{
											if (days90Balance == 0)
												Write("-");
											else
												Write(days90Balance.ToCurrencyString(rate));
										}

										using (var td = Td(null, "center", "border-left: 1px solid #000; border-bottom: 1px solid #000; text-align: center"))
										{
											if (older == 0)
												Write("-");
											else
												Write(older.ToCurrencyString(rate));
										}

										// The total is always shown as an amount, even when it is
										// zero.
										using (var td = Td(null, "center", "border-left: 1px solid #000; border-bottom: 1px solid #000; text-align: center; font-weight: bold; border-right: 1px solid #000"))
											Write(total.ToCurrencyString(rate, bold: true));
									}
								}
							}

							// remove zero balances
							foreach (var key in salesInvoices.Keys.ToArray())
							{
								// This runs after the aging table has been written, so dropping
								// invoices here only affects the detail list. The keys are copied
								// with ToArray first, because removing entries while enumerating
								// the dictionary's own Keys would throw.
								if (!salesInvoiceBalances.ContainsKey(key))
									salesInvoices.Remove(key);
								else if (salesInvoiceBalances[key] == 0)
									salesInvoices.Remove(key);
							}

							// The PO and description columns appear only when at least one
							// remaining invoice has a value for them.
							var includePO = salesInvoices.Values.Any(x => !String.IsNullOrWhiteSpace(x.PurchaseOrderNumber));
							var includeDescription = salesInvoices.Values.Any(x => !String.IsNullOrWhiteSpace(x.InvoiceSummary));

							using (var table = Table(null, "invoice-lines", "width: 100%; margin-top: 20px; border-spacing: 0px; margin-bottom: 0px; border-top: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000"))
							{
								using (var tHead = THead())
								using (var tr = Tr())
								{
									using (var th = Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 100px; text-align: center"))
										Write("<b>" + Strings.Date + "</b>");

									// Each if controls the single using statement that follows it.
									// The header and body must test the same flags, or the columns
									// would not line up.
									if (includePO)
									using (var th = Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 1px; text-align: center; white-space: nowrap"))
										Write("<b>" + Strings.AbbreviatedPurchaseOrderNumber + "</b>");

									using (var th = Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; padding-left: 10px; text-align: left"))
										Write("<b>" + Strings.Invoice + "</b>");

									if (includeDescription)
									using (var th = Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; padding-left: 10px; text-align: left"))
										Write("<b>" + Strings.Description + "</b>");

									using (var th = Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 100px; text-align: center"))
										Write("<b>" + Strings.InvoiceTotal + "</b>");

									using (var th = Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 100px; text-align: center; font-weight: bold"))
										Write(Strings.Balance_due);

									using (var th = Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 1px; text-align: center"))
										Write("<b>" + Strings.Overdue + "</b>");
								}

								using (var tBody = TBody())
								{
									// Remaining invoices are listed oldest issue date first.
									foreach (var item in salesInvoices.Values.OrderBy(x => x.IssueDate))
									{
										using (var tr = Tr())
										{
											using (var td = Td(null, "center", "border-left: 1px solid #000; text-align: center; vertical-align: top"))
												Write(item.IssueDate.ToLocalShortDisplayString());

											if (includePO)
											using (var td = Td(null, "description", "border-left: 1px solid #000; text-align: center; white-space: nowrap; padding: 5px; vertical-align: top"))
												Write(item.PurchaseOrderNumber);

											using (var td = Td(null, "description", "border-left: 1px solid #000; white-space: nowrap; vertical-align: top"))
											{
												Write(Strings.Invoice + " ");
												Write("#" + item.Reference);
											}

											if (includeDescription)
											using (var td = Td(null, "description", "border-left: 1px solid #000; vertical-align: top"))
												Write(item.InvoiceSummary);

											// The invoice total and the balance due come from the
											// two dictionaries built above, both keyed by the
											// invoice key.
											using (var td = Td(null, "amount", "border-left: 1px solid #000; vertical-align: top"))
												Write(invoiceAmounts[item.Key].ToCurrencyString(rate));

											using (var td = Td(null, "amount", "border-left: 1px solid #000; font-weight: bold; vertical-align: top"))
												Write(salesInvoiceBalances[item.Key].ToCurrencyString(rate, bold: true));

											using (var td = Td(null, "center", "border-left: 1px solid #000; text-align: center; white-space: nowrap; vertical-align: top"))
											{
												// Days overdue are counted from today, not from To,
												// and only a positive difference is shown. An
												// invoice with no due date, or one not yet due,
												// shows a dash.
												var dueDate = item.GetDueDate();
												if (dueDate != null)
												{
													var overdue = (DateTimeWithTimeZone.Today - item.GetDueDate().Value).TotalDays;
													if (overdue > 0)
													{
														// Exactly one day uses the singular string; any
														// other positive count goes through the days format.
														if (overdue == 1)
															Write(Strings._1_day);
														else
															Write(string.Format(Strings.XXX_days, overdue.ToString()));
													}
													else
														Write("-");
												}
												else
													Write("-");
											}
										}
									}
								}
							}
						}
						else
						{
							// Period ledger: a running balance over receivable and customer credit
							// postings.
							var transactionSet = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual);

							// Keeps postings up to To, drops the three automatic allocation types,
							// and keeps receivable lines for this customer's invoices plus
							// customer credit lines for this customer. It sorts by date; the
							// descending sort on a positive amount puts debits before credits on
							// the same day.
							var orderedTransactions = transactionSet
								.Where(x => x.Date <= To)
								.Where(x =>
									x.Type != TransactionType.AutomaticSalesInvoiceCreditAllocation &&
									x.Type != TransactionType.AutomaticSalesInvoiceOverpaymentAllocation &&
									x.Type != TransactionType.AutomaticCustomerCreditAllocation
								)
								.Where(x =>
									(x.Account == ChartOfAccounts.AccountsReceivable && salesInvoices.ContainsKey(x.SalesInvoice.Value)) ||
									(x.Account == ChartOfAccounts.CustomerCredits && x.Customer.Value == Customer)
								)
								.OrderBy(x => x.Date)
								.ThenByDescending(x => x.AccountAmount > 0)
								.ToArray();

							using (var table = Table(null, "invoice-lines", "width: 100%; margin-top: 20px; border-spacing: 0px; margin-bottom: 0px; border-top: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000"))
							{
								using (var tHead = THead())
								using (var tr = Tr())
								{
									using (var th = Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 100px; text-align: center"))
										Write("<b>" + Strings.Date + "</b>");

									using (var th = Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; padding-left: 10px; text-align: left"))
										Write("<b>" + Strings.Description + "</b>");

									using (var th = Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 100px; text-align: center"))
										Write("<b>" + Strings.Debit + "</b>");

									using (var th = Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 100px; text-align: center"))
										Write("<b>" + Strings.Credit + "</b>");

									using (var th = Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 100px; text-align: center"))
										Write("<b>" + Strings.Balance + "</b>");
								}

								using (var tBody = TBody())
								{
									// The opening balance is the sum of every kept posting dated
									// before From; its row is written only when that sum is not
									// zero.
									var balance = orderedTransactions.Where(x => x.Date < this.From.Value).Sum(x => x.AccountAmount);

									if (balance != 0)
									using (var tr = Tr())
									{
										using (var td = Td(null, "center", "border-left: 1px solid #000; text-align: center"))
											Write(this.From.Value.ToLocalShortDisplayString());

										using (var td = Td(null, "description", "border-left: 1px solid #000"))
											Write(Strings.Opening_balance);

										using (var td = Td(null, "amount", "border-left: 1px solid #000"))
										{
											// A positive opening balance goes in the debit column.
											// A negative one is negated into the credit column, so
											// -250 appears as 250 under Credit.
											if (balance > 0)
												Write(balance.ToCurrencyString(rate));
										}

										using (var td = Td(null, "amount", "border-left: 1px solid #000"))
										{
											if (balance < 0)
												Write((balance * -1).ToCurrencyString(rate));
										}

										using (var td = Td(null, "amount", "border-left: 1px solid #000; font-weight: bold"))
											Write(balance.ToCurrencyStringAsDrCr(rate));
									}

									// Postings from From onward with a nonzero amount. The balance
									// is updated before the row is written, so each row shows the
									// balance after that posting: an opening 100 followed by a
									// receipt of -40 shows 60.
									foreach (var item in orderedTransactions.Where(x => x.Date >= this.From.Value && x.AccountAmount != 0))
									{
										balance += item.AccountAmount;

										using (var tr = Tr())
										{
											using (var td = Td(null, "center", "border-left: 1px solid #000; text-align: center"))
												Write(item.Date.ToLocalShortDisplayString());

											using (var td = Td(null, "description", "border-left: 1px solid #000"))
											{
												// The description depends on the transaction type. A
												// Payment to the customer is labelled as a refund.
												// Types not matched below print their description
												// followed by the type name.
												if (item.Type == TransactionType.CreditNote)
												{
													Write(Strings.CreditNote);
													if (!String.IsNullOrWhiteSpace(item.Reference))
														Write(" " + item.Reference);
												}
												else if (item.Type == TransactionType.JournalEntry)
												{
													if (!String.IsNullOrWhiteSpace(item.Description))
														Write(item.Description);
													else
													{
														Write(Strings.Journal_entry);
														if (!String.IsNullOrWhiteSpace(item.Reference))
															Write(" " + item.Reference);
													}
												}
												else if (item.Type == TransactionType.Payment)
												{
													Write(Strings.Refund);
													if (!String.IsNullOrWhiteSpace(item.Reference))
														Write(" " + item.Reference);
												}
												else if (item.Type == TransactionType.Receipt)
												{
													Write(Strings.Receipt);
													if (!String.IsNullOrWhiteSpace(item.Reference))
														Write(" " + item.Reference);
												}
												else if (item.Type == TransactionType.SalesInvoice)
												{
													Write(Strings.Invoice);
													if (!String.IsNullOrWhiteSpace(item.Reference))
														Write(" " + item.Reference);
												}
												else if (item.Type == TransactionType.AccountsReceivableOpeningBalance || item.Type == TransactionType.AccountsPayableOpeningBalance)
												{
													Write(Strings.Opening_balance);
												}
												else
												{
													Write(item.Description);
													Write(item.Type.ToString());
												}
											}

											// When the posting has a view URL, its amount cell
											// links to it; otherwise the amount is plain text.
											var url = item.GetViewUrl(FileID.Value);

											using (var td = Td(null, "amount", "border-left: 1px solid #000"))
											{
												if (item.AccountAmount > 0)
												{
													if (url != null)
													using (var a = A(url.ToUrl()))
														Write(item.AccountAmount.ToCurrencyString(rate));
													else
														Write(item.AccountAmount.ToCurrencyString(rate));
												}
											}

											// Credits are shown as positive numbers in the credit
											// column, so -40 prints as 40.
											using (var td = Td(null, "amount", "border-left: 1px solid #000"))
											{
												if (item.AccountAmount < 0)
												{
													if (url != null)
													using (var a = A(url.ToUrl()))
														Write((item.AccountAmount * -1).ToCurrencyString(rate));
													else
														Write((item.AccountAmount * -1).ToCurrencyString(rate));
												}
											}

											using (var td = Td(null, "amount", "border-left: 1px solid #000; font-weight: bold"))
												Write(balance.ToCurrencyStringAsDrCr(rate));
										}
									}

									// Only this branch can set scroll: a statement that closes at
									// zero gets no terms and no payment slip.
									if (balance == 0)
										scroll = true;
								}
							}
						}

						if (!scroll)
						{
							using (var div = Div(null, null, "margin-top: 20px; line-height: 175%"))
							{
								// The template's terms are treated as Markdown. AutoNewLines turns
								// single newlines into line breaks.
								var report = new MarkdownSharp.Markdown() { AutoNewLines = true, StrictBoldItalic = true };

								if (invoiceTemplate != null && !String.IsNullOrWhiteSpace(invoiceTemplate.TermsAndPaymentAdvice))
								using (Div())
								{
									this.Write(report.Transform(invoiceTemplate.TermsAndPaymentAdvice));
								}
							}

							// The slip needs Enabled and at least one card type. When no card flag
							// is set, nothing is drawn, even if the slip is enabled.
							if (cutaway.Enabled)
							{
								if (cutaway.Visa || cutaway.Mastercard || cutaway.AmericanExpress || cutaway.Diners)
								using (var table = Table(null, null, "width: 100%; page-break-inside: avoid"))
								using (var tr = Tr())
								using (var td = Td(null, null, "padding-top: 10px; page-break-inside: avoid"))
								{
									using (var div = Div(null, null, "height: 42px"))
									{
										// The scissors image is inlined as a data URI, and the
										// dashed rule is pulled up 20 px and in 32 px so that it
										// runs beside the icon as a cut line.
										Write("<img src=\"data:image/png;base64," + Convert.ToBase64String(scissors) + "\" style=\"height: 32px\" />");

										using (Div(null, null, "margin-top: -20px; margin-left: 32px; border-top: 2px dashed #000"))
										{
										}
									}

									using (Div(null, null, "font-size: 11px"))
									{
										using (Div(null, null, "float: right"))
										using (Div(null, null, "font-weight: bold; font-size: 150%; text-transform: uppercase; text-align: right; font-size: 16px"))
											Write(Strings.Payment_slip);

										using (Table())
										{
											using (var row = Tr())
											{
												using (var cell = Td(null, null, "padding: 5px; padding-top: 10px; padding-bottom: 10px", colspan: 4))
												using (var table2 = Table())
												using (var tr2 = Tr())
												{
													// Each offered card type gets an empty tick box
													// followed by its label.
													if (cutaway.Visa)
													{
														using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
														{
														}
														using (var td2 = Td(null, null, "padding-left: 10px; padding-right: 20px"))
															Write("Visa");
													}

													if (cutaway.Mastercard)
													{
														using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
														{
														}
														using (var td2 = Td(null, null, "padding-left: 10px; padding-right: 20px"))
															Write("Mastercard");
													}

													if (cutaway.AmericanExpress)
													{
														using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
														{
														}
														using (var td2 = Td(null, null, "padding-left: 10px; padding-right: 20px"))
															Write("AMEX");
													}

													if (cutaway.Diners)
													{
														using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
														{
														}
														using (var td2 = Td(null, null, "padding-left: 10px; padding-right: 20px"))
															Write("Diners");
													}
												}
											}

											using (var row = Tr())
											{
												using (var cell = Td(null, null, "padding-right: 0px; padding: 5px; width: 1px; white-space: nowrap"))
													Write("Card number");

												using (var cell = Td(null, null, "padding: 5px 0px", colspan: 3))
												using (var table2 = Table(null, null, "border-collapse: collapse"))
												using (var tr2 = Tr())
												{
													// Sixteen card-number boxes in four groups of four,
													// separated by borderless spacer cells.
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: none; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: none; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: none; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
												}
											}

											using (var row = Tr())
											{
												using (var cell = Td(null, null, "padding-right: 0px; padding: 5px; width: 1px; white-space: nowrap"))
													Write("Expiry date");

												using (var cell = Td(null, null, "padding: 5px 0px"))
												using (var table2 = Table(null, null, "border-collapse: collapse"))
												using (var tr2 = Tr())
												{
													// Two boxes, a slash, and two more boxes for the
													// expiry date.
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: none; width: 16px; height: 24px; text-align: center; vertical-align: middle"))
														Write("/");

													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
												}

												using (var cell = Td(null, null, "padding: 5px 0px", colspan: 2))
												using (var table2 = Table(null, null, "border-collapse: collapse; float: right"))
												using (var tr2 = Tr())
												{
													using (var td2 = Td(null, null, "height: 24px; line-height: 24px; padding-right: 5px"))
														Write("CVV number");

													// Three CVV boxes, plus a fourth when American
													// Express is offered.
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}

													if (cutaway.AmericanExpress)
													using (var td2 = Td(null, null, "border: 1px solid #000; width: 16px; height: 24px"))
													{
													}
												}
											}

											using (var row = Tr())
											{
												using (var cell = Td(null, null, "padding-right: 0px; padding: 5px; width: 1px; white-space: nowrap"))
													Write("Cardholder name");

												// The cell is left empty; its bottom border is the
												// line on which the cardholder name is written.
												using (var cell = Td(null, null, "padding: 5px; border-bottom: 1px solid #000", colspan: 3))
													Write("");
											}

											using (var row = Tr())
											{
												// The amount paid and signature fields are blank
												// cells whose bottom borders form the writing lines.
												using (var cell = Td(null, null, "padding-right: 0px; padding: 5px; padding-top: 10px; width: 1px; white-space: nowrap"))
													Write(Strings.Amount_paid);

												using (var cell = Td(null, null, "padding: 5px 0px; border-bottom: 1px solid #000; width: 100px; padding-top: 10px"))
												{
												}

												using (var cell = Td(null, null, "padding: 5px; text-align: right; width: 1px; padding-left: 20px; padding-top: 10px"))
													Write(Strings.Signature);

												using (var cell = Td(null, null, "padding: 5px; border-bottom: 1px solid #000; padding-top: 10px"))
												{
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
}
