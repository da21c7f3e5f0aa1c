/*
 * Builds sign-reversed transactions from a sales quote's lines, following the same steps as the
 * purchase order conversion but using the customer's currency. Amounts and quantities are negated,
 * and tax portions are added with the same negated sign. A running total of the tax-inclusive line
 * amounts, taken in the quote's own sign, drives an optional RoundingExpense line. That line is
 * added when the quote rounds down or rounds to the nearest whole unit and a fraction remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Manager.Query;
using Manager.Model;
using Manager.Model.Master;

namespace ManagerServer.Extensions
{
    public static class SalesQuoteExtensions
    {
        internal static Transaction[] GetLinesAsTransactions(
            this SalesQuote o,
            GeneralLedgerContext.Context context)
        {
            var ret = new List<Transaction>();
            // The customer's currency is consulted only when a base currency exists; otherwise the
            // base currency is kept.
            Guid? currency = context.BaseCurrency;
            if (currency != null)
            {
                if (o.To != null)
                    if (context.Customers.ContainsKey(o.To.Value))
                        currency = context.Customers[o.To.Value].Currency ?? currency;
            }
            int decimalPlaces = Manager.Model.Master.Currencies.GetDecimalDigits(currency);

            if (o.Lines != null)
            {
                decimal roundingTotal = 0;
                foreach (var line in o.Lines)
                {
                    // Null lines are skipped here, unlike in the purchase order conversion.
                    if (line == null)
                        continue;

                    decimal amount = line.Amount;

                    // QtyCalculation
                    decimal qty = line.Qty ?? 1;
                    // A missing quantity counts as one, and then a percentage discount applies: 3
                    // × 50 with 10 off gives 135.
                    amount *= qty;

                    if (amount != 0)
                    {
                        // Discount
                        if (line.Discount != null && line.Discount.Value != 0)
                            amount = (amount / 100) * (100 - line.Discount.Value);
                    }

                    // Rounds to the currency's digits, with halves rounded away from zero.
                    amount = Math.Round(amount, decimalPlaces, MidpointRounding.AwayFromZero);

                    // A line is kept unless its amount and quantity are both zero; the quantity's
                    // sign is then aligned with the amount's.
                    if (!(amount == 0 && qty == 0))
                    {
                        // Negations
                        if (amount > 0 && qty < 0)
                            qty *= -1;
                        if (amount < 0 && qty > 0)
                            qty *= -1;

                        // This mutates the quote's own line, stamping the quote's customer onto
                        // lines posted to billable time unbilled.
                        if (line.Account == ChartOfAccounts.BillableTimeUnbilled)
                            line.Customer = o.To;

                        var x = new Transaction
                        {
                            Reference = o.Reference,
                            Key = o.Key,
                            Date = o.IssueDate,
                            Account = line.Account ?? ChartOfAccounts.Suspense,
                            Description = line.Description,
                            Tax = line.TaxCode,
                            Item = line.Item,
                            Qty = qty * -1,
                            InventoryItem = line.InventoryItem,
                            Customer = line.Customer,
                            Supplier = line.Supplier,
                            FixedAsset = line.FixedAsset,
                            TransactionAmount = amount * -1,
                            TrackingCode = line.TrackingCode,
                        };

                        if (!o.AmountsIncludeTax && line.TaxCode != null && context.TaxCodes.ContainsKey(line.TaxCode.Value))
                        {
                            // Tax is computed on the positive, pre-negation amount, and each
                            // portion is negated before being added; if the tax code returns
                            // 13.50, the transaction ends at -148.50.
                            var t = context.TaxCodes[line.TaxCode.Value].CalculateTaxAmounts(amount, decimalPlaces, false);
                            foreach (var m in t)
                            {
                                decimal mAmount = m.Item2 * -1; 
                                x.TransactionAmount += mAmount;
                            }

                        }

                        // Negating back accumulates the tax-inclusive total in the quote's sign,
                        // e.g. 148.50.
                        roundingTotal += x.TransactionAmount * -1;
                        ret.Add(x);
                    }
                }

                if (o.RoundingMethod == Manager.Model.Enums.RoundingMethod.RoundDown)
                {
                    // The fractional part of the total, 148.50 - 148 = 0.50, is posted as a
                    // positive rounding transaction.
                    decimal roundUp = roundingTotal - Math.Floor(roundingTotal);
                    if (roundUp != 0)
                        ret.Add(new Transaction
                        {
                            Reference = o.Reference,
                            Key = o.Key,
                            Date = o.IssueDate,
                            Account = ChartOfAccounts.RoundingExpense,
                            Description = "Rounding",
                            TransactionAmount = roundUp,
                        }); 
                }

                if (o.RoundingMethod == Manager.Model.Enums.RoundingMethod.Nearest)
                {
                    // This is the difference from the nearest whole number: 148.40 gives 0.40,
                    // 148.60 gives -0.40, and 148.50 rounds away from zero to 149, giving -0.50.
                    decimal roundNearest = roundingTotal - Math.Round(roundingTotal, 0, MidpointRounding.AwayFromZero);
                    if (roundNearest != 0)
                        ret.Add(new Transaction
                        {
                            Reference = o.Reference,
                            Key = o.Key,
                            Date = o.IssueDate,
                            Account = ChartOfAccounts.RoundingExpense,
                            Description = "Rounding",
                            TransactionAmount = roundNearest,
                        });
                }
            }

            return ret.ToArray();
        }
    }
}
