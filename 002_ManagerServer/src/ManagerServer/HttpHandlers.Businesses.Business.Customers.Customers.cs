/*
 * Builds the customer list for one business file: GetColumns declares the headers and GetRows
 * produces one row per customer, sorted by name. Each row's cells must follow the same order as
 * the columns, including the custom fields. GetRows first turns sales invoices, accrual-basis
 * ledger transactions, billable time and disbursements into dictionaries keyed by customer. It
 * then reads those dictionaries for each row. Most amount cells link to a handler listing the
 * records behind them.
 */
using Manager;
using Manager.Globalization;
using Manager.Model.Enums;
using Manager.Query;
using static Manager.Serialization;
using ManagerServer.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Customers;

/// <summary>
/// A customer table built on Table2. The overrides supply its title, the model type for export, a
/// primary button, the columns and the rows.
/// </summary>
internal sealed class Customers : Table2
{
	protected override string GetTitle()
	{
		return Strings.Customers;
	}

	protected override Type GetExportableType()
	{
		return typeof(Manager.Model.Customer);
	}

	protected override TitleButton[] GetPrimaryButtons()
	{
		// The single button opens an empty CustomerForm and carries this table as the referrer.
		return new TitleButton[1]
		{
			new TitleButton
			{
				Name = Strings.NewCustomer,
				HttpHandler = new CustomerForm
				{
					FileID = base.FileID,
					Referrer = ToReferrer()
				}
			}
		};
	}

	protected override Column[] GetColumns()
	{
		List<Column> list = new List<Column>();
		list.Add(new Column
		{
			Name = Strings.Code,
			IsOptional = true,
			Type = typeof(int)
		});
		list.Add(new Column
		{
			Name = Strings.Name
		});
		list.Add(new Column
		{
			Name = Strings.Telephone,
			IsOptional = true
		});
		list.Add(new Column
		{
			Name = Strings.EmailAddress,
			IsOptional = true
		});
		// This filter and sort must stay identical to the one at the start of GetRows. Otherwise
		// the custom-field cells would sit under the wrong headers.
		foreach (Manager.Model.CustomField item in from x in Objects.Get(base.FileID.Value).OfType<Manager.Model.CustomField>()
			where x.Type == Manager.Serialization.Customer && x.DisplayOnList
			orderby x.Position, x.Name
			select x)
		{
			list.Add(new Column
			{
				Name = item.Name
			});
		}
		list.Add(new Column
		{
			Name = Strings.SalesInvoices,
			IsBold = true,
			Sum = true,
			Type = typeof(int)
		});
		list.Add(new Column
		{
			Name = Strings.Uninvoiced,
			IsBold = true,
			Sum = true,
			IsOptional = true,
			Type = typeof(decimal)
		});
		list.Add(new Column
		{
			Name = Strings.CustomerCredits,
			IsBold = true,
			Sum = true,
			Type = typeof(decimal)
		});
		list.Add(new Column
		{
			Name = Strings.Accounts_receivable,
			IsBold = true,
			Sum = true,
			Type = typeof(decimal)
		});
		list.Add(new Column
		{
			Name = Strings.WithholdingTaxReceivable,
			IsBold = true,
			IsOptional = true,
			Sum = true,
			Type = typeof(decimal)
		});
		list.Add(new Column
		{
			Name = Strings.AvailableCredit,
			IsBold = true,
			Sum = true,
			Type = typeof(decimal),
			IsOptional = true
		});
		return list.ToArray();
	}

	protected override Row[] GetRows()
	{
		// Same custom-field selection as GetColumns, so each row adds one value per header in the
		// same order.
		Manager.Model.CustomField[] array = (from x in Objects.Get(base.FileID.Value).OfType<Manager.Model.CustomField>()
			where x.Type == Manager.Serialization.Customer && x.DisplayOnList
			orderby x.Position, x.Name
			select x).ToArray();
		Guid referrer = ToReferrer();
		Manager.Model.Customer[] array2 = (from x in Objects.Get(base.FileID.Value).OfType<Manager.Model.Customer>()
			orderby x.Name
			select x).ToArray();
		// ToDictionary throws ArgumentException if two customers share a Key.
		Dictionary<Guid, Manager.Model.Customer> customersByKey = array2.ToDictionary((Manager.Model.Customer x) => x.Key);
		// Maps each invoice key to its customer key. Invoices with no To value, or whose To is not
		// a listed customer, are left out of every later total.
		Dictionary<Guid, Guid> salesInvoices = (from x in Objects.Get(base.FileID.Value).OfType<Manager.Model.SalesInvoice>()
			where x.To.HasValue && customersByKey.ContainsKey(x.To.Value)
			select x).ToDictionary((Manager.Model.SalesInvoice x) => x.Key, (Manager.Model.SalesInvoice x) => x.To.Value);
		// Counts invoices per customer, so a customer with no invoices has no entry and gets an
		// empty cell.
		Dictionary<Guid, int> customersByInvoices = (from x in salesInvoices
			group x by x.Value into x
			select x).ToDictionary((IGrouping<Guid, KeyValuePair<Guid, Guid>> x) => x.Key, (IGrouping<Guid, KeyValuePair<Guid, Guid>> x) => x.Count());
		Manager.Query.Transaction[] allGeneralLedgerTransactions = GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, base.FileID.Value, AccountingBasis.Accrual);
		// Receivables are grouped through the invoice-to-customer map, not a customer field on the
		// transaction. Example: an invoice posting 100 and a receipt posting -60 give a balance of
		// 40. Balances that net to zero are removed, so the cell shows blank.
		Dictionary<Guid, decimal> accountsReceivableByCustomers = (from x in (from x in allGeneralLedgerTransactions
					where x.Account == Manager.Model.ChartOfAccounts.AccountsReceivable && salesInvoices.ContainsKey(x.SalesInvoice.Value)
					select x).GroupBy((Manager.Query.Transaction x) => salesInvoices[x.SalesInvoice.Value], (Guid key, IEnumerable<Manager.Query.Transaction> x) => new
					{
						Key = key,
						Balance = x.Sum((Manager.Query.Transaction y) => y.AccountAmount)
					})
				where x.Balance != 0m
				select x).ToDictionary(x => x.Key, x => x.Balance);
		// The sum is negated before display: transactions totalling -25 show as 25. Zero totals
		// are dropped.
		Dictionary<Guid, decimal> customerCreditbyCustomers = (from x in (from x in allGeneralLedgerTransactions
					where x.Account == Manager.Model.ChartOfAccounts.CustomerCredits && x.Customer.HasValue
					select x).GroupBy((Manager.Query.Transaction x) => x.Customer.Value, (Guid key, IEnumerable<Manager.Query.Transaction> x) => new
					{
						Key = key,
						Sum = x.Sum((Manager.Query.Transaction y) => y.AccountAmount) * -1m
					})
				where x.Sum != 0m
				select x).ToDictionary(x => x.Key, x => x.Sum);
		// Grouped by the transaction's own Customer and not negated, unlike the customer-credit
		// total.
		Dictionary<Guid, decimal> whtReceivableAmountByCustomers = (from x in (from x in allGeneralLedgerTransactions
					where x.Account == Manager.Model.ChartOfAccounts.WithholdingTaxReceivable && x.Customer.HasValue
					select x).GroupBy((Manager.Query.Transaction x) => x.Customer.Value, (Guid key, IEnumerable<Manager.Query.Transaction> x) => new
					{
						Key = key,
						Sum = x.Sum((Manager.Query.Transaction y) => y.AccountAmount)
					})
				where x.Sum != 0m
				select x).ToDictionary(x => x.Key, x => x.Sum);
		// Only billable time still marked Uninvoiced and tied to a customer is summed per
		// customer.
		Dictionary<Guid, decimal> uninvoicedTimeByCustomers = (from x in Manager.Query.BillableTime.GetBillableTime(Objects, base.FileID.Value)
			where x.CustomerKey.HasValue && x.Status == Manager.Query.BillableTime.ItemStatus.Uninvoiced
			select x).GroupBy((Manager.Query.BillableTime.Item x) => x.CustomerKey.Value).ToDictionary((IGrouping<Guid, Manager.Query.BillableTime.Item> x) => x.Key, (IGrouping<Guid, Manager.Query.BillableTime.Item> x) => x.Sum((Manager.Query.BillableTime.Item y) => y.Amount));
		Dictionary<Guid, decimal> uninvoicedDisbursementsByCustomers = (from x in Manager.Query.Disbursements.GetDisbursements(Objects, base.FileID.Value)
			where x.CustomerKey.HasValue && x.Status == Manager.Query.Disbursements.ItemStatus.Uninvoiced
			select x).GroupBy((Manager.Query.Disbursements.Item x) => x.CustomerKey.Value).ToDictionary((IGrouping<Guid, Manager.Query.Disbursements.Item> x) => x.Key, (IGrouping<Guid, Manager.Query.Disbursements.Item> x) => x.Sum((Manager.Query.Disbursements.Item y) => y.Amount));
		// May be null, in which case every amount on the list carries no currency.
		Guid? baseCurrencyGuid = this.GetBaseCurrencyGuid();
		Row[] array3 = new Row[array2.Length];
		for (int i = 0; i < array3.Length; i++)
		{
			Manager.Model.Customer customer = array2[i];
			Guid? defaultCurrencyGuid = null;
			// Uses the customer's currency if set, else the base currency. With no base currency
			// the amount stays without a currency even when the customer has one.
			if (baseCurrencyGuid.HasValue)
			{
				Guid? currency = customer.Currency;
				defaultCurrencyGuid = currency ?? baseCurrencyGuid.Value;
			}
			array3[i] = new Row
			{
				Edit = new CustomerForm
				{
					FileID = base.FileID,
					Key = customer.Key,
					Referrer = referrer
				},
				Inactive = customer.Inactive
			};
			List<Cell> list = new List<Cell>();
			// A whitespace-only code becomes null, giving an empty cell instead of blanks.
			list.Add(new Cell
			{
				Value = (string.IsNullOrWhiteSpace(customer.Code) ? null : customer.Code)
			});
			list.Add(new Cell
			{
				Value = customer.Name
			});
			list.Add(new Cell
			{
				Value = customer.Telephone
			});
			list.Add(new Cell
			{
				Value = customer.Email
			});
			Manager.Model.CustomField[] array4 = array;
			foreach (Manager.Model.CustomField customField in array4)
			{
				// A custom field the customer never filled in shows as an empty string.
				string value = string.Empty;
				if (customer.CustomFields != null && customer.CustomFields.ContainsKey(customField.Key))
				{
					value = customer.CustomFields[customField.Key];
				}
				list.Add(new Cell
				{
					Value = value
				});
			}
			// The count is boxed so a missing entry can be null. The link opens the sales invoice
			// list filtered to this customer.
			list.Add(new Cell
			{
				Value = (customersByInvoices.ContainsKey(customer.Key) ? ((object)customersByInvoices[customer.Key]) : null),
				HttpHandler = new ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices.SalesInvoices
				{
					FileID = base.FileID,
					Customer = customer.Key
				}
			});
			// Stays null unless time or disbursements exist, so the cell is blank rather than
			// zero. Example: 30 of time plus 20 of disbursements gives 50.
			decimal? num = null;
			if (uninvoicedTimeByCustomers.ContainsKey(customer.Key))
			{
				num = (num ?? 0m) + uninvoicedTimeByCustomers[customer.Key];
			}
			if (uninvoicedDisbursementsByCustomers.ContainsKey(customer.Key))
			{
				num = (num ?? 0m) + uninvoicedDisbursementsByCustomers[customer.Key];
			}
			// Clicking the uninvoiced amount opens a new sales invoice form for this customer.
			list.Add(new Cell
			{
				Value = ((!num.HasValue) ? null : new CurrencyAmount(num.Value, defaultCurrencyGuid)),
				HttpHandler = new NewSalesInvoiceForm
				{
					FileID = base.FileID,
					Customer = customer.Key
				}
			});
			list.Add(new Cell
			{
				Value = (customerCreditbyCustomers.ContainsKey(customer.Key) ? new CurrencyAmount(customerCreditbyCustomers[customer.Key], defaultCurrencyGuid) : null),
				HttpHandler = new CustomerAdvancePayments
				{
					FileID = base.FileID,
					Customer = customer.Key,
					AccountCurrency = true
				}
			});
			list.Add(new Cell
			{
				Value = (accountsReceivableByCustomers.ContainsKey(customer.Key) ? new CurrencyAmount(accountsReceivableByCustomers[customer.Key], defaultCurrencyGuid) : null),
				HttpHandler = new AccountsReceivableTransactions
				{
					FileID = base.FileID,
					Customer = customer.Key,
					AccountCurrency = true
				}
			});
			list.Add(new Cell
			{
				Value = (whtReceivableAmountByCustomers.ContainsKey(customer.Key) ? new CurrencyAmount(whtReceivableAmountByCustomers[customer.Key], defaultCurrencyGuid) : null),
				HttpHandler = new WithholdingTaxReceivable
				{
					FileID = base.FileID,
					Customer = customer.Key,
					AccountCurrency = true
				}
			});
			decimal? num2 = null;
			// Available credit is computed only for a credit limit above zero: the limit, minus
			// receivables, plus customer credits. Example: a limit of 1000 with 1200 receivable
			// and 50 credit gives -150, which is flagged.
			if (customer.CreditLimit.HasValue && customer.CreditLimit.Value > 0m)
			{
				num2 = customer.CreditLimit.Value;
				if (accountsReceivableByCustomers.ContainsKey(customer.Key))
				{
					num2 -= accountsReceivableByCustomers[customer.Key];
				}
				if (customerCreditbyCustomers.ContainsKey(customer.Key))
				{
					num2 += customerCreditbyCustomers[customer.Key];
				}
			}
			// When num2 is null, the lifted comparison num2 < 0 is false, so customers without a
			// limit are never flagged.
			list.Add(new Cell
			{
				Value = (num2.HasValue ? new CurrencyAmount(num2.Value, defaultCurrencyGuid) : null),
				IsFlagged = (num2 < decimal.Zero)
			});
			// The cell count here must equal the column count from GetColumns.
			array3[i].Cells = list.ToArray();
		}
		return array3;
	}
}
