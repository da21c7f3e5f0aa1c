/*
 * Builds a per-customer table of the invoice balances still owed as at the To date. GetRows maps
 * the customers and the invoices issued by To into dictionaries. It then sums the accrual-basis
 * accounts-receivable transactions dated by To for each invoice and adds every nonzero invoice
 * balance to that invoice's customer. Only customers with a nonzero total appear, sorted by name,
 * and each row links to that customer's statement up to To.
 */
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using ManagerServer.Extensions;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CustomerStatement
{
	internal sealed class CustomerStatementsUnpaidInvoices : Table2
	{
		public sealed class Item
		{
			public Guid Customer;
			public string Code;
			public string Name;
			/// <summary>
			/// Number of invoices with a nonzero balance that are added to this customer.
			/// </summary>
			public int Count;
			public decimal UnpaidInvoices;
			public Guid? Currency;
		}

		/// <summary>
		/// Inclusive cut-off used for both the invoice issue date and the transaction date.
		/// </summary>
		public DateTime To;

		protected override string GetTitle()
		{
			return Strings.CustomerStatements;
		}

		protected override Column[] GetColumns()
		{
			return new Column[]
			{
				new Column
				{
					Name = Strings.Code,
					IsOptional = true,
					Type = typeof(int)
				},
				new Column
				{
					Name = Strings.Customer,
					Type = typeof(string)
				},
				new Column
				{
					Name = Strings.UnpaidInvoices,
					Type = typeof(int),
					Sum = true
				},
				new Column
				{
					Name = Strings.Total,
					Type = typeof(decimal),
					IsBold = true,
					Sum = true
				}
			};
		}

		protected override Row[] GetRows()
		{
			Guid? baseCurrency = this.GetBaseCurrencyGuid();
			var dictionary = (from x in this.Objects.Get(this.FileID.Value).OfType<Customer>()
			select new Item
			{
				// Currency is null when no base currency exists; otherwise it is the customer's
				// own currency, falling back to the base currency.
				Customer = x.Key,
				Name = x.Name,
				Code = x.Code,
				Currency = ((baseCurrency == null) ? null : ((x.Currency == null) ? baseCurrency : x.Currency))
			}).ToDictionary((Item x) => x.Customer);
			// Invoices issued after To are left out, so their balances are skipped even when they
			// have receivable transactions dated by To.
			var dictionary2 = (from x in this.Objects.Get(this.FileID.Value).OfType<SalesInvoice>()
			where x.IssueDate <= this.To
			select x).ToDictionary((SalesInvoice x) => x.Key);
			// Receivables are netted per invoice: for example, 100 and -100 sum to 0 and are
			// dropped, while 100 and -40 leave 60.
			foreach (var anon in (from x in Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(this.Objects, this.FileID.Value, AccountingBasis.Accrual).Where((Transaction x) => x.Date <= this.To)
			where x.Account == ChartOfAccounts.AccountsReceivable
			group x by x.SalesInvoice.Value into x
			select new
			{
				Key = x.Key, 
				Balance = x.Sum((Transaction y) => y.AccountAmount)
			}).Where(x => x.Balance != 0m).ToArray())
			{
				if (dictionary2.ContainsKey(anon.Key))
				{
					Guid? customer = dictionary2[anon.Key].To;
					// Invoices with no customer, or with a customer missing from the map, add
					// nothing.
					if (customer != null && dictionary.ContainsKey(customer.Value))
					{
						Item item = dictionary[customer.Value];
						item.Count++;
						item.UnpaidInvoices += anon.Balance;
					}
				}
			}
			// The filter is on the summed amount rather than the count, so the customer is dropped
			// if its invoice balances net to zero.
			return (from x in dictionary
			where x.Value.UnpaidInvoices != 0m
			orderby x.Value.Name
			select new Row
			{
				View = new CustomerStatement
				{
					FileID = this.FileID,
					Customer = x.Value.Customer,
					To = this.To
				},
				Cells = new Cell[]
				{
					new Cell
					{
						Value = x.Value.Code
					},
					new Cell
					{
						Value = x.Value.Name
					},
					new Cell
					{
						Value = x.Value.Count
					},
					new Cell
					{
						Value = new CurrencyAmount(x.Value.UnpaidInvoices, x.Value.Currency)
					}
				}
			}).ToArray<Row>();
		}
	}
}
