/*
 * Builds the rows of the sales order list, newest date first, each with the customer's display
 * name, a currency and a total. One general ledger context is built up front and shared by every
 * order's GetLinesAsTransactions call. The tax-adjusted line amounts from that call are summed
 * into TotalAmount.
 */
using System;
using System.Linq;
using Manager;
using Manager.Model;
using ManagerServer;
using HttpFramework;
using Manager.Query;
using Manager.Model.Enums;
using System.Collections.Generic;

namespace ManagerServer.Extensions
{
	public static class SalesOrders
	{
		public static Item[] GetSalesOrders(this HttpHandler httpHandler)
		{
			var objects = httpHandler.GetEntityObjects();

			var orders = objects.OfType<SalesOrder>().OrderByDescending(x => x.Date).ToArray();

			// The display name is "Code - Name" when a code is set, otherwise the name alone.
			var customers = objects.OfType<Customer>().ToDictionary(x => x.Key, x => (!string.IsNullOrWhiteSpace(x.Code) ? x.Code + " - " : "") + x.Name);

			var customerCurrencies = objects.OfType<Customer>().ToDictionary(x => x.Key, x => x.Currency);

			var context = GeneralLedgerContext.GetGeneralLedgerContext(httpHandler.Objects, httpHandler.FileID.Value);

			// The currency falls back to the base currency, which may be null, unless a base
			// currency exists and the customer is in the map.
			return orders.Select(x => new Item
			{
				Key = x.Key,
				CustomerID = x.Customer,
				CustomFields = x.CustomFields,
				Description = x.Summary,
				CustomerName = x.Customer.HasValue && customers.ContainsKey(x.Customer.Value) ? customers[x.Customer.Value] : null,
				Currency = context.BaseCurrency.HasValue && x.Customer.HasValue && customerCurrencies.ContainsKey(x.Customer.Value) ? customerCurrencies[x.Customer.Value] : context.BaseCurrency,
				Reference = x.Reference,
				Date = x.Date,
				TotalAmount = x.GetLinesAsTransactions(context).Sum(y => y.TransactionAmount)
			}).ToArray();
		}

		public sealed class Item
		{
			public string Description;

			public Guid Key;
			
			public DateTime? Date;

			public string Reference;

			public Guid? CustomerID;
			public string CustomerName;

			public decimal TotalAmount;

			public Dictionary<Guid, string> CustomFields;
			public Guid? Currency;
		}
	}
}
