/*
 * Renders one bank account's page. It finds the account by Key among the file's objects and
 * redirects to the account list if there is no match. Otherwise it writes a heading with action
 * links and a statement-style table. The table shows the ten most recently cleared transactions,
 * led by an opening-balance row for older cleared ones, and ends with balance totals. Form links
 * carry the referrer so the forms can return to this page.
 */
using HttpFramework;
using HttpFramework.Html;
using Manager;
using Manager.Globalization;
using Manager.Query;
using ManagerServer.Extensions;
using System;
using System.Linq;
using System.Net;

namespace ManagerServer.HttpHandlers.Businesses.Business.BankAccounts
{
	sealed class BankAccountView : HtmlResource
	{
		/// <summary>
		/// Matched against each BankAccount's Key in the current file; it also prefills the linked
		/// forms.
		/// </summary>
		public Guid Key;
		public override void Get()
		{
			using (new Template(this, Strings.Bank_account))
			{
				// Computed once and passed to the edit and transaction forms, so each of them can
				// return here.
				var referrer = ToReferrer();

				// SingleOrDefault gives null when no account has this Key, and throws if more than
				// one does.
				var account = Objects.Get(FileID.Value).OfType<Manager.Model.BankAccount>().SingleOrDefault(x => x.Key == Key);
				if (account == null)
				{
					// Sends the browser to the account list; the return skips all table output.
					Response.RedirectLocation = new BankAccounts
					{
						FileID = FileID,
					}.ToUrl();
					return;
				}

				// Materialised to an array because it is filtered and summed several times below.
				var transactions = Manager.Query.BankTransactions.GetCashBankTransactions(Objects, FileID.Value).Where(x => x.Account == Key).ToArray();

				using (Style())
				{
					Write("table.lines { width: 100%; border-spacing: 0px; margin-bottom: 0px; border-top: 1px solid #000; border-right: 1px solid #000 }");
					Write("table.lines th { border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px 10px; text-align: left }");
					Write("table.lines td { border-left: 1px solid #000; padding: 5px; text-align: left; padding: 5px 10px; vertical-align: top }");
				}

				using (Div(@class: "panel panel-default"))
				{
					using (var heading = Div(@class: "panel-heading"))
					using (var table = Table(style: "border-collapse: separate; width: 100%"))
					using (var tr = Tr())
					{
						// A 1px width with nowrap shrinks the cell to its content, so the last
						// cell takes the remaining width.
						using (var td = Td(style: "padding-right: 10px; white-space: nowrap; width: 1px; height: 32px"))
						using (Span(@class: "header"))
							Write(WebUtility.HtmlEncode(account.Name));
						using (var td = Td(style: "padding: 0px 10px; white-space: nowrap; width: 1px; border-right: 1px solid #ddd"))
						using (A(href: new BankAccountForm
						{
							FileID = FileID,
							Key = Key,
							Referrer = referrer,
						}.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-right: 5px"))
							Write(Strings.Edit);
						using (var td = Td(style: "padding: 0px 10px; white-space: nowrap; width: 1px; border-left: 1px solid #fff; border-right: 1px solid #ddd"))
						{
							// Receiving money prefills this account as the debit side, while spend
							// and transfer prefill it as the credit side.
							using (A(href: new ReceiptForm
							{
								FileID = FileID,
								DebitAccount = Key,
								Referrer = referrer,
							}.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-right: 5px"))
								Write(Strings.ReceiveMoney);
							using (A(href: new PaymentForm
							{
								FileID = FileID,
								CreditAccount = Key,
								Referrer = referrer,
							}.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-right: 5px"))
								Write(Strings.SpendMoney);
							using (A(href: new TransferForm
							{
								FileID = FileID,
								CreditAccount = Key,
								Referrer = referrer,
							}.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-right: 5px"))
								Write(Strings.TransferMoney);
						}
						// Unlike the other action links, this one passes no referrer.
						using (var td = Td(style: "padding: 0px 10px; border-left: 1px solid #fff"))
						using (A(href: new ImportBankStatementForm
						{
							FileID = FileID,
							BankAccountID = Key,
						}.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold"))
							Write(Strings.ImportBankStatement);
					}

					using (var content = Div(@class: "panel-body well"))
					using (Div(@class: "panel", id: "printable-content", style: "max-width: 800px; font-size: 12px; padding: 30px"))
					{
						using (Div(style: "margin-bottom: 20px; margin-top: 0px; font-weight: bold; font-size: 24px; line-height: 175%"))
							Write(WebUtility.HtmlEncode(account.Name));
						using (var table = Table(@class: "lines"))
						{
							using (THead())
							using (var tr = Tr())
							{
								using (var th = Th(style: "text-align: center; width: 100px"))
									Write(Strings.Date);
								using (var th = Th())
									Write(Strings.Description);
								using (var th = Th(style: "text-align: right; width: 120px"))
									Write(Strings.Amount);
							}
							using (TBody())
							{
								// Only Cleared and Uncleared items enter the totals; any other
								// status counts toward no balance.
								var cleared = transactions.Where(x => x.Status == Manager.Model.Enums.BankClearStatus.Cleared).ToArray();
								var uncleared = transactions.Where(x => x.Status == Manager.Model.Enums.BankClearStatus.Uncleared).ToArray();

								// The statement balance is the plain sum of cleared amounts;
								// payments are negative, so they reduce it.
								var cashBalance = cleared.Sum(x => x.Amount);
								var unclearedPayments = uncleared.Where(x => x.Amount < decimal.Zero).Sum(x => x.Amount);
								var unclearedReceipts = uncleared.Where(x => x.Amount > decimal.Zero).Sum(x => x.Amount);

								// Example: cleared items summing to 500, uncleared payments of
								// -120 and uncleared receipts of 30 give an actual balance of 410.
								var actualBalance = cashBalance + unclearedPayments + unclearedReceipts;
								// A null credit limit counts as zero; with a limit of 1000, the
								// 410 above becomes an available balance of 1410.
								var availableBalance = actualBalance + (account.CreditLimit ?? decimal.Zero);

								// Takes the ten newest items by ClearDate, then reorders those ten
								// oldest-first for display.
								var items = cleared
									.OrderByDescending(x => x.ClearDate)
									.Take(10)
									.OrderBy(x => x.ClearDate)
									.ToArray();
								// Uses the same descending order as the line above, so the items
								// skipped here are exactly those left out of the list. Example: 14
								// cleared items put the oldest 4 into this sum.
								var priorTransactions = cleared
									.OrderByDescending(x => x.ClearDate)
									.Skip(10)
									.Sum(x => x.Amount);

								// A non-zero sum means there are more than ten cleared items, so
								// items.First() always has an element. Older items that net to
								// exactly zero produce no row.
								if (priorTransactions != decimal.Zero)
									using (var tr = Tr())
									{
										// Shows the Date of the earliest listed item, while the
										// list itself is ordered by ClearDate.
										using (var td2 = Td(style: "text-align: center; white-space: nowrap; width: 100px; font-style: italic"))
											Write(items.First().Date.ToLocalShortDisplayString());
										using (var td2 = Td(style: "font-style: italic"))
											Write(Strings.Opening_balance);
										using (var td2 = Td(style: "text-align: right; font-style: italic"))
											Write(priorTransactions.ToCurrencyString(account.Currency));
									}

								foreach (var item in items)
								{
									using (var tr = Tr())
									{
										using (var td2 = Td(style: "text-align: center; white-space: nowrap; width: 100px"))
											Write(item.Date.ToLocalShortDisplayString());
										using (var td2 = Td())
										{
											// Falls back to the category when the description is
											// empty or whitespace.
											var text = item.Description;
											if (String.IsNullOrWhiteSpace(text))
												text = item.Category;
											Write(WebUtility.HtmlEncode(text));
										}
										// The amount links to the form matching the transaction
										// type; any other type shows the amount as plain text.
										using (var td2 = Td(style: "text-align: right"))
											switch (item.Type)
											{
												case Manager.Query.BankTransactions.ItemType.Payment:
													using (A(href: new PaymentForm
													{
														FileID = FileID,
														Key = item.Transaction,
														Referrer = referrer,
													}.ToUrl()))
														Write(item.Amount.ToCurrencyString(item.Currency));
													break;
												case Manager.Query.BankTransactions.ItemType.Receipt:
													using (A(href: new ReceiptForm
													{
														FileID = FileID,
														Key = item.Transaction,
														Referrer = referrer,
													}.ToUrl()))
														Write(item.Amount.ToCurrencyString(item.Currency));
													break;
												case Manager.Query.BankTransactions.ItemType.Transfer:
													using (A(href: new TransferForm
													{
														FileID = FileID,
														Key = item.Transaction,
														Referrer = referrer,
													}.ToUrl()))
														Write(item.Amount.ToCurrencyString(item.Currency));
													break;
												default:
													Write(item.Amount.ToCurrencyString(item.Currency));
													break;
											}
									}
								}
								// A blank row whose bottom border closes the transaction list
								// above the totals.
								using (var tr = Tr())
								{
									using (Td(style: "border-bottom: 1px solid #000"))
										Write("&nbsp;");
									using (Td(style: "border-bottom: 1px solid #000"))
										Write("&nbsp;");
									using (Td(style: "border-bottom: 1px solid #000"))
										Write("&nbsp;");
								}
								using (var tr = Tr())
								{
									// Spans the date and description columns, so the label sits
									// directly left of the amount column.
									using (Td(style: "border-left: none; text-align: right; font-weight: bold", colspan: 2))
										Write(Strings.StatementBalance);
									// The statement balance links to the list of this account's
									// statement transactions.
									using (var td2 = Td(style: "font-weight: bold; text-align: right; border-bottom: 1px solid #000"))
									using (A(href: new BankStatementTransactions
									{
										FileID = FileID,
										BankAccount = Key,
									}.ToUrl()))
										Write(cashBalance.ToCurrencyString(account.Currency));
								}
								// Shown only when uncleared receipts exist; their sum is positive.
								if (unclearedReceipts > decimal.Zero)
									using (var tr = Tr())
									{
										using (Td(style: "border-left: none; text-align: right", colspan: 2))
											Write(Strings.UnclearedDeposits);
										using (var td2 = Td(style: "text-align: right; border-bottom: 1px solid #000"))
										using (A(href: new UnclearedReceipts
										{
											FileID = FileID,
											BankAccount = Key,
										}.ToUrl()))
											Write(unclearedReceipts.ToCurrencyString(account.Currency));
									}
								// Uncleared payments sum to a negative number, so the check is for
								// values below zero.
								if (unclearedPayments < decimal.Zero)
									using (var tr = Tr())
									{
										using (Td(style: "border-left: none; text-align: right", colspan: 2))
											Write(Strings.UnclearedPayments);
										using (var td2 = Td(style: "text-align: right; border-bottom: 1px solid #000"))
										using (A(href: new UnclearedPayments
										{
											FileID = FileID,
											BankAccount = Key,
										}.ToUrl()))
											Write(unclearedPayments.ToCurrencyString(account.Currency));
									}
								// Without uncleared items the actual balance equals the statement
								// balance, so the row is skipped.
								if (unclearedPayments < decimal.Zero || unclearedReceipts > decimal.Zero)
									using (var tr = Tr())
									{
										using (Td(style: "border-left: none; text-align: right; font-weight: bold", colspan: 2))
											Write(Strings.ActualBalance);
										using (var td2 = Td(style: "text-align: right; font-weight: bold; border-bottom: 1px solid #000"))
											Write(actualBalance.ToCurrencyString(account.Currency));
									}
								// Any non-zero limit, including a negative one, shows both rows.
								// Reading CreditLimit.Value inside this block is fine, because a
								// non-zero value cannot be null.
								if ((account.CreditLimit ?? 0) != decimal.Zero)
								{
									using (var tr = Tr())
									{
										using (Td(style: "border-left: none; text-align: right", colspan: 2))
											Write(Strings.AvailableCredit);
										using (var td2 = Td(style: "text-align: right; border-bottom: 1px solid #000"))
											Write(account.CreditLimit.Value.ToCurrencyString(account.Currency));
									}
									using (var tr = Tr())
									{
										using (Td(style: "border-left: none; text-align: right; font-weight: bold", colspan: 2))
											Write(Strings.AvailableBalance);
										// The available balance is the actual balance plus the
										// credit limit, as computed before the rows were written.
										using (var td2 = Td(style: "text-align: right; font-weight: bold; border-bottom: 1px solid #000"))
											Write(availableBalance.ToCurrencyString(account.Currency));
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
