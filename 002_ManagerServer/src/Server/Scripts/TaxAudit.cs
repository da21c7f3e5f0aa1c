/*
 * Groups general-ledger transactions in a date range into tax audit rows, one per account and tax
 * code pair, and splits each row's transactions into sales and purchases. Transactions whose
 * account is not in the account list are first moved to the suspense account. Item derives net and
 * tax totals from the two lists, flipping the sign of the sales sums.
 */
using Manager.Globalization;
using Manager.Model;
using Manager.Query;
using Manager.Model.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManagerServer.Extensions
{
	public static class TaxAudit
	{
		/// <summary>
		/// Both date bounds are inclusive. FileID must be set because its Value is read directly.
		/// </summary>
		internal static Item[] GetTaxAudit(this HttpHandler httpHandler, DateTime from, DateTime to, AccountingBasis accountingBasis)
		{
			Dictionary<Guid, Accounts.Account> di = Accounts.GetAccounts(httpHandler).ToDictionary(x => x.Key);
			Dictionary<Guid, Manager.Query.TaxCodes.Item> tx = Manager.Query.TaxCodes.GetTaxCodes(httpHandler.Objects, httpHandler.FileID.Value).ToDictionary(x => x.Key);
			Transaction[] transactions = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(httpHandler.Objects, httpHandler.FileID.Value, accountingBasis).Where(x => x.Date >= from && x.Date <= to).ToArray();

			// Unknown accounts are reassigned in place on the transaction objects. The grouping
			// below runs again over the same array, so it sees the suspense key, which must itself
			// be in the account list for the lookup to succeed.
			foreach (var a in transactions.GroupBy(x => x.Account))
			{
				if (!di.ContainsKey(a.Key))
				{
					foreach (var x in a)
						x.Account = ChartOfAccounts.Suspense;
				}
			}

			List<Item> taxAudit = new List<Item>();

			foreach (var a in transactions.GroupBy(x => x.Account))
			{
				Accounts.Account account = di[a.Key];
				foreach (var b in a.GroupBy(x => x.Tax))
				{
					decimal rate = decimal.Zero;
					string taxCodeName = null;
					// A null tax key means no tax code, so the rate stays zero and the name null.
					if (b.Key != null) { var taxCode = tx[b.Key.Value]; taxCodeName = taxCode.Name; rate = taxCode.GetEffectiveRate(); }
					Item item = new Item { AccountID = a.Key, AccountName = account.Name, AccountCategory = account.Category, TaxCodeID = b.Key, TaxCodeName = taxCodeName, TaxCodeRate = rate };
					foreach (var c in b.GroupBy(x => x.Type))
					{
						// Document type decides the side first, and other types fall back to the
						// account category. For remaining categories the sign decides: negative
						// amounts count as sales, positive as purchases, and zero amounts go in
						// neither list.
						if (c.Key == TransactionType.SalesInvoice || c.Key == TransactionType.CreditNote || c.Key == TransactionType.Receipt)
							item.Sales.AddRange(c);
						else if (c.Key == TransactionType.PurchaseInvoice || c.Key == TransactionType.DebitNote || c.Key == TransactionType.Payment)
							item.Purchases.AddRange(c);
						else if (account.Category == ChartOfAccountsCategory.Revenue) item.Sales.AddRange(c);
						else if (account.Category == ChartOfAccountsCategory.Expense) item.Purchases.AddRange(c);
						else
						{
							item.Sales.AddRange(c.Where(x => x.BaseAmount < Decimal.Zero));
							item.Purchases.AddRange(c.Where(x => x.BaseAmount > Decimal.Zero));
						}
					}
					taxAudit.Add(item);
				}
			}

			return taxAudit.ToArray();
		}

		internal sealed class Item
		{
			public Guid AccountID;
			public string AccountName;
			public ChartOfAccountsCategory AccountCategory;
			public Guid? TaxCodeID;
			public string TaxCodeName;
			public decimal TaxCodeRate;
			public List<Transaction> Sales = new List<Transaction>();
			public List<Transaction> Purchases = new List<Transaction>();

			public decimal NetPurchases { get { return Purchases.Sum(x => x.BaseAmount); } }
			public decimal TaxPaid { get { return Purchases.Sum(x => x.BaseTaxAmount); } }

			public decimal NetSales { get { return Sales.Sum(x => x.BaseAmount) * -1; } }
			public decimal TaxCollected { get { return Sales.Sum(x => x.BaseTaxAmount) * -1; } }

			/// <summary>
			/// Both totals are purchases minus sales. For example, purchases of 100 and sales base
			/// amounts summing to -150 give NetSales 150 and Amount -50.
			/// </summary>
			public decimal Amount { get { return NetPurchases + NetSales * -1; } }
			public decimal TaxAmount { get { return TaxPaid + TaxCollected * -1; } }
		}
	}
}
