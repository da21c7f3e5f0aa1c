/*
 * Builds the purchase order list, newest date first. Supplier names and currencies are resolved
 * the same way as for purchase invoices. Each order's total is computed from its lines through the
 * file's general ledger context.
 */
using Manager;
using Manager.Model;
using Manager.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ManagerServer.Extensions
{
	public static class PurchaseOrders
	{
		public static Item[] GetPurchaseOrders(this HttpHandler httpHandler)
		{
			var objects = httpHandler.GetEntityObjects();

			// Zero-padding the reference to 10 characters puts numeric references in numeric order
			// within the same date.
			var purchaseOrders = objects.OfType<PurchaseOrder>().OrderByDescending(x => x.Date).ThenByDescending(x => (x.Reference ?? "").PadLeft(10, '0')).ToArray();
			
			var suppliers = objects.OfType<Supplier>().ToDictionary(x => x.Key, x => (!string.IsNullOrWhiteSpace(x.Code) ? x.Code + " - " : "") + x.Name);
			var supplierCurrencies = objects.OfType<Supplier>().ToDictionary(x => x.Key, x => x.Currency);

			var generalLedger = Manager.Query.GeneralLedgerContext.GetGeneralLedgerContext(httpHandler.Objects, httpHandler.FileID.Value);

			return (from x in purchaseOrders
					  select new Item()
					  {
						  Key = x.Key,
						  Description = x.Description,
						  CustomFields = x.CustomFields,
						  SupplierID = x.Supplier,
						  SupplierName = x.Supplier != null && suppliers.ContainsKey(x.Supplier.Value) ? suppliers[x.Supplier.Value] : null,
						  Currency = (generalLedger.BaseCurrency != null && x.Supplier != null && supplierCurrencies.ContainsKey(x.Supplier.Value)) ? supplierCurrencies[x.Supplier.Value] : generalLedger.BaseCurrency,
						  Reference = x.Reference,
						  Date = x.Date,
						  TotalAmount = x.GetLinesAsTransactions(generalLedger).Sum(y => y.TransactionAmount),
					}).ToArray();
		}

		public sealed class Item
		{
			public Guid Key;
			public DateTime? Date;
			public string Reference;
			public Guid? SupplierID;
			public string SupplierName;
			public string Description;
			public Guid? Currency;
			public decimal TotalAmount;
			public Dictionary<Guid, string> CustomFields;
		}
	}
}
