/*
 * Builds transactions from a purchase order's lines and returns them as an array. Each line's
 * amount is multiplied by quantity, discounted, and rounded to the currency's decimal places. When
 * prices exclude tax, the amount is grossed up by the tax code's computed amounts. The currency
 * comes from the supplier when it is known and has one, otherwise from the context's base
 * currency.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Manager.Query;
using Manager.Model;
using Manager.Model.Master;

namespace ManagerServer.Extensions
{
    public static class PurchaseOrderExtensions
    {
        internal static Transaction[] GetLinesAsTransactions(
            this PurchaseOrder o,
            GeneralLedgerContext.Context context)
        {
            var ret = new List<Transaction>();
            // The supplier's currency is consulted only when a base currency exists; a supplier
            // with no currency keeps the base currency.
            Guid? currency = context.BaseCurrency;
            if (currency != null)
            {
                if (o.Supplier != null)
                    if (context.Suppliers.ContainsKey(o.Supplier.Value))
                        currency = context.Suppliers[o.Supplier.Value].Currency ?? currency;
            }
            int decimalPlaces = Manager.Model.Master.Currencies.GetDecimalDigits(currency);

            if (o.Lines != null)
            {
                foreach (var line in o.Lines)
                {
                    decimal amount = line.Amount;

                    // QtyCalculation
                    decimal qty = line.Qty ?? 1;
                    // A missing quantity counts as one, while a quantity of zero zeroes the
                    // amount.
                    amount *= qty;

                    if (amount != 0)
                    {
                        // Discount
                        if (line.Discount != null && line.Discount.Value != 0)
                            amount = (amount / 100) * (100 - line.Discount.Value);
                    }

                    // With two decimal places, 12.345 rounds to 12.35 and -12.345 to -12.35.
                    amount = Math.Round(amount, decimalPlaces, MidpointRounding.AwayFromZero);

                    // A line is dropped only when its amount and quantity are both zero.
                    if (!(amount == 0 && qty == 0))
                    {
                        // Negations
                        if (amount > 0 && qty < 0)
                            qty *= -1;
                        if (amount < 0 && qty > 0)
                            qty *= -1;

                        var x = new Transaction
                        {
                            Reference = o.Reference,
                            Key = o.Key,
                            Date = o.Date,
                            Account = line.Account ?? ChartOfAccounts.Suspense,
                            Description = line.Description,
                            Tax = line.TaxCode,
                            Item = line.Item,
                            Qty = qty,
                            InventoryItem = line.InventoryItem,
                            Customer = line.Customer,
                            Supplier = line.Supplier,
                            FixedAsset = line.FixedAsset,
                            TransactionAmount = amount,
                            TrackingCode = line.TrackingCode,
                        };

                        if (!o.AmountsIncludeTax && line.TaxCode != null && context.TaxCodes.ContainsKey(line.TaxCode.Value))
                        {
                            // Tax is computed on the rounded line amount, and each returned pair's
                            // second item is added, so TransactionAmount ends up tax-inclusive.
                            var t = context.TaxCodes[line.TaxCode.Value].CalculateTaxAmounts(amount, decimalPlaces, false);
                            foreach (var m in t)
                            {
                                decimal mAmount = m.Item2;
                                x.TransactionAmount += mAmount;
                            }

                        }

                        ret.Add(x);
                    }
                }
            }

            return ret.ToArray();
        }
    }
}
