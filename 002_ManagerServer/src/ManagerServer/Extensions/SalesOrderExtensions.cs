/*
 * Turns a sales order's lines into general ledger style transactions, which callers can then sum.
 * Each line's amount is multiplied by its quantity, discounted, and rounded to the currency's
 * precision. When the order's amounts exclude tax, the tax computed by the line's tax code is
 * added on top.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Manager.Model;
using Manager.Model.Master;
using Manager.Query;

namespace ManagerServer.Extensions
{
	public static class SalesOrderExtensions
	{
		internal static Transaction[] GetLinesAsTransactions(this SalesOrder o, GeneralLedgerContext.Context context)
		{
			var transactions = new List<Transaction>();
			// Uses the customer's currency when a base currency is set and the customer has one;
			// here the currency only decides the rounding precision.
			var currency = context.BaseCurrency;
			if (currency.HasValue)
			{
				if (o.Customer.HasValue && context.Customers.ContainsKey(o.Customer.Value))
				{
					currency = context.Customers[o.Customer.Value].Currency.HasValue ? context.Customers[o.Customer.Value].Currency.Value : currency.Value;
				}
			}
			var decimalDigits = Manager.Model.Master.Currencies.GetDecimalDigits(currency);

			if (o.Lines != null)
			{
				foreach (var l in o.Lines)
				{
					var amount = l.Amount;
					var qty = l.Qty.HasValue ? l.Qty.Value : 1;

					amount = amount * qty;

					if (amount != 0 && l.Discount.HasValue && l.Discount.Value != 0)
					{
						// The discount is a percentage: amount 10, quantity 3 and discount 15 give
						// 30 / 100 × 85 = 25.5.
						amount = (amount / 100) * (100 - l.Discount.Value);
					}

					amount = Math.Round(amount, decimalDigits, MidpointRounding.AwayFromZero);

					// Lines where both amount and quantity are zero are dropped, and the
					// quantity's sign is made to match the sign of a nonzero amount.
					if (amount != 0 || qty != 0)
					{
						if (amount > 0 && qty < 0)
						{
							qty = qty * -1m;
						}

						if (amount < 0 && qty > 0)
						{
							qty = qty * -1m;
						}

						var t = new Transaction
						{
							Reference = o.Reference,
							Key = o.Key,
							Date = o.Date,
							Account = l.Account.HasValue ? l.Account.Value : ChartOfAccounts.Suspense,
							Description = l.Description,
							Tax = l.TaxCode,
							Item = l.Item,
							Qty = qty,
							InventoryItem = l.InventoryItem,
							Customer = l.Customer,
							Supplier = l.Supplier,
							FixedAsset = l.FixedAsset,
							TransactionAmount = amount,
							TrackingCode = l.TrackingCode
						};

						var taxCode = l.TaxCode;
						if (!o.AmountsIncludeTax && taxCode.HasValue && context.TaxCodes.ContainsKey(taxCode.Value))
						{
							foreach (var tax in context.TaxCodes[taxCode.Value].CalculateTaxAmounts(amount, decimalDigits, false))
							{
								var x = tax.Item2;
								t.TransactionAmount = t.TransactionAmount + x;
							}
						}

						transactions.Add(t);
					};

				}
			}
			
			return transactions.ToArray();
		}
	}
}
