/*
 * Builds the full general ledger for one entity as a flat array of transactions. Postings from
 * every ITransaction object pass through Sanitize, tax expansion and account amount filling, and
 * are then walked day by day. That walk keeps running balances per invoice, customer and supplier,
 * and uses them to post late payment fees, prepayment and overpayment moves, and automatic credit
 * allocations. Later passes over the collected list add disbursement write-offs and mark-ups, the
 * cash-basis split of receipts and payments, billable time adjustments, foreign exchange
 * revaluations, inventory cost of goods sold, asset disposals and equity descriptions. Each pass
 * reads what earlier passes appended, so their order matters.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Model.Master;

#endregion

namespace Manager.Query
{
	/// <summary>
	/// Static holder for the ledger builder; the nested classes below keep the running totals that
	/// its passes update.
	/// </summary>
	public static class GeneralLedgerTransactions
	{
		/// <summary>
		/// Extension method on ApplicationData that returns every ledger posting for the entity,
		/// including automatic entries. The accountingBasis argument switches the cash-only and
		/// accrual-only passes. The result comes back in the order postings were appended, not
		/// sorted by date.
		/// </summary>
		public static Transaction[] GetAllGeneralLedgerTransactions(this ApplicationData objects, Guid entityId, AccountingBasis accountingBasis)
		{
			// Single accumulator shared by all passes. Later passes query it and append to it. The
			// cash-basis pass swaps it for a filtered copy.
			List<Transaction> transactions = new List<Transaction>();

			var context = GeneralLedgerContext.GetGeneralLedgerContext(objects, entityId);
			var baseCurrency = BaseCurrency.GetBaseCurrency(objects, entityId);
			// Decimal places used only when GetCostPrice rounds inventory cost. The value stays 2
			// when the entity has no base currency.
			int cs = 2;
			if (baseCurrency.HasValue)
			{
				// With a base currency, its DecimalPlaces replaces the default, so average
				// inventory costs round to that currency's precision.
				cs = context.Currencies[baseCurrency.Value].DecimalPlaces;
			}

			var accountingObjects = objects.Get(entityId);

			// Reads the entity's setting for automatic credit allocation. When no settings object
			// carries this key, a fresh one is used. A null Enabled counts as true, so allocation
			// runs unless it is set to false. SingleOrDefault throws if more than one object
			// matches.
			bool automaticCreditAllocations = (accountingObjects.OfType<AutomaticCreditAllocations>().SingleOrDefault(x => x.Key == Serialization.AutomaticCreditAllocations) ?? new AutomaticCreditAllocations()).Enabled ?? true;

			// Running balance due per sales invoice, seeded with zero for every known invoice so
			// that += never misses a key. Receivable debits raise it; receipts, which are credits,
			// lower it. A negative value means the invoice has been overpaid.
			var salesInvoiceCreditBalances = context.SalesInvoices.ToDictionary(x => x.Key, x => decimal.Zero);
			// Running balance per purchase invoice, with the opposite sign. Payable credits make
			// it negative, and payments raise it toward zero. A positive value means the supplier
			// has been overpaid.
			var purchaseInvoiceDebitBalances = context.PurchaseInvoices.ToDictionary(x => x.Key, x => decimal.Zero);
			// Receipts dated before their invoice's issue date collect here per invoice. They are
			// held as customer credit until the issue date is reached in the day loop.
			var salesInvoiceAvailableBalances = context.SalesInvoices.ToDictionary(x => x.Key, x => decimal.Zero);
			var purchaseInvoiceAvailableBalances = context.PurchaseInvoices.ToDictionary(x => x.Key, x => decimal.Zero);
			// Running unapplied credit per customer. A negative value is credit the customer
			// holds, and the allocation step spends it against open invoices.
			var customerCreditBalances = context.Customers.ToDictionary(x => x.Key, x => decimal.Zero);
			// Running credit per supplier. A positive value is credit the entity holds with that
			// supplier.
			var supplierCreditBalances = context.Suppliers.ToDictionary(x => x.Key, x => decimal.Zero);
			// Invoices grouped by issue date, so each day can find the invoices issued that day
			// and release any held prepayments to them.
			var salesInvoicesByDate = context.SalesInvoices.GroupBy(x => x.Value.IssueDate).ToDictionary(x => x.Key, x => x.ToArray());
			var purchaseInvoicesByDate = context.PurchaseInvoices.GroupBy(x => x.Value.IssueDate).ToDictionary(x => x.Key, x => x.ToArray());
			// Open invoices per customer, ordered by due date (issue date when no due date is set)
			// and then by reference. This order decides which invoices are paid first from
			// customer credit. Invoices without a customer are left out.
			var salesInvoicesByCustomer = context.SalesInvoices.Values.Where(x => x.To.HasValue).GroupBy(x => x.To.Value).ToDictionary(x => x.Key, x => x.OrderBy(y => y.GetDueDate() ?? y.IssueDate).ThenBy(y => y.Reference).ToArray());
			// Same grouping for suppliers. It uses the DueDate property where sales invoices use
			// GetDueDate(), and skips invoices without From.
			var purchaseInvoicesBySupplier = context.PurchaseInvoices.Values.Where(x => x.From.HasValue).GroupBy(x => x.From.Value).ToDictionary(x => x.Key, x => x.OrderBy(y => y.DueDate ?? y.IssueDate).ThenBy(y => y.Reference).ToArray());

			// A null result from GetTransactions counts as no postings. Sanitize moves postings
			// with missing or unknown links to Suspense. CalculateTaxes can turn one posting into
			// several, and PopulateAccountAmount fills AccountAmount. Postings are then grouped by
			// date in ascending order, so every running balance is built chronologically.
			foreach (var day in accountingObjects.OfType<ITransaction>()
				.SelectMany(x => x.GetTransactions(context) ?? new Transaction[0])
				.Select(x => GeneralLedgerTransactions.Sanitize(context, x))
				.SelectMany(x => context.CalculateTaxes(x))
				.Select(x => context.PopulateAccountAmount(x))
				.GroupBy(x => x.Date)
				.OrderBy(x => x.Key))
			{
				// Days before StartDate are skipped entirely. Their postings reach neither the
				// output nor any running balance, so invoices settled before that date start at
				// zero.
				if (context.StartDate.HasValue && context.StartDate.Value > day.Key)
				{
					continue;
				}

				// The first pass over the day prices late payment fees before any of the day's
				// other postings are counted. Each fee therefore uses the balance due carried in
				// from earlier days only.
				var skippedLatePaymentFees = new HashSet<Transaction>();
				foreach (var transaction in day)
				{
					if (transaction.Type == TransactionType.LatePaymentFees)
					{
						// This assumes each late fee posting carries a SalesInvoice that exists in
						// the context.
						var salesInvoice = context.SalesInvoices[transaction.SalesInvoice.Value];
						var balanceDue = salesInvoiceCreditBalances[salesInvoice.Key];
						// A fee on an invoice with a balance of exactly zero is dropped. It is
						// remembered here so the second pass does not add it either.
						if (balanceDue == decimal.Zero)
						{
							skippedLatePaymentFees.Add(transaction);
							continue;
						}

						// Recalculate
						var latePaymentFee = context.Round((balanceDue / 100) * salesInvoice.LatePaymentFeesPercentage.Value, transaction.AccountCurrency);
						// Both amounts are set on the receivable posting itself, and the second
						// pass later adds that posting.
						transaction.AccountAmount = transaction.TransactionAmount = latePaymentFee;
						transaction.Description = Strings.LatePaymentFees + " (" + salesInvoice.LatePaymentFeesPercentage.Value + "%)";

						// Balancing leg on the LatePaymentFees account with the negated amount, so
						// the fee debit to the receivable is matched by an income credit.
						transactions.Add(new Transaction
						{
							Date = day.Key,
							Account = ChartOfAccounts.LatePaymentFees,
							TransactionAmount = transaction.TransactionAmount * -1,
							AccountAmount = transaction.AccountAmount * -1,
							TransactionCurrency = transaction.TransactionCurrency,
							Description = transaction.Description,
							IsAutomaticEntry = true,
							Type = TransactionType.LatePaymentFees
						});
					}
				}

				// The second pass appends each of the day's postings and feeds the four running
				// balances that the steps below read.
				foreach (var transaction in day)
				{
					if (skippedLatePaymentFees.Contains(transaction))
					{
						continue;
					}
					// On a cash basis, billable time postings are never added and never affect
					// balances.
					if (accountingBasis == AccountingBasis.Cash)
					{
						if (transaction.Type is TransactionType.BillableTimeEntry)
						{
							continue;
						}
						if (transaction.Type is TransactionType.BillableTimeAdjustment)
						{
							continue;
						}
					}
					// The posting is added before its account may be changed below. The list holds
					// the same object, so a later reclassification still shows in the output.
					transactions.Add(transaction);

					// A receipt on or after the invoice's issue date changes the invoice's balance
					// due. An earlier one is a prepayment: it is moved to Customer Credits for the
					// invoice's customer and held as available balance until the issue date.
					if (transaction.Account == ChartOfAccounts.AccountsReceivable)
					{
						// Sanitize has already sent receivable postings with no known invoice to
						// Suspense, so this lookup finds the invoice.
						var salesInvoice = context.SalesInvoices[transaction.SalesInvoice.Value];
						if (day.Key >= salesInvoice.IssueDate)
						{
							salesInvoiceCreditBalances[transaction.SalesInvoice.Value] += transaction.AccountAmount;
						}
						else
						{
							transaction.Account = ChartOfAccounts.CustomerCredits;
							transaction.Customer = salesInvoice.To;
							salesInvoiceAvailableBalances[salesInvoice.Key] += transaction.AccountAmount;
						}
					}
					else if (transaction.Account == ChartOfAccounts.AccountsPayable)
					{
						// Mirror for payables: a payment dated before the purchase invoice exists
						// is held as supplier credit for that invoice.
						var purchaseInvoice = context.PurchaseInvoices[transaction.PurchaseInvoice.Value];
						if (day.Key >= purchaseInvoice.IssueDate)
						{
							purchaseInvoiceDebitBalances[transaction.PurchaseInvoice.Value] += transaction.AccountAmount;
						}
						else
						{
							// The posting is moved to Supplier Credits, and its amount waits in
							// the invoice's available balance.
							transaction.Account = ChartOfAccounts.SupplierCredits;
							transaction.Customer = purchaseInvoice.From;
							purchaseInvoiceAvailableBalances[purchaseInvoice.Key] += transaction.AccountAmount;
						}
					}
					else if (transaction.Account == ChartOfAccounts.CustomerCredits)
					{
						// Sanitize sends Customer Credits postings with no known customer to
						// Suspense, so the customer key is present here.
						customerCreditBalances[transaction.Customer.Value] += transaction.AccountAmount;
					}
					else if (transaction.Account == ChartOfAccounts.SupplierCredits)
					{
						supplierCreditBalances[transaction.Supplier.Value] += transaction.AccountAmount;
					}
				}

				// On an invoice's issue date, any held prepayment is applied. For example, a
				// receipt of -200 held as credit posts -200 to the invoice's receivable and +200
				// back to Customer Credits, and the invoice balance falls by 200. Only dates that
				// have postings are visited by this loop.
				if (salesInvoicesByDate.ContainsKey(day.Key))
				{
					foreach (var salesInvoiceKeyValuePair in salesInvoicesByDate[day.Key])
					{
						var availableBalance = salesInvoiceAvailableBalances[salesInvoiceKeyValuePair.Key];
						// Invoices with nothing held produce no entries.
						if (availableBalance == decimal.Zero)
						{
							continue;
						}
						// The entry uses the base currency unless the invoice has its own foreign
						// currency account.
						var invoiceCurrency = context.BaseCurrency;
						if (context.ForeignCurrencyAccounts.ContainsKey(salesInvoiceKeyValuePair.Key))
						{
							invoiceCurrency = context.ForeignCurrencyAccounts[salesInvoiceKeyValuePair.Key];
						}
						var invoice = context.SalesInvoices[salesInvoiceKeyValuePair.Key];
						var description = Strings.AutomaticPaymentUsingAvailableCredit + " - " + Strings.SalesInvoice + " #" + invoice.Reference;
						var debit = new Transaction
						{
							Account = ChartOfAccounts.AccountsReceivable,
							SalesInvoice = salesInvoiceKeyValuePair.Key,
							Customer = invoice.To,
							TransactionAmount = availableBalance,
							AccountAmount = availableBalance,
							TransactionCurrency = invoiceCurrency,
							AccountCurrency = invoiceCurrency,
							Description = description,
							Date = day.Key,
							IsAutomaticEntry = true,
							Type = TransactionType.AutomaticSalesInvoiceCreditAllocation
						};
						// This credit cancels the earlier Customer Credits posting that held the
						// prepayment.
						var credit = new Transaction
						{
							Account = ChartOfAccounts.CustomerCredits,
							Customer = invoice.To,
							TransactionAmount = availableBalance * -1,
							AccountAmount = availableBalance * -1,
							TransactionCurrency = invoiceCurrency,
							AccountCurrency = invoiceCurrency,
							Description = description,
							Date = day.Key,
							IsAutomaticEntry = true,
							Type = TransactionType.AutomaticSalesInvoiceCreditAllocation
						};
						transactions.Add(debit);
						transactions.Add(credit);
						// The held amount is cleared so it is applied only once, and the invoice's
						// balance due takes it on.
						salesInvoiceAvailableBalances[salesInvoiceKeyValuePair.Key] = 0;
						salesInvoiceCreditBalances[salesInvoiceKeyValuePair.Key] += availableBalance;
					}
				}

				// Supplier mirror: a payment held before the purchase invoice was issued is
				// applied to the invoice on its issue date.
				if (purchaseInvoicesByDate.ContainsKey(day.Key))
				{
					foreach (var purchaseInvoiceKeyValuePair in purchaseInvoicesByDate[day.Key])
					{
						var availableBalance = purchaseInvoiceAvailableBalances[purchaseInvoiceKeyValuePair.Key];
						if (availableBalance == decimal.Zero)
						{
							continue;
						}
						Guid? invoiceCurrency = context.BaseCurrency;
						if (context.ForeignCurrencyAccounts.ContainsKey(purchaseInvoiceKeyValuePair.Key))
						{
							invoiceCurrency = context.ForeignCurrencyAccounts[purchaseInvoiceKeyValuePair.Key];
						}
						var invoice = context.PurchaseInvoices[purchaseInvoiceKeyValuePair.Key];
						var description = Strings.AutomaticPaymentUsingAvailableCredit + " - " + Strings.PurchaseInvoice + " #" + invoice.Reference;
						// The held payment was a debit. Debiting the payable by the same amount
						// raises the invoice's negative balance toward zero.
						var debit = new Transaction
						{
							Account = ChartOfAccounts.AccountsPayable,
							PurchaseInvoice = purchaseInvoiceKeyValuePair.Key,
							Supplier = invoice.From,
							TransactionAmount = availableBalance,
							AccountAmount = availableBalance,
							TransactionCurrency = invoiceCurrency,
							AccountCurrency = invoiceCurrency,
							Description = description,
							Date = day.Key,
							IsAutomaticEntry = true,
							Type = TransactionType.AutomaticPurchaseInvoiceCreditAllocation
						};
						var credit = new Transaction
						{
							Account = ChartOfAccounts.SupplierCredits,
							Supplier = invoice.From,
							TransactionAmount = availableBalance * -1,
							AccountAmount = availableBalance * -1,
							TransactionCurrency = invoiceCurrency,
							AccountCurrency = invoiceCurrency,
							Description = description,
							Date = day.Key,
							IsAutomaticEntry = true,
							Type = TransactionType.AutomaticPurchaseInvoiceCreditAllocation
						};
						transactions.Add(debit);
						transactions.Add(credit);
						// The held amount is cleared and moved into the invoice's running balance.
						purchaseInvoiceAvailableBalances[purchaseInvoiceKeyValuePair.Key] = 0;
						purchaseInvoiceDebitBalances[purchaseInvoiceKeyValuePair.Key] += availableBalance;
					}
				}

				// A negative balance due means the invoice received more than it owed. For
				// example, a balance of -50 posts +50 to the invoice's receivable, bringing it
				// back to zero, and -50 to Customer Credits. The dictionary is copied with ToArray
				// so it can be updated inside the loop.
				foreach (var balance in salesInvoiceCreditBalances.Where(x => x.Value < 0).ToArray()) // Overpayments
				{
					var invoice = context.SalesInvoices[balance.Key];
					// The move happens only when the invoice names a customer that exists in the
					// context. Otherwise the invoice keeps its negative balance.
					if (invoice.To.HasValue && customerCreditBalances.ContainsKey(invoice.To.Value))
					{

						var invoiceCurrency = context.BaseCurrency;
						if (context.ForeignCurrencyAccounts.ContainsKey(balance.Key))
						{
							invoiceCurrency = context.ForeignCurrencyAccounts[balance.Key];
						}

						var description = Strings.Overpayment + " - " + Strings.SalesInvoice + " #" + invoice.Reference;

						var amount = balance.Value * -1;
						var overpaymentDebit = new Transaction
						{
							Account = ChartOfAccounts.AccountsReceivable,
							SalesInvoice = balance.Key,
							Customer = invoice.To,
							Contact = context.Customers[invoice.To.Value].Name,
							TransactionAmount = amount,
							AccountAmount = amount,
							TransactionCurrency = invoiceCurrency,
							AccountCurrency = invoiceCurrency,
							Description = description,
							Date = day.Key,
							IsAutomaticEntry = true,
							Type = TransactionType.AutomaticSalesInvoiceOverpaymentAllocation
						};
						var overpaymentCredit = new Transaction
						{
							Account = ChartOfAccounts.CustomerCredits,
							Customer = invoice.To,
							Contact = context.Customers[invoice.To.Value].Name,
							TransactionAmount = amount * -1,
							AccountAmount = amount * -1,
							TransactionCurrency = invoiceCurrency,
							AccountCurrency = invoiceCurrency,
							Description = description,
							Date = day.Key,
							IsAutomaticEntry = true,
							Type = TransactionType.AutomaticSalesInvoiceOverpaymentAllocation
						};

						transactions.Add(overpaymentDebit);
						transactions.Add(overpaymentCredit);

						// The customer's available credit grows by the excess. The automatic
						// allocation below can then spend it on the same day.
						customerCreditBalances[invoice.To.Value] += overpaymentCredit.AccountAmount;
						salesInvoiceCreditBalances[balance.Key] = 0;
					}
				}

				// A positive purchase invoice balance means the supplier was paid more than
				// invoiced. The excess is credited to the payable and debited to Supplier Credits.
				foreach (var balance in purchaseInvoiceDebitBalances.Where(x => x.Value > 0).ToArray()) // Overpayments
				{
					var invoice = context.PurchaseInvoices[balance.Key];
					if (invoice.From.HasValue && supplierCreditBalances.ContainsKey(invoice.From.Value))
					{
						Guid? invoiceCurrency = context.BaseCurrency;
						if (context.ForeignCurrencyAccounts.ContainsKey(balance.Key))
						{
							invoiceCurrency = context.ForeignCurrencyAccounts[balance.Key];
						}

						var description = Strings.Overpayment + " - " + Strings.PurchaseInvoice + " #" + invoice.Reference;
						var amount = balance.Value;
						var overpaymentCredit = new Transaction
						{
							Account = ChartOfAccounts.AccountsPayable,
							PurchaseInvoice = balance.Key,
							Contact = context.Suppliers[invoice.From.Value].Name,
							Supplier = invoice.From,
							TransactionAmount = amount * -1,
							AccountAmount = amount * -1,
							TransactionCurrency = invoiceCurrency,
							AccountCurrency = invoiceCurrency,
							Description = description,
							Date = day.Key,
							IsAutomaticEntry = true,
							Type = TransactionType.AutomaticPurchaseInvoiceOverpaymentAllocation
						};
						var overpaymentDebit = new Transaction
						{
							Account = ChartOfAccounts.SupplierCredits,
							Supplier = invoice.From,
							Contact = context.Suppliers[invoice.From.Value].Name,
							TransactionAmount = amount,
							AccountAmount = amount,
							TransactionCurrency = invoiceCurrency,
							AccountCurrency = invoiceCurrency,
							Description = description,
							Date = day.Key,
							IsAutomaticEntry = true,
							Type = TransactionType.AutomaticPurchaseInvoiceOverpaymentAllocation
						};

						transactions.Add(overpaymentCredit);
						transactions.Add(overpaymentDebit);

						// The supplier's credit grows by the excess, and the invoice is reset to
						// zero.
						supplierCreditBalances[invoice.From.Value] += overpaymentDebit.AccountAmount;
						purchaseInvoiceDebitBalances[balance.Key] = 0;
					}
				}

				// Automatic allocation runs after the day's overpayments are moved. Credit that
				// arises on a day is therefore used on that same day.
				if (automaticCreditAllocations)
				{
					// Only customers that hold credit (a negative balance) are processed. The key
					// list is copied so balances can be written back inside the loop.
					foreach (var customerId in customerCreditBalances.Where(x => x.Value < 0).Select(x => x.Key).ToArray())
					{
						// Without a base currency the entries carry no currency. Otherwise they
						// use the customer's currency, or the base currency when the customer has
						// none.
						Guid? currency = null;
						if (context.BaseCurrency.HasValue)
						{
							currency = context.Customers[customerId].Currency ?? context.BaseCurrency;
						}

						var remainingAvailableCreditBalance = customerCreditBalances[customerId];
						if (salesInvoicesByCustomer.ContainsKey(customerId))
						{
							foreach (var salesInvoice in salesInvoicesByCustomer[customerId])
							{
								// Stops as soon as the credit is used up. Later invoices keep
								// their balance due.
								if (remainingAvailableCreditBalance == decimal.Zero)
								{
									break;
								}
								var remainingBalanceDue = salesInvoiceCreditBalances[salesInvoice.Key];
								// Invoices that are already settled are skipped.
								if (remainingBalanceDue == decimal.Zero)
								{
									continue;
								}

								var allocation = decimal.Zero;
								// Takes the smaller of the balance due and the credit. For
								// example, with credit -300 and invoices owing 200 then 150: the
								// first invoice gets 200 and -100 remains, the second gets 100 and
								// the credit reaches 0.
								if (remainingBalanceDue > remainingAvailableCreditBalance * -1)
								{
									allocation = remainingAvailableCreditBalance * -1;
								}
								else
								{
									allocation = remainingBalanceDue;
								}

								var description = Strings.AutomaticPaymentUsingAvailableCredit + " - " + Strings.SalesInvoice + " #" + salesInvoice.Reference;
								// Credits the invoice's receivable by the allocation and debits
								// Customer Credits by the same amount. The credit moves from the
								// customer onto the invoice.
								var salesInvoiceCredit = new Transaction
								{
									Account = ChartOfAccounts.AccountsReceivable,
									SalesInvoice = salesInvoice.Key,
									Customer = customerId,
									Contact = context.Customers[customerId].Name,
									TransactionAmount = allocation * -1,
									TransactionCurrency = currency,
									AccountAmount = allocation * -1,
									AccountCurrency = currency,
									Description = description,
									Date = day.Key,
									Type = TransactionType.AutomaticCustomerCreditAllocation,
									IsAutomaticEntry = true
								};
								var customerCreditDebit = new Transaction
								{
									Account = ChartOfAccounts.CustomerCredits,
									Customer = customerId,
									Contact = context.Customers[customerId].Name,
									TransactionAmount = allocation,
									TransactionCurrency = currency,
									AccountAmount = allocation,
									AccountCurrency = currency,
									Description = description,
									Date = day.Key,
									Type = TransactionType.AutomaticCustomerCreditAllocation,
									IsAutomaticEntry = true
								};
								transactions.Add(salesInvoiceCredit);
								transactions.Add(customerCreditDebit);

								// Adding the negative amount lowers the invoice's balance due.
								// Adding the positive debit moves the remaining credit toward
								// zero.
								salesInvoiceCreditBalances[salesInvoice.Key] += salesInvoiceCredit.AccountAmount;
								remainingAvailableCreditBalance += customerCreditDebit.AccountAmount;
							}
						}

						// Whatever credit is left after all of the customer's open invoices are
						// visited is kept for later days.
						customerCreditBalances[customerId] = remainingAvailableCreditBalance;
					}

					// Suppliers that hold credit for the entity (a positive balance) are spent
					// against their purchase invoices in due-date order.
					foreach (var supplierId in supplierCreditBalances.Where(x => x.Value > 0).Select(x => x.Key).ToArray())
					{
						Guid? currency = null;
						if (context.BaseCurrency.HasValue)
						{
							currency = context.Suppliers[supplierId].Currency ?? context.BaseCurrency;
						}

						var remainingAvailableCreditBalance = supplierCreditBalances[supplierId];
						if (purchaseInvoicesBySupplier.ContainsKey(supplierId))
						{
							foreach (var purchaseInvoice in purchaseInvoicesBySupplier[supplierId])
							{
								if (remainingAvailableCreditBalance == decimal.Zero)
								{
									break;
								}
								// The negative payable balance is flipped, so an invoice owing 200
								// gives a balance due of 200 and the same comparison as for sales
								// can apply.
								var remainingBalanceDue = purchaseInvoiceDebitBalances[purchaseInvoice.Key] * -1;
								if (remainingBalanceDue == decimal.Zero)
								{
									continue;
								}

								var allocation = decimal.Zero;
								// Takes the smaller of the two. For example, credit 120 against an
								// invoice owing 200 allocates 120 and leaves 80 due.
								if (remainingBalanceDue > remainingAvailableCreditBalance)
								{
									allocation = remainingAvailableCreditBalance;
								}
								else
								{
									allocation = remainingBalanceDue;
								}

								var description = Strings.AutomaticPaymentUsingAvailableCredit + " - " + Strings.PurchaseInvoice + " #" + purchaseInvoice.Reference;
								// A debit to the payable lowers what is owed on the invoice, and
								// the matching credit uses up Supplier Credits.
								var purchaseInvoiceCredit = new Transaction
								{
									Account = ChartOfAccounts.AccountsPayable,
									PurchaseInvoice = purchaseInvoice.Key,
									Supplier = supplierId,
									Contact = context.Suppliers[supplierId].Name,
									TransactionAmount = allocation,
									TransactionCurrency = currency,
									AccountAmount = allocation,
									AccountCurrency = currency,
									Description = description,
									Date = day.Key,
									Type = TransactionType.AutomaticSupplierCreditAllocation,
									IsAutomaticEntry = true
								};
								var supplierCreditDebit = new Transaction
								{
									Account = ChartOfAccounts.SupplierCredits,
									Supplier = supplierId,
									Contact = context.Suppliers[supplierId].Name,
									TransactionAmount = allocation * -1,
									TransactionCurrency = currency,
									AccountAmount = allocation * -1,
									AccountCurrency = currency,
									Description = description,
									Date = day.Key,
									Type = TransactionType.AutomaticSupplierCreditAllocation,
									IsAutomaticEntry = true
								};
								transactions.Add(purchaseInvoiceCredit);
								transactions.Add(supplierCreditDebit);

								purchaseInvoiceDebitBalances[purchaseInvoice.Key] += purchaseInvoiceCredit.AccountAmount;
								remainingAvailableCreditBalance += supplierCreditDebit.AccountAmount;
							}
						}

						// The unused supplier credit carries forward to later days.
						supplierCreditBalances[supplierId] = remainingAvailableCreditBalance;
					}
				}
			}

			// For each billable expense posting whose disbursement is written off with a date, the
			// asset is reversed into the expense account. The list is copied so new postings can
			// be appended while iterating.
			foreach (var t in transactions.Where(x => x.Account == ChartOfAccounts.BillableExpensesAssetAccount && x.Disbursement.HasValue).ToArray())
			{
				if (context.BillableExpenses.ContainsKey(t.Disbursement.Value))
				{
					var be = context.BillableExpenses[t.Disbursement.Value];
					if (be.Status == DisbursementStatus.WrittenOff && be.WriteOffDate.HasValue)
					{
						var date = be.WriteOffDate.Value;
						// The reversal is dated on the later of the write-off date and the posting
						// date, so it never comes before the cost it reverses.
						if (t.Date > date)
						{
							date = t.Date;
						}

						transactions.Add(new Transaction { Account = ChartOfAccounts.BillableExpensesAssetAccount, Customer = t.Customer, Date = date, Description = t.Description, AccountAmount = t.AccountAmount * -1, TransactionAmount = t.TransactionAmount * -1, TransactionCurrency = t.TransactionCurrency, Type = TransactionType.DisbursementWriteOff, TrackingCode = t.TrackingCode });
						transactions.Add(new Transaction { Account = ChartOfAccounts.BillableExpensesExpenseAccount, Customer = t.Customer, Date = date, Description = t.Description, TransactionAmount = t.TransactionAmount, TransactionCurrency = t.TransactionCurrency, Type = TransactionType.DisbursementWriteOff, TrackingCode = t.TrackingCode });
					}
				}
			}

			// Collects, per sales invoice and tracking code, the disbursement income invoiced
			// against the cost recovered. The accrual and cash passes below turn the difference
			// into mark-up profit or loss.
			List<InvoicedDisbursement> invoicedDisbursements = new List<InvoicedDisbursement>();
			// Each distinct tracking code, including none, is handled separately, so every invoice
			// and tracking code pair appears at most once in the list.
			foreach (var trackingCode in transactions.Where(x => x.Account == ChartOfAccounts.BillableExpensesAssetAccount && x.Disbursement.HasValue).Select(x => x.TrackingCode).Distinct().ToArray())
			{
				// Income is the invoice's credit to the billable expenses asset for this tracking
				// code, grouped by the invoice key and negated so it is positive. For example, a
				// credit of -120 gives income 120.
				var invoicedAmounts = transactions
					.Where(x => x.Type == TransactionType.SalesInvoice && x.Account == ChartOfAccounts.BillableExpensesAssetAccount && x.TrackingCode == trackingCode)
					.GroupBy(x => x.Key.Value)
					.ToDictionary(x => x.Key, x => x.Sum(y => y.TransactionAmount) * -1);

				// The first posting for each disbursement stands for its cost.
				var billableExpenses = transactions
					.Where(x => x.TrackingCode == trackingCode && x.Account == ChartOfAccounts.BillableExpensesAssetAccount && x.Disbursement.HasValue)
					.GroupBy(x => x.Disbursement.Value)
					.ToDictionary(x => x.Key, x => x.First());

				// Recoverable cost per invoice sums the cost postings of disbursements marked
				// invoiced whose invoice exists and whose cost posting falls under this tracking
				// code.
				var recoverableAmounts = context.BillableExpenses.Values
					.Where(x => x.Status == DisbursementStatus.Invoiced && x.SalesInvoice.HasValue && context.SalesInvoices.ContainsKey(x.SalesInvoice.Value) && billableExpenses.ContainsKey(x.Key))
					.Select(x => new { SalesInvoice = x.SalesInvoice.Value, Amount = billableExpenses[x.Key].AccountAmount })
					.GroupBy(x => x.SalesInvoice)
					.ToDictionary(x => x.Key, x => x.Sum(y => y.Amount));

				foreach (var recoverable in recoverableAmounts)
				{
					// An invoice with recoverable cost but no invoiced income records an income of
					// zero.
					var income = decimal.Zero;
					if (invoicedAmounts.ContainsKey(recoverable.Key))
					{
						income = invoicedAmounts[recoverable.Key];
					}

					invoicedDisbursements.Add(
						new InvoicedDisbursement
						{
							SalesInvoice = recoverable.Key,
							TotalDisbursementIncome = income,
							TotalDisbursementRecoverable = recoverable.Value,
							TrackingCode = trackingCode
						});
				}
			}

			if (accountingBasis == AccountingBasis.Cash)
			{
				// Strip out these transaction types as they will show up as transactions in Cash coded transactions
				transactions = transactions.Where(x => x.Type != TransactionType.SalesInvoice &&
													   x.Type != TransactionType.PurchaseInvoice &&
													   x.Type != TransactionType.AccountsReceivableOpeningBalance &&
													   x.Type != TransactionType.AccountsPayableOpeningBalance).ToList();

				// Every remaining receivable posting, such as a receipt or a credit allocation, is
				// replaced by pro rata copies of the invoice's non-receivable lines. For example,
				// lines of -80 sales and -20 tax total -100. A receipt of -50 gives a multiplier
				// of 0.5, which yields -40 and -10.
				foreach (var receipts in transactions.ToArray().Where(x => x.Account == ChartOfAccounts.AccountsReceivable).GroupBy(x => x.SalesInvoice.Value))
				{
					var salesInvoice = context.SalesInvoices[receipts.Key];
					// The customer is null when the invoice has no known customer. The copies then
					// carry no contact name.
					var customer = salesInvoice.To.HasValue && context.Customers.ContainsKey(salesInvoice.To.Value) ? context.Customers[salesInvoice.To.Value] : null;
					// The invoice's lines are rebuilt from the invoice itself, because its accrual
					// postings were just removed from the list.
					var invoiceTransactions = ((ITransaction)salesInvoice).GetTransactions(context) ?? new Transaction[0];
					var lines = invoiceTransactions
						.Select(x => GeneralLedgerTransactions.Sanitize(context, x))
						.Where(x => x.Account != ChartOfAccounts.AccountsReceivable)
						.SelectMany(x => context.CalculateTaxes(x))
						.Where(x => x != null)
						.ToArray();
					if (lines.Any())
					{
						var total = lines.Sum(x => x.TransactionAmount);
						foreach (var payment in receipts.ToArray())
						{
							// A zero total cannot be split. The payment stays as one posting but
							// moves to Suspense.
							if (total == decimal.Zero)
							{
								payment.Account = ChartOfAccounts.Suspense;
							}
							else
							{
								var remainder = payment.TransactionAmount;
								// The original receipt is removed, and its split copies are
								// appended in its place. The grouping works on an array copy, so
								// changing the list is allowed here.
								transactions.Remove(payment);
								// The multiplier is the share of the invoice this payment covers.
								// A receipt equal to the total gives 1.
								var multiplier = payment.TransactionAmount / total;
								for (int i = 0; i < lines.Length; i++)
								{
									var line = lines[i];
									var amount = context.Round(line.TransactionAmount * multiplier, payment.TransactionCurrency);
									remainder -= amount;
									var cashTransaction = new Transaction
									{
										IsCashTransaction = payment.IsCashTransaction,
										Contact = customer != null ? customer.Name : null,
										Account = line.Account,
										Item = line.Item,
										InventoryItem = line.InventoryItem,
										FixedAsset = line.FixedAsset,
										Customer = line.Customer,
										Supplier = line.Supplier,
										Employee = line.Employee,
										SalesInvoice = salesInvoice.Key,
										IsTaxTransaction = line.IsTaxTransaction,
										Date = payment.Date,
										IsOpeningBalance = payment.IsOpeningBalance,
										Description = payment.Description,
										Reference = payment.Reference,
										TrackingCode = line.TrackingCode,
										Key = payment.Key,
										Type = TransactionType.CashBasisSalesInvoice,
										Tax = line.Tax,
										Qty = Math.Round((line.Qty ?? 1) * multiplier, 4, MidpointRounding.AwayFromZero),
										TransactionAmount = amount
									};
									if (line.TransactionTaxAmounts != null)
									{
										// Each tax amount is scaled and rounded on its own. The
										// remainder correction below touches only
										// TransactionAmount.
										cashTransaction.TransactionTaxAmounts = line.TransactionTaxAmounts.Select(x => context.Round(x * multiplier, payment.TransactionCurrency)).ToArray();
									}
									cashTransaction.TransactionCurrency = payment.TransactionCurrency;
									// The last line absorbs the rounding remainder so the pieces
									// add up to the payment. For example, three lines of -10 split
									// for a payment of -10 round to -3.33 each. The last becomes
									// -3.34.
									if (remainder != decimal.Zero && i + 1 == lines.Length)
									{
										cashTransaction.TransactionAmount += remainder;
									}
									transactions.Add(cashTransaction);
								}
							}
						}
					}
				}

				// Same split for payables: each payment is replaced by shares of the purchase
				// invoice's non-payable lines.
				foreach (var payments in transactions.ToArray().Where(x => x.Account == ChartOfAccounts.AccountsPayable).GroupBy(x => x.PurchaseInvoice.Value))
				{
					var purchaseInvoice = context.PurchaseInvoices[payments.Key];
					var supplier = purchaseInvoice.From.HasValue && context.Suppliers.ContainsKey(purchaseInvoice.From.Value) ? context.Suppliers[purchaseInvoice.From.Value] : null;
					var invoiceTransactions = ((ITransaction)purchaseInvoice).GetTransactions(context) ?? new Transaction[0];
					var lines = invoiceTransactions
						.Select(x => GeneralLedgerTransactions.Sanitize(context, x))
						.Where(x => x.Account != ChartOfAccounts.AccountsPayable)
						.SelectMany(x => context.CalculateTaxes(x))
						.Where(x => x != null)
						.ToArray();
					if (lines.Any())
					{
						var total = lines.Sum(x => x.TransactionAmount);
						foreach (var payment in payments.ToArray())
						{
							if (total == decimal.Zero)
							{
								// Payments against a purchase invoice whose lines sum to zero go
								// to Suspense unsplit.
								payment.Account = ChartOfAccounts.Suspense;
							}
							else
							{
								var remainder = payment.TransactionAmount;
								transactions.Remove(payment);
								var multiplier = payment.TransactionAmount / total;
								for (int i = 0; i < lines.Length; i++)
								{
									var line = lines[i];
									var amount = context.Round(line.TransactionAmount * multiplier, payment.TransactionCurrency);
									remainder -= amount;
									var cashTransaction = new Transaction
									{
										IsCashTransaction = payment.IsCashTransaction,
										Contact = supplier != null ? supplier.Name : null,
										Account = line.Account,
										Item = line.Item,
										InventoryItem = line.InventoryItem,
										FixedAsset = line.FixedAsset,
										Customer = line.Customer,
										Supplier = line.Supplier,
										Employee = line.Employee,
										IsTaxTransaction = line.IsTaxTransaction,
										Date = payment.Date,
										Description = payment.Description,
										Reference = payment.Reference,
										TrackingCode = line.TrackingCode,
										Key = payment.Key,
										Type = TransactionType.CashBasisPurchaseInvoice,
										Tax = line.Tax,
										Qty = Math.Round((line.Qty ?? 1) * multiplier, 4, MidpointRounding.AwayFromZero),
										TransactionAmount = amount
									};
									if (line.TransactionTaxAmounts != null)
									{
										cashTransaction.TransactionTaxAmounts = line.TransactionTaxAmounts.Select(x => context.Round(x * multiplier, payment.TransactionCurrency)).ToArray();
									}
									cashTransaction.TransactionCurrency = payment.TransactionCurrency;
									// The final line takes the rounding remainder so the split
									// matches the payment exactly.
									if (remainder != decimal.Zero && i + 1 == lines.Length)
									{
										cashTransaction.TransactionAmount += remainder;
									}
									transactions.Add(cashTransaction);
								}
							}
						}
					}
				}
			}

			// On an accrual basis, billable time linked to each invoice is cleared. For example,
			// time recorded as +500 unbilled and invoiced as -450 posts -450 to Unbilled and +450
			// to Movement. The 50 difference is a write-off of -50 to Unbilled and +50 to
			// Movement, which leaves Unbilled at zero.
			if (accountingBasis == AccountingBasis.Accrual)
			{
				// Both lookups map an invoice key to its group of postings, for summing below.
				var unbilledTimeBySalesInvoice = transactions.Where(x => x.Type == TransactionType.BillableTimeEntry && x.SalesInvoice.HasValue && x.Account == ChartOfAccounts.BillableTimeUnbilled).GroupBy(x => x.SalesInvoice.Value).ToDictionary(x => x.Key);
				var invoicedTimeBySalesInvoice = transactions.Where(x => x.Type == TransactionType.SalesInvoice && x.Account == ChartOfAccounts.BillableTimeInvoiced).GroupBy(x => x.Key.Value).ToDictionary(x => x.Key);
				foreach (var salesInvoice in context.SalesInvoices.Values)
				{
					var currency = context.BaseCurrency;
					// The currency switches to the invoice's foreign account only when a base
					// currency exists.
					if (context.BaseCurrency.HasValue && context.ForeignCurrencyAccounts.ContainsKey(salesInvoice.Key))
					{
						currency = context.ForeignCurrencyAccounts[salesInvoice.Key];
					}

					var unbilled = decimal.Zero;
					var invoiced = decimal.Zero;
					if (unbilledTimeBySalesInvoice.ContainsKey(salesInvoice.Key))
					{
						unbilled = unbilledTimeBySalesInvoice[salesInvoice.Key].Sum(x => x.AccountAmount);
					}
					if (invoicedTimeBySalesInvoice.ContainsKey(salesInvoice.Key))
					{
						invoiced = invoicedTimeBySalesInvoice[salesInvoice.Key].Sum(x => x.AccountAmount);
					}

					// The invoiced time, a credit, is moved onto Unbilled at the invoice's issue
					// date. The offset goes to Movement.
					if (invoiced != decimal.Zero)
					{
						var description = Strings.SalesInvoice + " #" + salesInvoice.Reference;
						transactions.Add(new Transaction { Account = ChartOfAccounts.BillableTimeUnbilled, Customer = salesInvoice.To, Description = description, AccountAmount = invoiced, TransactionAmount = invoiced, Date = salesInvoice.IssueDate, Key = salesInvoice.Key, Type = TransactionType.SalesInvoice, SalesInvoice = salesInvoice.Key, TransactionCurrency = currency, AccountCurrency = currency });
						transactions.Add(new Transaction { Account = ChartOfAccounts.BillableTimeMovement, Customer = salesInvoice.To, Description = description, TransactionAmount = invoiced * -1, Date = salesInvoice.IssueDate, Key = salesInvoice.Key, Type = TransactionType.SalesInvoice, SalesInvoice = salesInvoice.Key, TransactionCurrency = currency });
					}

					// Whatever remains is time not invoiced at recorded value. A positive figure
					// is a write-off, and a negative one, where more was invoiced than recorded,
					// is a write-on.
					var adjustment = invoiced + unbilled;
					if (adjustment != decimal.Zero)
					{
						var description = Strings.WriteOff;
						if (adjustment < decimal.Zero)
						{
							description = Strings.WriteOn;
						}
						if (salesInvoice.To.HasValue && context.Customers.ContainsKey(salesInvoice.To.Value))
						{
							// The customer's name is appended after the &minus; HTML entity when
							// the invoice has a known customer.
							description = description + " &minus; " + context.Customers[salesInvoice.To.Value].Name;
						}
						transactions.Add(new Transaction { Account = ChartOfAccounts.BillableTimeUnbilled, Customer = salesInvoice.To, Description = description, AccountAmount = adjustment * -1, TransactionAmount = adjustment * -1, Date = salesInvoice.IssueDate, Key = salesInvoice.Key, Type = TransactionType.BillableTimeAdjustment, SalesInvoice = salesInvoice.Key, TransactionCurrency = currency, AccountCurrency = currency });
						transactions.Add(new Transaction { Account = ChartOfAccounts.BillableTimeMovement, Customer = salesInvoice.To, Description = description, TransactionAmount = adjustment, Date = salesInvoice.IssueDate, Key = salesInvoice.Key, Type = TransactionType.BillableTimeAdjustment, SalesInvoice = salesInvoice.Key, TransactionCurrency = currency });
					}
				}
			}

			// Accrual mark-up on disbursements: profit is income minus recoverable cost. For
			// example, income 120 on a cost of 100 posts +20 to the asset and -20 to income, so
			// the asset ends at zero.
			if (accountingBasis == AccountingBasis.Accrual)
			{
				foreach (var e in invoicedDisbursements)
				{
					var invoice = context.SalesInvoices[e.SalesInvoice];
					if (invoice.To.HasValue)
					{
						// This lookup assumes the invoice's customer exists in the context.
						var customer = context.Customers[invoice.To.Value];
						// The base currency is replaced by the customer's currency when both are
						// set.
						var bankAccount = context.BaseCurrency;
						if (bankAccount.HasValue)
						{
							if (customer.Currency.HasValue)
							{
								bankAccount = customer.Currency.Value;
							}
						}
						var profit = e.TotalDisbursementIncome - e.TotalDisbursementRecoverable;

						var description = Strings.SalesInvoice + " #" + invoice.Reference;
						// Equal income and cost produce no entries.
						if (profit != decimal.Zero)
						{
							if (profit >= decimal.Zero)
							{
								transactions.Add(new Transaction { Account = ChartOfAccounts.BillableExpensesAssetAccount, Customer = invoice.To, Description = description, Date = invoice.IssueDate, AccountAmount = profit, TransactionAmount = profit, TransactionCurrency = bankAccount, Type = TransactionType.DisbursementWriteOff, TrackingCode = e.TrackingCode });
								transactions.Add(new Transaction { Account = ChartOfAccounts.BillableExpensesIncomeAccount, Customer = invoice.To, Date = invoice.IssueDate, Description = description, TransactionAmount = profit * -1, TransactionCurrency = bankAccount, Type = TransactionType.DisbursementWriteOff, TrackingCode = e.TrackingCode });
							}
							else
							{
								// A loss, where less was invoiced than the cost, is taken to the
								// expense account instead of income.
								transactions.Add(new Transaction { Account = ChartOfAccounts.BillableExpensesAssetAccount, Customer = invoice.To, Date = invoice.IssueDate, Description = description, TransactionAmount = profit, TransactionCurrency = bankAccount, Type = TransactionType.DisbursementWriteOff, TrackingCode = e.TrackingCode });
								transactions.Add(new Transaction { Account = ChartOfAccounts.BillableExpensesExpenseAccount, Customer = invoice.To, Date = invoice.IssueDate, Description = description, TransactionAmount = profit * -1, TransactionCurrency = bankAccount, Type = TransactionType.DisbursementWriteOff, TrackingCode = e.TrackingCode });
							}
						}
					}
				}
			}

			if (accountingBasis == AccountingBasis.Cash)
			{
				// Cash mark-up works per receipt. Each cash-basis share of a disbursement line
				// posts the matching share of the invoice's mark-up.
				foreach (var e in transactions.Where(x => x.Account == ChartOfAccounts.BillableExpensesAssetAccount && x.Type == TransactionType.CashBasisSalesInvoice).ToArray())
				{
					// Each invoice and tracking code pair is unique in the list, so
					// SingleOrDefault finds at most one entry.
					var invoiceDisbursements = invoicedDisbursements.SingleOrDefault(x => x.SalesInvoice == e.SalesInvoice.Value && x.TrackingCode == e.TrackingCode);
					if (invoiceDisbursements != null)
					{
						var salesInvoice = context.SalesInvoices[e.SalesInvoice.Value];
						var customer = context.Customers[salesInvoice.To.Value];
						var bankAccount = context.BaseCurrency;
						if (bankAccount.HasValue)
						{
							if (customer.Currency.HasValue)
							{
								bankAccount = customer.Currency.Value;
							}
						}

						var markup = invoiceDisbursements.TotalDisbursementRecoverable;
						var amount = invoiceDisbursements.TotalDisbursementIncome;
						var profit = invoiceDisbursements.TotalDisbursementIncome - invoiceDisbursements.TotalDisbursementRecoverable;

						// A receipt that covers part of the invoice scales the figures by its
						// share. For example, income 120, cost 100 and a share of -60 give a
						// multiplier of 0.5 and a profit of 10.
						if (invoiceDisbursements.TotalDisbursementIncome != e.TransactionAmount * -1)
						{
							var multiplier = (e.TransactionAmount * -1) / invoiceDisbursements.TotalDisbursementIncome;
							markup = markup * multiplier;
							amount = amount * multiplier;
							profit = profit * multiplier;
						}

						// Only the scaled profit is posted: a gain to the income account, a loss
						// to the expense account.
						if (profit >= 0)
						{
							transactions.Add(new Transaction { Account = ChartOfAccounts.BillableExpensesAssetAccount, Customer = salesInvoice.To, Date = salesInvoice.IssueDate, AccountAmount = profit, TransactionAmount = profit, TransactionCurrency = bankAccount, Type = TransactionType.DisbursementWriteOff, TrackingCode = e.TrackingCode });
							transactions.Add(new Transaction { Account = ChartOfAccounts.BillableExpensesIncomeAccount, Customer = salesInvoice.To, Date = salesInvoice.IssueDate, TransactionAmount = profit * -1, TransactionCurrency = bankAccount, Type = TransactionType.DisbursementWriteOff, TrackingCode = e.TrackingCode });
						}
						else
						{
							transactions.Add(new Transaction { Account = ChartOfAccounts.BillableExpensesAssetAccount, Customer = salesInvoice.To, Date = salesInvoice.IssueDate, TransactionAmount = profit, TransactionCurrency = bankAccount, Type = TransactionType.DisbursementWriteOff, TrackingCode = e.TrackingCode });
							transactions.Add(new Transaction { Account = ChartOfAccounts.BillableExpensesExpenseAccount, Customer = salesInvoice.To, Date = salesInvoice.IssueDate, TransactionAmount = profit * -1, TransactionCurrency = bankAccount, Type = TransactionType.DisbursementWriteOff, TrackingCode = e.TrackingCode });
						}
					}
				}
			}

			// Without a base currency every posting just gets its base amount, and no revaluation
			// takes place.
			if (context.BaseCurrency.HasValue == false)
			{
				transactions = transactions.Select(x => context.PopulateBaseAmount(x)).ToList();
			}
			else
			{
				// One Balance is kept for each foreign currency account key (invoice, contact,
				// cash or bank account, employee) whose currency differs from the base currency.
				var foreignCurrencyBalances = context.ForeignCurrencyAccounts.Where(x => x.Value != context.BaseCurrency.Value).ToDictionary(x => x.Key, x => new Balance());
				// Days that only carry exchange rates are added with no postings, so balances are
				// revalued whenever rates change.
				var transactionsBydate2 = transactions.GroupBy(x => x.Date).ToDictionary(x => x.Key, x => x.ToArray());
				foreach (var exchangeRates in accountingObjects.OfType<ExchangeRates>().Select(x => x.Date).Distinct().Where(x => transactionsBydate2.ContainsKey(x) == false))
				{
					transactionsBydate2.Add(exchangeRates, new Transaction[0]);
				}

				foreach (var date in transactionsBydate2.OrderBy(x => x.Key))
				{
					var amountDifference = decimal.Zero;
					foreach (var transaction in date.Value)
					{
						// Postings in base currency have their base amount forced equal to the
						// account amount, so no rate drift arises for them.
						context.PopulateBaseAmount(transaction);
						if (transaction.AccountCurrency == context.BaseCurrency.Value)
						{
							if (transaction.AccountAmount != transaction.BaseAmount)
							{
								transaction.BaseAmount = transaction.AccountAmount;
							}
						}
						// A balanced day sums to zero in base amounts. Any remainder, including
						// the revaluation postings below, goes to Currency Gain/Loss at the end of
						// the day.
						amountDifference = amountDifference + transaction.BaseAmount;

						// Maps the posting to the key under which its foreign currency account is
						// registered: the invoice, contact, employee, or cash or bank account.
						// Other postings keep their ledger account as the key.
						var key = transaction.Account;
						if (key == ChartOfAccounts.AccountsPayable)
						{
							key = transaction.PurchaseInvoice.Value;
						}
						else if (key == ChartOfAccounts.AccountsReceivable)
						{
							key = transaction.SalesInvoice.Value;
						}
						else if (key == ChartOfAccounts.SupplierCredits && transaction.Supplier.HasValue)
						{
							key = transaction.Supplier.Value;
						}
						else if (key == ChartOfAccounts.CustomerCredits && transaction.Customer.HasValue)
						{
							key = transaction.Customer.Value;
						}
						else if (key == ChartOfAccounts.BillableExpensesAssetAccount)
						{
							key = transaction.Customer.Value;
						}
						else if (key == ChartOfAccounts.EmployeeClearingAccount)
						{
							key = transaction.Employee.Value;
						}
						else if (key == ChartOfAccounts.CashOnHand)
						{
							key = transaction.CashAccount.Value;
						}
						else if (key == ChartOfAccounts.CashAtBank)
						{
							key = transaction.BankAccount.Value;
						}
						else if (key == ChartOfAccounts.BillableTimeUnbilled && transaction.Customer.HasValue)
						{
							key = transaction.Customer.Value;
						}

						// Only keys that have a foreign currency account accumulate account and
						// base balances.
						if (foreignCurrencyBalances.ContainsKey(key))
						{
							foreignCurrencyBalances[key].AccountBalance += transaction.AccountAmount;
							foreignCurrencyBalances[key].BaseBalance += transaction.BaseAmount;
						}
					}

					// Each key with a balance is revalued at the day's rate. For example, a
					// balance of 1,000 at rate 1.25 is worth 800 in base. A base balance of 820
					// gives a difference of 20, which is posted as -20 with a loss description.
					// The matching +20 lands on Currency Gain/Loss.
					foreach (var balance in foreignCurrencyBalances.Where(x => x.Value.AccountBalance != decimal.Zero || x.Value.BaseBalance != decimal.Zero).ToArray())
					{
						var account = balance.Key;
						Guid? salesInvoice = null;
						Guid? purchaseInvoice = null;
						Guid? customer = null;
						Guid? supplier = null;
						Guid? employee = null;
						Guid? cashAccount = null;
						Guid? bankAccount = null;
						// The ledger account is recovered by finding which collection holds the
						// key. A key found in none keeps its own value as the account.
						if (context.SalesInvoices.ContainsKey(account))
						{
							account = ChartOfAccounts.AccountsReceivable;
							salesInvoice = balance.Key;
						}
						else if (context.PurchaseInvoices.ContainsKey(account))
						{
							account = ChartOfAccounts.AccountsPayable;
							purchaseInvoice = balance.Key;
						}
						else if (context.Customers.ContainsKey(account))
						{
							account = ChartOfAccounts.CustomerCredits;
							customer = balance.Key;
						}
						else if (context.Suppliers.ContainsKey(account))
						{
							account = ChartOfAccounts.SupplierCredits;
							supplier = balance.Key;
						}
						else if (context.CashAccounts.ContainsKey(account))
						{
							account = ChartOfAccounts.CashOnHand;
							cashAccount = balance.Key;
						}
						else if (context.BankAccounts.ContainsKey(account))
						{
							account = ChartOfAccounts.CashAtBank;
							bankAccount = balance.Key;
						}
						else if (context.Employees.ContainsKey(account))
						{
							account = ChartOfAccounts.EmployeeClearingAccount;
							employee = balance.Key;
						}

						var invoiceCurrency = context.BaseCurrency.Value;
						if (context.ForeignCurrencyAccounts.ContainsKey(balance.Key))
						{
							invoiceCurrency = context.ForeignCurrencyAccounts[balance.Key];
						}

						var differenceBaseAmount = decimal.Zero;
						// A zero account balance is worth zero in base, and no rate lookup is
						// needed.
						if (balance.Value.AccountBalance != decimal.Zero)
						{
							var differenceExchangeRate = context.GetExchangeRate(invoiceCurrency, date.Key);
							// The base value comes from dividing the foreign balance by the rate
							// and rounding to the base currency.
							differenceBaseAmount = context.Round(balance.Value.AccountBalance / differenceExchangeRate, context.BaseCurrency);
						}

						var baseDifferenceAmount = balance.Value.BaseBalance - differenceBaseAmount;
						if (baseDifferenceAmount != decimal.Zero)
						{
							// The revaluation moves only the base amount. AccountAmount stays
							// zero, so the foreign balance itself is unchanged.
							transactions.Add(new Transaction { Account = account, SalesInvoice = salesInvoice, PurchaseInvoice = purchaseInvoice, Customer = customer, Supplier = supplier, Employee = employee, CashAccount = cashAccount, BankAccount = bankAccount, BaseAmount = baseDifferenceAmount * -1, TransactionAmount = baseDifferenceAmount * -1, Description = baseDifferenceAmount < decimal.Zero ? Strings.ForeignExchangeGain : Strings.ForeignExchangeLoss, AccountAmount = decimal.Zero, AccountCurrency = invoiceCurrency, Type = TransactionType.ExchangeGainLossAccountAdjustment, TransactionCurrency = context.BaseCurrency, IsAutomaticEntry = true, Date = date.Key });
							amountDifference += baseDifferenceAmount * -1;

							// After posting, the key's base balance equals its revalued amount.
							// The next date then measures only new movements and new rates.
							balance.Value.BaseBalance = differenceBaseAmount;
						}
					}

					// The offset uses the opposite sign of the day's net base amount, so the day's
					// base amounts balance.
					if (amountDifference != decimal.Zero)
					{
						transactions.Add(
							new Transaction
							{
								Account = ChartOfAccounts.CurrencyGainLoss,
								Date = date.Key,
								Description = amountDifference > decimal.Zero ? Strings.ForeignExchangeGain : Strings.ForeignExchangeLoss,
								Type = TransactionType.ExchangeGainLoss,
								BaseAmount = amountDifference * -1,
								TransactionAmount = amountDifference * -1,
								TransactionCurrency = context.BaseCurrency
							});
					}
				}
			}

			// Inventory is costed at running average cost per item, processed in date order. Cost
			// of goods sold, production and write-offs all draw on these running balances.
			var inventoriesOnHand = new Dictionary<Guid, InventoryOnHand>();
			// Production orders and write-offs are grouped by date. Their dates are added below,
			// so they are processed even on days without inventory postings.
			var productionOrdersByDate = accountingObjects.OfType<ProductionOrder>().GroupBy(x => x.Date).ToDictionary(x => x.Key, x => x);
			var inventoryWriteOffsByDate = accountingObjects.OfType<InventoryWriteOff>().GroupBy(x => x.Date).ToDictionary(x => x.Key, x => x);
			foreach (var inventoryItem in context.InventoryItems)
			{
				inventoriesOnHand.Add(inventoryItem.Key, new InventoryOnHand());
			}
			// Only inventory on hand and inventory sales postings drive this loop. Postings
			// appended inside it are not in these per-day arrays.
			var transactionsByDate = transactions.Where(x => x.Account == ChartOfAccounts.InventoryOnHand || x.Account == ChartOfAccounts.InventorySales).GroupBy(x => x.Date).ToDictionary(x => x.Key, x => x.ToArray());
			foreach (var productionOrderByDate in productionOrdersByDate)
			{
				if (transactionsByDate.ContainsKey(productionOrderByDate.Key) == false)
				{
					transactionsByDate.Add(productionOrderByDate.Key, new Transaction[0]);
				}
			}
			foreach (var inventoryWriteOffsByDate2 in inventoryWriteOffsByDate)
			{
				if (transactionsByDate.ContainsKey(inventoryWriteOffsByDate2.Key) == false)
				{
					transactionsByDate.Add(inventoryWriteOffsByDate2.Key, new Transaction[0]);
				}
			}
			foreach (var transactionsByDate2 in transactionsByDate.OrderBy(x => x.Key))
			{
				// Each day's stock postings are ordered so non-negative base amounts come first
				// (false sorts before true). Receipts on a day are counted before issues.
				foreach (var transaction in from x in (from x in transactionsByDate2.Value
													   where x.Account == ChartOfAccounts.InventoryOnHand
													   select x)
											orderby x.BaseAmount < 0
											select x)
				{
					// A missing quantity counts as one unit.
					var qty = transaction.Qty ?? 1;
					inventoriesOnHand[transaction.InventoryItem.Value].QtyOnHand += qty;
					inventoriesOnHand[transaction.InventoryItem.Value].ValueOnHand += transaction.BaseAmount;
					// Value on hand may not go negative. The shortfall is reset to zero and booked
					// as a positive stock adjustment against Inventory Purchases.
					if (inventoriesOnHand[transaction.InventoryItem.Value].ValueOnHand < 0)
					{
						var adjustment = (inventoriesOnHand[transaction.InventoryItem.Value].ValueOnHand) * -1;
						inventoriesOnHand[transaction.InventoryItem.Value].ValueOnHand = 0;
						transactions.Add(new Transaction { Account = ChartOfAccounts.InventoryOnHand, Contact = transaction.Contact, Qty = 0, BaseAmount = adjustment, TransactionAmount = adjustment, AccountAmount = adjustment, InventoryItem = transaction.InventoryItem, Date = transaction.Date, Type = transaction.Type, Key = transaction.Key, Description = Strings.CostAdjustmentToRecoverFromNegativeInventory, TransactionCurrency = context.BaseCurrency });
						transactions.Add(new Transaction { Account = ChartOfAccounts.InventoryPurchases, Contact = transaction.Contact, Qty = 0, BaseAmount = adjustment * -1, TransactionAmount = adjustment * -1, AccountAmount = adjustment * -1, InventoryItem = transaction.InventoryItem, Date = transaction.Date, Type = transaction.Type, Key = transaction.Key, Description = Strings.CostAdjustmentToRecoverFromNegativeInventory, TransactionCurrency = context.BaseCurrency });
					}

					// Partial adjust cost of goods sold after an oversell
					if (qty > decimal.Zero && (inventoriesOnHand[transaction.InventoryItem.Value].QtyOnHand - qty) <= 0)
					{
						var qtyCol = (inventoriesOnHand[transaction.InventoryItem.Value].QtyOnHand - qty) * -1;
						// The oversold quantity is capped at the quantity received.
						if (qtyCol > qty)
						{
							qtyCol = qty;
						}
						var baseAmount = transaction.BaseAmount * -1;
						// When the whole receipt covers oversold units, its full base amount is
						// used without rounding.
						if (qtyCol != qty)
						{
							baseAmount = context.Round(transaction.BaseAmount / qty * qtyCol, context.BaseCurrency) * -1;
						}

						if (baseAmount != 0)
						{
							transactions.Add(new Transaction { Account = ChartOfAccounts.InventoryOnHand, Contact = transaction.Contact, Qty = 0, BaseAmount = baseAmount, TransactionAmount = baseAmount, AccountAmount = baseAmount, InventoryItem = transaction.InventoryItem, Date = transaction.Date, Type = transaction.Type, Key = transaction.Key, Description = Strings.CostAdjustmentToRecoverFromNegativeInventory, TransactionCurrency = context.BaseCurrency });
							transactions.Add(new Transaction { Account = ChartOfAccounts.InventoryPurchases, Contact = transaction.Contact, Qty = 0, BaseAmount = baseAmount * -1, TransactionAmount = baseAmount * -1, AccountAmount = baseAmount * -1, InventoryItem = transaction.InventoryItem, Date = transaction.Date, Type = transaction.Type, Key = transaction.Key, Description = Strings.CostAdjustmentToRecoverFromNegativeInventory, TransactionCurrency = context.BaseCurrency });

							inventoriesOnHand[transaction.InventoryItem.Value].ValueOnHand += baseAmount;
						}
					}
				}

				// Production orders with a known output item and a non-negative quantity consume
				// their inputs at average cost. The sum of those costs becomes the output's value.
				if (productionOrdersByDate.ContainsKey(transactionsByDate2.Key))
				{
					foreach (var productionOrder in productionOrdersByDate[transactionsByDate2.Key])
					{
						if (productionOrder.OutputInventoryItem.HasValue)
						{
							var qty = productionOrder.Qty ?? 1;
							if (qty >= decimal.Zero)
							{
								if (context.InventoryItems.ContainsKey(productionOrder.OutputInventoryItem.Value))
								{
									var toCreditTheOutputWith = decimal.Zero;
									if (productionOrder.InputItems != null)
									{
										foreach (var item in productionOrder.InputItems)
										{
											if (item.InventoryItem.HasValue)
											{
												if (context.InventoryItems.ContainsKey(item.InventoryItem.Value))
												{
													var itemQty = item.Qty ?? 1;
													if (itemQty > decimal.Zero)
													{
														// Each input's average cost is taken before its
														// balance is reduced, so later inputs of the same
														// item see the reduced stock.
														var costPrice = inventoriesOnHand[item.InventoryItem.Value].GetCostPrice(itemQty, cs);
														transactions.Add(new Transaction { Account = ChartOfAccounts.InventoryOnHand, Qty = itemQty * -1, BaseAmount = costPrice * -1, AccountAmount = costPrice * -1, TransactionAmount = costPrice * -1, InventoryItem = item.InventoryItem, Date = productionOrder.Date, Type = TransactionType.ProductionOrder, Key = productionOrder.Key, Description = productionOrder.Description, TransactionCurrency = context.BaseCurrency });
														inventoriesOnHand[item.InventoryItem.Value].QtyOnHand -= itemQty;
														inventoriesOnHand[item.InventoryItem.Value].ValueOnHand -= costPrice;
														toCreditTheOutputWith += costPrice;
													}
												}
											}
										}
									}

									// The output enters stock carrying exactly the cost removed
									// from inputs. An order with no inputs adds quantity at zero
									// value.
									transactions.Add(new Transaction { Account = ChartOfAccounts.InventoryOnHand, Qty = qty, BaseAmount = toCreditTheOutputWith, TransactionAmount = toCreditTheOutputWith, AccountAmount = toCreditTheOutputWith, InventoryItem = productionOrder.OutputInventoryItem, Date = productionOrder.Date, Type = TransactionType.ProductionOrder, Key = productionOrder.Key, Description = productionOrder.Description, TransactionCurrency = context.BaseCurrency });
									inventoriesOnHand[productionOrder.OutputInventoryItem.Value].QtyOnHand += qty;
									inventoriesOnHand[productionOrder.OutputInventoryItem.Value].ValueOnHand += toCreditTheOutputWith;
								}
							}
						}
					}
				}

				// Write-offs remove stock at average cost and can add tax. For example, a cost of
				// 200 with one component at a payable rate of 10 posts -200 to stock, -20 to Tax
				// Liability and +220 to the target account.
				if (inventoryWriteOffsByDate.ContainsKey(transactionsByDate2.Key))
				{
					foreach (var inventoryWriteOff in inventoryWriteOffsByDate[transactionsByDate2.Key])
					{
						if (inventoryWriteOff.Items != null)
						{
							foreach (var item in inventoryWriteOff.Items)
							{
								if (item.InventoryItem.HasValue)
								{
									if (context.InventoryItems.ContainsKey(item.InventoryItem.Value))
									{
										var inventoryQty = item.Qty ?? 1;
										if (inventoryQty > decimal.Zero)
										{
											var costPrice = inventoriesOnHand[item.InventoryItem.Value].GetCostPrice(inventoryQty, cs);
											decimal tax = 0;
											if (costPrice != 0 && inventoryWriteOff.TaxCode.HasValue && context.TaxCodes.ContainsKey(inventoryWriteOff.TaxCode.Value))
											{
												foreach (var component in context.TaxCodes[inventoryWriteOff.TaxCode.Value].Components)
												{
													// Tax is rounded per component before being summed.
													tax += context.Round(costPrice / 100 * component.PayableRate, context.BaseCurrency);
												}
											}

											transactions.Add(new Transaction { Account = ChartOfAccounts.InventoryOnHand, Qty = inventoryQty * -1, BaseAmount = costPrice * -1, AccountAmount = costPrice * -1, TransactionAmount = costPrice * -1, InventoryItem = item.InventoryItem, Date = inventoryWriteOff.Date, Type = TransactionType.InventoryWriteOff, Key = inventoryWriteOff.Key, Description = inventoryWriteOff.Description, TransactionCurrency = context.BaseCurrency, Tax = inventoryWriteOff.TaxCode });
											if (tax != decimal.Zero)
											{
												transactions.Add(new Transaction { Account = ChartOfAccounts.TaxLiability, BaseAmount = tax * -1, AccountAmount = tax * -1, TransactionAmount = tax * -1, Date = inventoryWriteOff.Date, Type = TransactionType.InventoryWriteOff, Key = inventoryWriteOff.Key, Description = inventoryWriteOff.Description, TransactionCurrency = context.BaseCurrency });
											}
											transactions.Add(
												new Transaction
												{
													Account = inventoryWriteOff.Account ?? ChartOfAccounts.Suspense,
													Qty = inventoryQty,
													BaseAmount = costPrice + tax,
													AccountAmount = costPrice + tax,
													TransactionAmount = costPrice + tax,
													InventoryItem = item.InventoryItem,
													Date = inventoryWriteOff.Date,
													Type = TransactionType.InventoryWriteOff,
													Key = inventoryWriteOff.Key,
													Description = inventoryWriteOff.Description,
													TransactionCurrency = context.BaseCurrency
												});
											inventoriesOnHand[item.InventoryItem.Value].QtyOnHand -= inventoryQty;
											inventoriesOnHand[item.InventoryItem.Value].ValueOnHand -= costPrice;
										}
									}
								}
							}
						}
					}
				}

				// Sales are costed after the day's receipts, production and write-offs. Sale
				// quantities are negative because Sanitize matches quantity sign to the credit
				// amount, so they are flipped here.
				foreach (var x in transactionsByDate2.Value.Where(x => x.Account == ChartOfAccounts.InventorySales))
				{
					// A kit sale consumes each component in its bill of materials. For example,
					// selling 2 kits at a component quantity of 3 issues 6 units of that
					// component.
					if (context.InventoryKits.ContainsKey(x.InventoryItem.Value))
					{
						foreach (var item in context.InventoryKits[x.InventoryItem.Value].BillOfMaterials.Where(y => y.InventoryItem.HasValue))
						{
							var id = item.InventoryItem.Value;
							// Components whose item has no stock balance are skipped.
							if (inventoriesOnHand.ContainsKey(id))
							{
								var inventoryQty = ((x.Qty ?? -1) * -1) * (item.Qty ?? 1);
								var costPrice = inventoriesOnHand[id].GetCostPrice(inventoryQty, cs);
								var description = context.InventoryItems[id].Description;
								if (costPrice != decimal.Zero || inventoryQty != decimal.Zero) // Do not post CGS of zero and a quantity of zero.
								{
									transactions.Add(new Transaction { Account = ChartOfAccounts.InventoryPurchases, Contact = x.Contact, Qty = inventoryQty, BaseAmount = costPrice, TransactionAmount = costPrice, AccountAmount = costPrice, InventoryItem = id, InventoryKit = x.InventoryItem, Date = x.Date, Type = x.Type, Key = x.Key, Description = description, TrackingCode = x.TrackingCode, Reference = x.Reference, IsCashTransaction = x.IsCashTransaction, TransactionCurrency = context.BaseCurrency });
									transactions.Add(new Transaction { Account = ChartOfAccounts.InventoryOnHand, Contact = x.Contact, Qty = inventoryQty * -1, BaseAmount = costPrice * -1, TransactionAmount = costPrice * -1, AccountAmount = costPrice * -1, InventoryItem = id, Date = x.Date, Type = x.Type, Key = x.Key, Description = description, Reference = x.Reference, TrackingCode = x.TrackingCode, IsCashTransaction = x.IsCashTransaction, TransactionCurrency = context.BaseCurrency });
								}

								// The balance is reduced even when no entry is posted. When both
								// values are zero this has no effect.
								inventoriesOnHand[id].QtyOnHand -= inventoryQty;
								inventoriesOnHand[id].ValueOnHand -= costPrice;
							}
						}
					}
					else
					{
						// A sale with no quantity counts as one unit sold.
						var inventoryQty = ((x.Qty ?? -1) * -1);
						var costPrice = inventoriesOnHand[x.InventoryItem.Value].GetCostPrice(inventoryQty, cs);
						if (costPrice != decimal.Zero || inventoryQty != decimal.Zero) // Do not post CGS of zero and a quantity of zero.
						{
							transactions.Add(new Transaction { Account = ChartOfAccounts.InventoryPurchases, Contact = x.Contact, Qty = inventoryQty, BaseAmount = costPrice, TransactionAmount = costPrice, AccountAmount = costPrice, InventoryItem = x.InventoryItem, Date = x.Date, Type = x.Type, Key = x.Key, Description = x.Description, Reference = x.Reference, TrackingCode = x.TrackingCode, IsCashTransaction = x.IsCashTransaction, TransactionCurrency = context.BaseCurrency });
							transactions.Add(new Transaction { Account = ChartOfAccounts.InventoryOnHand, Contact = x.Contact, Qty = inventoryQty * -1, BaseAmount = costPrice * -1, TransactionAmount = costPrice * -1, AccountAmount = costPrice * -1, InventoryItem = x.InventoryItem, Date = x.Date, Type = x.Type, Key = x.Key, Description = x.Description, Reference = x.Reference, TrackingCode = x.TrackingCode, IsCashTransaction = x.IsCashTransaction, TransactionCurrency = context.BaseCurrency });
						}
						inventoriesOnHand[x.InventoryItem.Value].QtyOnHand -= inventoryQty;
						inventoriesOnHand[x.InventoryItem.Value].ValueOnHand -= costPrice;
					}
				}
			}

			// On disposal, the asset's cost and accumulated depreciation up to the disposal date
			// are reversed, and their net goes to Loss on Disposal. For example, a cost of 1,000
			// with depreciation of -400 posts -1,000, +400 and a loss of 600.
			foreach (var fixedAsset in context.FixedAssets.Values.Where(x => x.IsDisposed && x.DisposalDate.HasValue))
			{
				var date = fixedAsset.DisposalDate.Value;
				var fixedAcquisitionCost = transactions.Where(x => x.Account == ChartOfAccounts.FixedAssets && x.FixedAsset == fixedAsset.Key && x.Date <= date).Sum(x => x.BaseAmount);
				var fixedDepreciationCost = transactions.Where(x => x.Account == ChartOfAccounts.FixedAssetsAccumulatedDepreciation && x.FixedAsset == fixedAsset.Key && x.Date <= date).Sum(x => x.BaseAmount);
				var fixedProfitOrLoss = fixedAcquisitionCost + fixedDepreciationCost;
				transactions.Add(new Transaction { Account = ChartOfAccounts.FixedAssets, BaseAmount = fixedAcquisitionCost * -1, AccountAmount = fixedAcquisitionCost * -1, TransactionAmount = fixedAcquisitionCost * -1, FixedAsset = fixedAsset.Key, Date = date, Type = TransactionType.FixedAssetDisposal, Key = fixedAsset.Key, TransactionCurrency = context.BaseCurrency });
				transactions.Add(new Transaction { Account = ChartOfAccounts.FixedAssetsAccumulatedDepreciation, BaseAmount = fixedDepreciationCost * -1, AccountAmount = fixedDepreciationCost * -1, TransactionAmount = fixedDepreciationCost * -1, FixedAsset = fixedAsset.Key, Date = date, Type = TransactionType.FixedAssetDisposal, Key = fixedAsset.Key, TransactionCurrency = context.BaseCurrency });
				transactions.Add(new Transaction { Account = ChartOfAccounts.FixedAssetsLossOnDisposal, BaseAmount = fixedProfitOrLoss, AccountAmount = fixedProfitOrLoss, TransactionAmount = fixedProfitOrLoss, FixedAsset = fixedAsset.Key, Date = date, Type = TransactionType.FixedAssetDisposal, Key = fixedAsset.Key, TransactionCurrency = context.BaseCurrency });
			}

			// Intangible assets are disposed the same way, with amortization in place of
			// depreciation.
			foreach (var intangibleAsset in context.IntangibleAssets.Values.Where(x => x.IsDisposed && x.DisposalDate.HasValue))
			{
				var date = intangibleAsset.DisposalDate.Value;
				var amount = transactions.Where(x => x.Account == ChartOfAccounts.IntangibleAssets && x.IntangibleAsset == intangibleAsset.Key && x.Date <= date).Sum(x => x.BaseAmount);
				var amortizationAmount = transactions.Where(x => x.Account == ChartOfAccounts.IntangibleAssetsAccumulatedAmortization && x.IntangibleAsset == intangibleAsset.Key && x.Date <= date).Sum(x => x.BaseAmount);
				var profitOrLoss = amount + amortizationAmount;
				transactions.Add(new Transaction { Account = ChartOfAccounts.IntangibleAssets, BaseAmount = amount * -1, AccountAmount = amount * -1, TransactionAmount = amount * -1, IntangibleAsset = intangibleAsset.Key, Date = date, Type = TransactionType.IntangibleAssetDisposal, Key = intangibleAsset.Key, TransactionCurrency = context.BaseCurrency });
				transactions.Add(new Transaction { Account = ChartOfAccounts.IntangibleAssetsAccumulatedAmortization, BaseAmount = amortizationAmount * -1, AccountAmount = amortizationAmount * -1, TransactionAmount = amortizationAmount * -1, IntangibleAsset = intangibleAsset.Key, Date = date, Type = TransactionType.IntangibleAssetDisposal, Key = intangibleAsset.Key, TransactionCurrency = context.BaseCurrency });
				transactions.Add(new Transaction { Account = ChartOfAccounts.IntangibleAssetsGainLossOnDisposal, BaseAmount = profitOrLoss, AccountAmount = profitOrLoss, TransactionAmount = profitOrLoss, IntangibleAsset = intangibleAsset.Key, Date = date, Type = TransactionType.IntangibleAssetDisposal, Key = intangibleAsset.Key, TransactionCurrency = context.BaseCurrency });
			}

			// Capital account postings are labelled with their member account's name. The
			// ExpenseClaims key is used directly because it has no subaccount entry.
			foreach (var equity in transactions.Where(x => x.Account == ChartOfAccounts.CapitalAccounts && x.MemberAccount.HasValue).GroupBy(x => x.MemberAccount.Value))
			{
				var name = Strings.ExpenseClaims;
				if (equity.Key != CapitalAccounts.ExpenseClaims)
				{
					name = context.CapitalSubaccounts[equity.Key].Name;
				}
				foreach (var transaction in equity)
				{
					transaction.EquityDescription = name;
				}
			}

			// Postings are returned in the order they were appended.
			return transactions.ToArray();
		}

		/// <summary>
		/// Sends a posting whose linked record is missing or unknown to Suspense. For valid links
		/// it fills Contact, Customer or Supplier from the linked record, aligns inventory quantity
		/// signs and drops unknown tracking codes. It changes the given instance and returns it.
		/// </summary>
		private static Transaction Sanitize(GeneralLedgerContext.Context context, Transaction transaction)
		{
			// Used to flip a quantity's sign.
			int multiplier = -1;
			if (transaction.Account == ChartOfAccounts.CashAtBank)
			{
				if (transaction.BankAccount == null)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				else if (context.BankAccounts.ContainsKey(transaction.BankAccount.Value) == false)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
			}
			else if (transaction.Account == ChartOfAccounts.CashOnHand)
			{
				if (transaction.CashAccount == null)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				else if (context.CashAccounts.ContainsKey(transaction.CashAccount.Value) == false)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
			}
			else if (transaction.Account == ChartOfAccounts.ExpenseClaims)
			{
				if (transaction.ExpenseClaimPayer == null)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				else if (context.ExpenseClaimsPayers.ContainsKey(transaction.ExpenseClaimPayer.Value) == false)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				else
				{
					// For a known payer, the payer's name becomes the contact.
					transaction.Contact = context.ExpenseClaimsPayers[transaction.ExpenseClaimPayer.Value].Name;
				}
			}
			else if (transaction.Account == ChartOfAccounts.AccountsReceivable)
			{
				if (transaction.SalesInvoice == null)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				else if (context.SalesInvoices.ContainsKey(transaction.SalesInvoice.Value) == false)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				else
				{
					// The customer always comes from the invoice, overriding any Customer already
					// on the posting.
					transaction.Customer = context.SalesInvoices[transaction.SalesInvoice.Value].To;
				}
			}
			else if (transaction.Account == ChartOfAccounts.AccountsPayable)
			{
				if (transaction.PurchaseInvoice == null)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				else if (context.PurchaseInvoices.ContainsKey(transaction.PurchaseInvoice.Value) == false)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				else
				{
					transaction.Supplier = context.PurchaseInvoices[transaction.PurchaseInvoice.Value].From;
				}
			}
			else if (transaction.Account == ChartOfAccounts.InventoryOnHand || transaction.Account == ChartOfAccounts.InventoryPurchases)
			{
				// A missing quantity becomes 1 before the sign checks.
				transaction.Qty = transaction.Qty ?? 1;
				if (transaction.InventoryItem == null)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				else if (context.InventoryItems.ContainsKey(transaction.InventoryItem.Value) == false)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				// The quantity's sign is made to follow the amount. For example, amount 100 with
				// quantity -2 becomes 2, and amount -100 with quantity 3 becomes -3. A zero amount
				// leaves the quantity alone.
				if (transaction.TransactionAmount > 0 && transaction.Qty.Value < 0)
				{
					transaction.Qty = transaction.Qty * multiplier;
				}
				if (transaction.TransactionAmount < 0 && transaction.Qty.Value > 0)
				{
					transaction.Qty = transaction.Qty * multiplier;
				}
			}
			else if (transaction.Account == ChartOfAccounts.InventorySales)
			{
				transaction.Qty = transaction.Qty ?? 1;
				if (transaction.InventoryItem == null)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				else if (context.InventoryItems.ContainsKey(transaction.InventoryItem.Value) == false &&
						 context.InventoryKits.ContainsKey(transaction.InventoryItem.Value) == false)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				if (transaction.TransactionAmount > 0 && transaction.Qty.Value < 0)
				{
					transaction.Qty = transaction.Qty * multiplier;
				}
				if (transaction.TransactionAmount < 0 && transaction.Qty.Value > 0)
				{
					transaction.Qty = transaction.Qty * multiplier;
				}
			}
			else if (transaction.Account == ChartOfAccounts.CustomerCredits)
			{
				if (transaction.Customer == null)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				else if (context.Customers.ContainsKey(transaction.Customer.Value) == false)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
			}
			else if (transaction.Account == ChartOfAccounts.BillableExpensesAssetAccount)
			{
				if (transaction.Customer == null)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				else if (context.Customers.ContainsKey(transaction.Customer.Value) == false)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
			}
			else if (transaction.Account == ChartOfAccounts.BillableTimeUnbilled)
			{
				if (transaction.Customer == null)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				else if (context.Customers.ContainsKey(transaction.Customer.Value) == false)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
			}
			else if (transaction.Account == ChartOfAccounts.SupplierCredits)
			{
				if (transaction.Supplier == null)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				else if (context.Suppliers.ContainsKey(transaction.Supplier.Value) == false)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
			}
			else if (transaction.Account == ChartOfAccounts.FixedAssets)
			{
				if (transaction.FixedAsset == null)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				else if (context.FixedAssets.ContainsKey(transaction.FixedAsset.Value) == false)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
			}
			else if (transaction.Account == ChartOfAccounts.IntangibleAssets)
			{
				if (transaction.IntangibleAsset == null)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				else if (context.IntangibleAssets.ContainsKey(transaction.IntangibleAsset.Value) == false)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
			}
			else if (transaction.Account == ChartOfAccounts.EmployeeClearingAccount)
			{
				if (transaction.Employee == null)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
				else if (context.Employees.ContainsKey(transaction.Employee.Value) == false)
				{
					transaction.Account = ChartOfAccounts.Suspense;
				}
			}
			else if (transaction.Account == ChartOfAccounts.CapitalAccounts)
			{
				// Opening balance postings for capital accounts skip the member checks.
				if (transaction.Type != TransactionType.CapitalAccountOpeningBalance)
				{
					if (transaction.Member == null || transaction.MemberAccount == null)
					{
						transaction.Account = ChartOfAccounts.Suspense;
					}
					else if (context.CapitalAccounts.ContainsKey(transaction.Member.Value) == false)
					{
						transaction.Account = ChartOfAccounts.Suspense;
					}
					else if (transaction.MemberAccount.Value != CapitalAccounts.ExpenseClaims && context.CapitalSubaccounts.ContainsKey(transaction.MemberAccount.Value) == false)
					{
						transaction.Account = ChartOfAccounts.Suspense;
					}
				}
			}
			// An unknown tracking code is cleared, and the posting is kept.
			if (transaction.TrackingCode.HasValue && context.TrackingCodes.ContainsKey(transaction.TrackingCode.Value) == false)
			{
				transaction.TrackingCode = null;
			}

			return transaction;
		}

		/// <summary>
		/// Per sales invoice and tracking code: income billed for disbursements against their
		/// recovered cost. Their difference is the mark-up posted later.
		/// </summary>
		sealed internal class InvoicedDisbursement
		{
			public Guid SalesInvoice;
			public Guid? TrackingCode;
			public decimal TotalDisbursementRecoverable;
			public decimal TotalDisbursementIncome;
		}

		/// <summary>
		/// Running quantity and value of one inventory item, from which the average cost is
		/// derived.
		/// </summary>
		sealed internal class InventoryOnHand
		{
			public decimal QtyOnHand;
			public decimal ValueOnHand;


			/// <summary>
			/// Returns the cost of taking qty units at average cost. For example, with value 100
			/// and 8 on hand, taking 3 gives 100 / 8 × 3 = 37.5, rounded away from zero to the
			/// given digits. Taking all or more of the stock returns the whole value, as does zero
			/// or negative quantity on hand when qty is positive.
			/// </summary>
			public decimal GetCostPrice(decimal qty, int numberDecimalDigits)
			{
				if (qty == decimal.Zero)
				{
					return decimal.Zero;
				}
				if (ValueOnHand == decimal.Zero)
				{
					return decimal.Zero;
				}
				if (QtyOnHand == decimal.Zero)
				{
					return ValueOnHand;
				}
				if (qty >= QtyOnHand && qty > decimal.Zero)
				{
					return ValueOnHand;
				}
				var cost = ValueOnHand / QtyOnHand * qty;
				if (cost != 0)
				{
					cost = Math.Round(cost, numberDecimalDigits, MidpointRounding.AwayFromZero);
				}
				// Rounding may not push the cost above the value on hand.
				if (cost > ValueOnHand)
				{
					return ValueOnHand;
				}
				return cost;
			}
		}

		/// <summary>
		/// Running foreign currency balance of one key, in its own currency and in base currency.
		/// Revaluation compares the two.
		/// </summary>
		internal class Balance
		{
			public decimal AccountBalance;
			public decimal BaseBalance;
		}
	}
}
