/*
 * Lists every line of payments paid out of, and receipts paid into, the business's bank accounts,
 * and lets the user reassign the account or tax code of selected lines in bulk. Get flattens each
 * non-null payment or receipt line into a Row and sorts the rows newest first. It then filters
 * them by the search term, pages them, and renders a table of checkboxes plus a bulk-update form.
 * Post receives the checked rows as key/index pairs, rewrites those lines on the stored objects,
 * and redirects back to the listing.
 */
using HttpFramework.Html;
using Manager.Globalization;
using Manager.Model;
using Manager.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using ManagerServer.Extensions;
using HttpFramework;

namespace ManagerServer.HttpHandlers.Businesses.Business.BankAccounts
{
	/// <summary>
	/// Uses the query fields below for Get, and the posted FormData for Post.
	/// </summary>
	internal sealed class FindAndRecodeBankTransactions : HtmlResource
	{
		/// <summary>
		/// Shape of the bulk-update POST body: the chosen account and tax code plus one Item per
		/// rendered row.
		/// </summary>
		public sealed class FormData
		{
			/// <summary>
			/// Key is only present when the row's checkbox was ticked; Index is the line's position
			/// in the object's Lines array.
			/// </summary>
			public sealed class Item
			{
				public Guid? Key;
				public int Index;
			}
			public Guid? Account;
			public Guid? TaxCode;
			public Item[] Items;
		}
		/// <summary>
		/// One payment or receipt line prepared for display; several rows can share a Key when an
		/// object has several lines.
		/// </summary>
		public sealed class Row
		{
			public Guid Key;
			/// <summary>
			/// Position in the original Lines array, counting skipped null lines, so Post can
			/// address the same element.
			/// </summary>
			public int Index;
			public DateTime Date;
			public string BankAccount;
			public string Account;
			public string Tax;
			public decimal Amount;
			public string Description;
			public string Contact;
			public Type Type;
		}
		/// <summary>
		/// When set, restricts the listing to that bank account and hides the bank account column.
		/// </summary>
		public Guid? BankAccount;
		public int? Skip;
		public int? Take;
		public string Term;
		public override void Get()
		{
			// Lookups used to turn line references into display names; unknown keys fall back to
			// defaults below.
			var allAccounts = Accounts.GetAccounts(this).ToDictionary(x => x.Key);
			var allTaxCodes = Manager.Query.TaxCodes.GetTaxCodes(Objects, this.FileID.Value).ToDictionary(x => x.Key, x => x.Name);
			var bankAccounts = (from b in Objects.Get(this.FileID.Value).OfType<BankAccount>() select b).ToDictionary(x => x.Key, x => x.Name);
			var allTransactions = new List<Row>();
			foreach (var payment in Objects.Get(this.FileID.Value).OfType<Payment>())
			{
				// Only payments whose credit side is a known bank account (and the selected one,
				// if any) are listed.
				if (payment.CreditAccount.HasValue && bankAccounts.ContainsKey(payment.CreditAccount.Value) && (!BankAccount.HasValue || payment.CreditAccount.Value == BankAccount.Value) && payment.Lines != null)
				{
					// Iterates by position rather than skipping nulls first so i stays equal to
					// the array index stored in Row.Index.
					for (var i = 0; i < payment.Lines.Length; i++)
					{
						if (payment.Lines[i] != null)
						{
							// A missing or unknown account shows as Suspense; a missing or unknown
							// tax code shows as "-".
							var account = Strings.Suspense;
							if (payment.Lines[i].Account.HasValue && allAccounts.ContainsKey(payment.Lines[i].Account.Value))
							{
								account = allAccounts[payment.Lines[i].Account.Value].Name;
							}
							var tax = "-";
							if (payment.Lines[i].TaxCode.HasValue && allTaxCodes.ContainsKey(payment.Lines[i].TaxCode.Value))
							{
								tax = allTaxCodes[payment.Lines[i].TaxCode.Value];
							}
							// Payment amounts are negated so money leaving the bank displays as
							// negative, e.g. a line of 120.00 becomes -120.00 and renders red.
							allTransactions.Add(new Row
							{
								Key = payment.Key,
								Index = i,
								BankAccount = bankAccounts[payment.CreditAccount.Value],
								Account = account,
								Tax = tax,
								Type = typeof(Payment),
								Amount = payment.Lines[i].Amount * decimal.MinusOne,
								Contact = payment.Payee,
								Date = payment.Date,
								Description = payment.Lines[i].Description.IfEmptyReplaceWith(payment.Description)
							});
						}
					}
				}
			}

			foreach (var receipt in Objects.Get(this.FileID.Value).OfType<Receipt>())
			{
				// Mirror of the payment loop, using the debit side because receipts put money into
				// the bank account.
				if (receipt.DebitAccount.HasValue && bankAccounts.ContainsKey(receipt.DebitAccount.Value) && (!BankAccount.HasValue || receipt.DebitAccount.Value == BankAccount.Value) && receipt.Lines != null)
				{
					for (var i = 0; i < receipt.Lines.Length; i++)
					{
						if (receipt.Lines[i] != null)
						{
							var account = Strings.Suspense;
							if (receipt.Lines[i].Account.HasValue && allAccounts.ContainsKey(receipt.Lines[i].Account.Value))
							{
								account = allAccounts[receipt.Lines[i].Account.Value].Name;
							}
							var tax = "-";
							if (receipt.Lines[i].TaxCode.HasValue && allTaxCodes.ContainsKey(receipt.Lines[i].TaxCode.Value))
							{
								tax = allTaxCodes[receipt.Lines[i].TaxCode.Value];
							}
							// Receipt amounts keep their sign; the line description falls back to
							// the receipt's own description when empty.
							allTransactions.Add(new Row
							{
								Key = receipt.Key,
								Index = i,
								BankAccount = bankAccounts[receipt.DebitAccount.Value],
								Account = account,
								Tax = tax,
								Type = typeof(Receipt),
								Amount = receipt.Lines[i].Amount,
								Contact = receipt.Payer,
								Date = receipt.Date,
								Description = receipt.Lines[i].Description.IfEmptyReplaceWith(receipt.Description)
							});
						}
					}
				}
			}
			// LINQ ordering is stable, so rows on the same date keep payments before receipts and
			// their line order.
			allTransactions = allTransactions.OrderByDescending(x => x.Date).ToList();
			// Count before the search filter, used later to report how many rows the term hid.
			var filtered = allTransactions.Count;
			if (!string.IsNullOrWhiteSpace(Term))
			{
				// A row matches when its description, contact, account name or tax name contains
				// the term, ignoring case under the current culture; the first hit returns true.
				allTransactions = allTransactions.Where(x =>
				{
					if (string.IsNullOrWhiteSpace(x.Description) || !x.Description.Contains(Term, StringComparison.CurrentCultureIgnoreCase))
					{
						if (string.IsNullOrWhiteSpace(x.Contact) || !x.Contact.Contains(Term, StringComparison.CurrentCultureIgnoreCase))
						{
							if (string.IsNullOrWhiteSpace(x.Account) || !x.Account.Contains(Term, StringComparison.CurrentCultureIgnoreCase))
							{
								return !string.IsNullOrWhiteSpace(x.Tax) && x.Tax.Contains(Term, StringComparison.CurrentCultureIgnoreCase);
							}
						}
					}
					return true;
				}).ToList();
			}
			// Defaults give the first page of 50 rows; Skip 50, Take 50 would show rows 51–100 of
			// the filtered list.
			if (!Skip.HasValue)
			{
				Skip = 0;
			}
			if (!Take.HasValue)
			{
				Take = 50;
			}
			var transactions = allTransactions.Skip(Skip.Value).Take(Take.Value).ToArray();
			// Contact column is shown only if a row on the current page has a contact.
			var hasContact = transactions.Any(x => !string.IsNullOrWhiteSpace(x.Contact));
			var baseCurrency = Manager.Query.BaseCurrency.GetBaseCurrency(Objects, this.FileID.Value);
			using (new Template(this, Strings.FindAndRecode))
			{
				// The assembly version is appended as a query string so browsers reload these
				// files after an upgrade.
				Script("resources/jquery/jquery-1-8-2-min.js?v=" + typeof(Template).Assembly.GetName().Version);
				Script("resources/select2/select2.js?v=" + typeof(Template).Assembly.GetName().Version);
				Script("resources/typeahead/typeahead-min.js?v=" + typeof(Template).Assembly.GetName().Version);
				LinkStylesheet("resources/select2/select2.css?" + typeof(Template).Assembly.GetName().Version);
				LinkStylesheet("resources/typeahead/typeahead.css?" + typeof(Template).Assembly.GetName().Version);
				using (Script())
				{
					// Turns both selects into select2 boxes whose cleared state reads "do not
					// recode", and makes the header checkbox toggle every row checkbox.
					Write(@"$(function() {
$('select[name=Account]').select2({ allowClear: true, placeholder: " + Strings.DoNotRecode.EncodeJsString() + @", width: '250px' });
$('select[name=TaxCode]').select2({ allowClear: true, placeholder: " + Strings.DoNotRecode.EncodeJsString() + @", width: '150px' });
$('#checkAll').click(function(){ $('input.bulk').not(this).prop('checked', this.checked); });
                });");
				}
				using (Div(@class:"panel panel-default"))
				{
					// The search form uses GET so the term ends up in the URL; hidden inputs carry
					// the file and bank account through the search.
					using (var form = Form(action: new FindAndRecodeBankTransactions().ToUrl(), method: "GET", @class: "form-inline"))
					{
                        using (Div(@class: "panel-heading", style: "border-bottom: 1px solid #ddd"))
						{
							using (Span(@class: "header", style: "margin-right: 10px")) Write(Strings.FindAndRecode);
							InputHidden(name: "FileID", value: this.FileID.ToString());
							// An unset BankAccount renders as an empty value.
							InputHidden(name: "BankAccount", value: BankAccount.ToString());

							using (Div(@class: "form-group"))
							{
								InputText(@class: "form-control input-sm", name: "Term", value: this.Term, placeholder: Strings.Search);
							}
							Write("&nbsp;");
							using (Button(@class: "btn btn-default btn-sm")) Write(Strings.Search);
						}
					}

					// Number of rows excluded by the term, e.g. 80 rows before filtering and 12
					// after gives 68.
					var extra = filtered - allTransactions.Count;
					HiddenRows(Term, extra, new FindAndRecodeBankTransactions {BankAccount = BankAccount, FileID = this.FileID}.ToUrl());
					// With nothing on this page, only the empty notice is rendered; the bulk form
					// and pagination are skipped.
					if (transactions.Length == 0)
					{
						using (Div(style: "text-align: center; padding: 50px", @class: "well"))
						{
							using (Span(style: "color: #ccc; font-size: 18px; font-weight: bold; text-shadow: 1px 1px 0px #fff")) Write(Strings.Empty);
						}
						return;
					}
					using (var form = Form(action: ToUrl(), method: "POST"))
					{
						// n numbers the rows so each posts as Items[n].Key and Items[n].Index.
						var n = 0;
						using (var table = Table(style: "margin-bottom: 0px", @class: "table table-striped"))
						{
							using (THead())
							{
								using (Tr())
								{
									using (Th(style: "text-align: center")) InputCheckbox(id:"checkAll");
									using (Th(style: "text-align: center")) Img("resources/webalys/_16px/edition-35.png");
									using (Th(style: "text-align: center")) Write(Strings.Date);
									// Optional header cells here must match the optional cells
									// written per row, or the columns shift.
									if (!BankAccount.HasValue) using (Th()) Write(Strings.Bank_account);
									using (Th()) Write(Strings.Account);
									if (allTaxCodes.Any()) using (Th(style: "text-align: center")) Write(Strings.Tax);
									using (Th()) Write(Strings.Description);
									if (hasContact) using (Th()) Write(Strings.Contact);
									using (Th(style: "text-align: center")) Write(Strings.Amount);
								}
							}
							
							foreach (var transaction in transactions)
							{
								using (Tr())
								{
									using (Td(style: "width: 1px")) 
									{ 
										// Unticked checkboxes are not submitted, so their Items
										// have an Index but no Key and Post skips them.
										InputCheckbox(@class:"bulk", name: "Items["+n+"].Key", value: transaction.Key.ToString());
										InputHidden(name: "Items["+n+"].Index", value: transaction.Index.ToString());
										n++;
									}
									using (Td(style: "width: 1px"))
									{
										// The edit link opens the receipt or payment form with a
										// referrer back to this page.
										var url = transaction.Type == typeof(Receipt) ? new ReceiptForm { FileID = this.FileID, Key = transaction.Key, Referrer = this.ToReferrer()}.ToUrl() : new PaymentForm { FileID = this.FileID, Key = transaction.Key, Referrer = this.ToReferrer()}.ToUrl();
										using (A(href: url, @class: "btn btn-default btn-xs")) Write(Strings.Edit);
									}
									using (Td(style: "text-align: center; width: 1px; white-space: nowrap; color: #666")) Write(transaction.Date.ToLocalShortDisplayString());
									if (!BankAccount.HasValue) using (Td(style: "color: #666")) Write(transaction.BankAccount);
									// Newlines become line breaks and term matches are marked in
									// the cell text.
									using (Td()) WriteMark((transaction.Account ?? "").Replace("\n", "<br />"), Term);
									if (allTaxCodes.Any()) using (Td(style: "text-align: center")) WriteMark((transaction.Tax ?? "").Replace("\n", "<br />"), Term);
									using (Td(style: "color: #666")) WriteMark((transaction.Description ?? "").Replace("\n", "<br />"), Term);
									if (hasContact) using (Td()) WriteMark(transaction.Contact, Term);
									using (Td(@class:"text-align-right", style: "font-weight: bold; width: 100px; white-space: nowrap"))
									{
										using (Span(style: transaction.Amount < 0M ? "color: red" : null)) Write(transaction.Amount.ToCurrencyString(baseCurrency, true));
									}
								}
							}
						}

						using (Div(@class: "panel-footer"))
						{
							using (var table = Table())
							{
								using (var r = Tr())
								{
									using (Td(style: "vertical-align: bottom")) Img("resources/webalys/_32px/interface-1.png", style: "opacity: 0.1");
									using (Td(style: "padding-left: 5px"))
									{
										using (Label(style: "margin-bottom: 2px")) Write(Strings.Account);
										using (Div())
										{
											using (var select = Select(name: "Account"))
											{
												// The leading empty option lets the user leave the
												// account unchanged.
												Option();
												foreach (var group in (from a in allAccounts group a by a.Value.Category into g orderby g.Key select g))
												{
													using (OptGroup(label: group.Key.ToString()))
													{
														foreach (var account in (from x in @group orderby x.Value.Name select x))
														{
															// These chart-of-accounts entries are left out of
															// the recode choices.
															if (account.Key == ChartOfAccounts.AccountsPayable || account.Key == ChartOfAccounts.AccountsReceivable || account.Key == ChartOfAccounts.CashAtBank || account.Key == ChartOfAccounts.CashOnHand || account.Key == ChartOfAccounts.RetainedEarnings || account.Key == ChartOfAccounts.WagesAndSalaries)
															{
																continue;
															}
															Option(value: account.Key.ToString(), name: account.Value.Name);
														}
													}
												}
											}
										}
									}
									if (allTaxCodes.Any())
									{
										using (Td(style: "padding-left: 5px"))
										{
											using (Label(style: "margin-bottom: 2px")) Write(Strings.Tax);
											using (Div())
											{
												using (var select = Select(name: "TaxCode"))
												{
													// Besides the blank "do not recode" option,
													// Guid.Empty stands for "no tax", which Post turns
													// into clearing the tax code.
													Option();
													var taxID = Guid.Empty;
													Option(value: taxID.ToString(), name: Strings.NoTax);
													foreach (var account in (from x in allTaxCodes orderby x.Value select x))
													{
														Option(value: account.Key.ToString(), name: account.Value);
													}
												}
											}
										}
									}
									using (Td(style: "padding-left: 10px; vertical-align: bottom"))
									{
										// Posts the number of rendered rows alongside the Items
										// fields.
										InputHidden(name: "Items", value: n.ToString());
										InputSubmit(@class: "btn btn-success", style: "font-weight: bold", value: Strings.BulkUpdate);
									}
								}
							}
						}
						// Paging links keep the bank account and term, and the count used is the
						// filtered total.
						Pagination(Skip.Value, Take.Value, allTransactions.Count, new FindAndRecodeBankTransactions { FileID = this.FileID, BankAccount = BankAccount, Term = Term }.ToUrl(), true);
					}
				}
			}
		}
		public override void Post()
		{
			// Each entry in form.Items is resolved against the file's payments and receipts by
			// key.
			var form = Serialization.Parse<FormData>(Request.Form);
			var payments = Objects.Get(this.FileID.Value).OfType<Payment>().ToDictionary(x => x.Key);
			var receipts = Objects.Get(this.FileID.Value).OfType<Receipt>().ToDictionary(x => x.Key);
			foreach (var i in form.Items)
			{
				// Skips rows whose checkbox was not ticked.
				if (!i.Key.HasValue) continue;
				if (payments.ContainsKey(i.Key.Value))
				{
					var payment = payments[i.Key.Value];
					// An account is only written when one was chosen; otherwise the line's account
					// stays as it was.
					if (form.Account.HasValue)
					{
						payment.Lines[i.Index].Account = form.Account;
					}
					if (form.TaxCode.HasValue)
					{
						// Guid.Empty from the "no tax" option clears the tax code; any other value
						// replaces it.
						if (form.TaxCode.Value == Guid.Empty)
						{
							payment.Lines[i.Index].TaxCode = null;
						}
						else
						{
							payment.Lines[i.Index].TaxCode = form.TaxCode.Value;
						}
					}
					// The payment is stored after each item, so a payment with several ticked
					// lines is written once per line.
					Objects.Put(this.FileID.Value, payment);
				}

				// Receipts are checked separately with the same account and tax rules.
				if (receipts.ContainsKey(i.Key.Value))
				{
					var receipt = receipts[i.Key.Value];
					if (form.Account.HasValue)
					{
						receipt.Lines[i.Index].Account = form.Account.Value;
					}
					if (form.TaxCode.HasValue)
					{
						if (form.TaxCode.Value == Guid.Empty)
						{
							receipt.Lines[i.Index].TaxCode = null;
						}
						else
						{
							receipt.Lines[i.Index].TaxCode = form.TaxCode.Value;
						}
					}
					Objects.Put(this.FileID.Value, receipt);
				}
			}
			// Redirects to this resource's URL after the updates are stored.
			Response.RedirectLocation = ToUrl();
		}
	}
}
