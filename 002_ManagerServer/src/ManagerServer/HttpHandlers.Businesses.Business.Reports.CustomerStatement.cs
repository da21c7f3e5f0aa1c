/*
 * Builds a per-customer table of the balance as at To, together with the number of transactions
 * dated on or after From. GetRows walks the accrual-basis transactions dated by To on accounts
 * receivable and customer credits. It assigns each transaction to a customer, taking credits from
 * the transaction's customer and receivables from the customer on the linked invoice. Amount
 * includes all history up to To, so it is a closing balance, while Count covers only the From–To
 * range.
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
	internal sealed class CustomerStatementsTransactions : Table2
	{
		public sealed class Item
		{
			public Guid Customer;
			public string Name;
			public int Count;
			public decimal Amount;
			public Guid? Currency;
		}

		public DateTime From;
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
					Name = Strings.Customer,
					Type = typeof(string)
				},
				new Column
				{
					Name = Strings.Transactions,
					Type = typeof(int)
				},
				new Column
				{
					Name = Strings.Balance,
					Type = typeof(decimal),
					IsBold = true
				}
			};
		}

		protected override Row[] GetRows()
		{
			Guid? baseCurrency = this.GetBaseCurrencyGuid();
			var dictionary = (from x in this.Objects.Get(this.FileID.Value).OfType<Customer>()
			select new Item
			{
				Customer = x.Key,
				Name = x.Name,
				Currency = ((baseCurrency == null) ? null : ((x.Currency == null) ? baseCurrency : x.Currency))
			}).ToDictionary((Item x) => x.Customer);
			// Every invoice is kept, with no date filter, because each receivable transaction's
			// invoice is looked up by key below.
			var dictionary2 = this.Objects.Get(this.FileID.Value).OfType<SalesInvoice>().ToDictionary((SalesInvoice x) => x.Key);
			foreach (Transaction current in (from x in Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(this.Objects, this.FileID.Value, AccountingBasis.Accrual).Where((Transaction x) => x.Date <= this.To)
			where x.Account == ChartOfAccounts.AccountsReceivable || x.Account == ChartOfAccounts.CustomerCredits
			select x).ToArray<Transaction>())
			{
				Guid? key = null;
				if (current.Account == ChartOfAccounts.CustomerCredits)
				{
					key = new Guid?(current.Customer.Value);
				}
				else
				{
					// The dictionary indexer throws KeyNotFoundException if the transaction's
					// invoice is not in the map.
					key = dictionary2[current.SalesInvoice.Value].To;
				}
				if (key != null && dictionary.ContainsKey(key.Value))
				{
					Item item = dictionary[key.Value];
					item.Amount += current.AccountAmount;
					// For example, an invoice of 100 dated before From and a payment of -40 dated
					// after it give an Amount of 60 and a Count of 1.
					if (current.Date >= this.From)
					{
						item.Count++;
					}
				}
			}
			return (from x in dictionary
			where x.Value.Count > 0
			orderby x.Value.Name
			select new Row
			{
				View = new CustomerStatement
				{
					FileID = this.FileID,
					Customer = x.Value.Customer,
					From = new DateTime?(this.From),
					To = this.To
				},
				Cells = new Cell[]
				{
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
						Value = new CurrencyAmount(x.Value.Amount, x.Value.Currency)
					}
				}
			}).ToArray<Row>();
		}
	}
}
