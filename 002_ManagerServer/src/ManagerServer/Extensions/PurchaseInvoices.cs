/*
 * Builds the purchase invoice list. Invoices are filtered by due date and supplier, supplier names
 * and currencies are resolved, and totals and balances come from accrual-basis Accounts Payable
 * transactions linked to the remaining invoices. Rows with an outstanding balance come first.
 */
using Manager;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManagerServer.Extensions
{
	public static class PurchaseInvoices
	{
		public static Item[] GetPurchaseInvoices(this HttpHandler httpHandler, Guid? supplier, DateTime? from, DateTime? to)
		{
			var objects = httpHandler.GetEntityObjects();

			var purchaseInvoices = objects.OfType<PurchaseInvoice>().ToArray();

			if (from != null)
				purchaseInvoices = purchaseInvoices.Where(x => (x.DueDate ?? Manager.DateTimeWithTimeZone.Today) >= from.Value).ToArray();

			if (to != null)
				purchaseInvoices = purchaseInvoices.Where(x => (x.DueDate ?? Manager.DateTimeWithTimeZone.Today) <= to.Value).ToArray();

			if (supplier != null)
				purchaseInvoices = purchaseInvoices.Where(x => x.From == supplier.Value).ToArray();

			purchaseInvoices = purchaseInvoices.OrderByDescending(x => x.IssueDate).ToArray();

			// Supplier display text is "Code - Name", or just the name when the code is blank.
			var suppliers = objects.OfType<Supplier>().ToDictionary(x => x.Key, x => (!string.IsNullOrWhiteSpace(x.Code) ? x.Code + " - " : "") + x.Name);
			var supplierCurrencies = objects.OfType<Supplier>().ToDictionary(x => x.Key, x => x.Currency);

			var purchaseInvoiceKeys = new HashSet<Guid>(purchaseInvoices.Select(x => x.Key));

			var transactions = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(httpHandler.Objects, httpHandler.FileID.Value, AccountingBasis.Accrual).Where(x => x.Account == ChartOfAccounts.AccountsPayable && x.PurchaseInvoice != null && purchaseInvoiceKeys.Contains(x.PurchaseInvoice.Value)).ToArray();

			// The total sums only PurchaseInvoice-type entries, while the balance sums every
			// linked Accounts Payable entry, payments included. Both are negated, so an invoice
			// posted as -100 with a +40 payment shows a total of 100 and a balance due of 60.
			var purchaseInvoiceAmounts = transactions.Where(x => x.Type == TransactionType.PurchaseInvoice).GroupBy(x => x.PurchaseInvoice.Value).Select(x => new { Key = x.Key, Amount = x.Sum(y => y.AccountAmount) }).ToDictionary(x => x.Key);
			var purchaseInvoiceBalances = transactions.GroupBy(x => x.PurchaseInvoice.Value).Select(x => new { Key = x.Key, Balance = x.Sum(y => y.AccountAmount) * -1 }).ToDictionary(x => x.Key);

			var baseCurrency = httpHandler.GetBaseCurrencyGuid();

			return (from x in purchaseInvoices
					 select new Item()
					 {
						 Key = x.Key,
						 Description = x.Description,
						 PurchaseOrderNumber = x.PurchaseOrderNumber,
						 SupplierID = (x.From != null && suppliers.ContainsKey(x.From.Value)) ? x.From : null,
						 SupplierName = x.From != null && suppliers.ContainsKey(x.From.Value) ? suppliers[x.From.Value] : null,
						 Currency = (baseCurrency != null && x.From != null && supplierCurrencies.ContainsKey(x.From.Value)) ? supplierCurrencies[x.From.Value] : baseCurrency,
						 Reference = x.Reference,
						 IssueDate = x.IssueDate,
						 DueDate = x.DueDate, 
						 BalanceDue = purchaseInvoiceBalances.ContainsKey(x.Key) ? purchaseInvoiceBalances[x.Key].Balance : 0,
						 TotalAmount = purchaseInvoiceAmounts.ContainsKey(x.Key) ? (purchaseInvoiceAmounts[x.Key].Amount * -1) : 0,
					}).OrderByDescending(x => x.BalanceDue != 0).ThenByDescending(x => x.IssueDate).ThenByDescending(x => (x.Reference ?? "").PadLeft(10, '0')).ToArray();
		}

		public sealed class Item
		{
			public Guid Key;
			public DateTime? IssueDate;
			public string Reference;
			public string PurchaseOrderNumber;
			public Guid? SupplierID;
			public string SupplierName;
			public Guid? Currency;
			public decimal TotalAmount;
			public decimal BalanceDue;
			public string Description;
			public DateTime? DueDate;
		}
	}
}
