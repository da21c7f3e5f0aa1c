/*
 * Builds a per-tax-code summary of the tax audit for a date range and accounting basis. Audit
 * entries are grouped by tax code, and each group exposes purchase and sales totals that are
 * recomputed from its gathered transactions every time they are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using Manager.Globalization;

namespace ManagerServer.Extensions
{
    public static class TaxSummary
    {
        internal static TaxSummary.Item[] GetTaxSummary(this HttpHandler httpHandler, DateTime from, DateTime to, AccountingBasis accountingBasis)
        {
            var TaxAudit = httpHandler.GetTaxAudit(from, to, accountingBasis);
            var ret = new List<TaxSummary.Item>();

            // Entries with no tax code, or posted to the tax liability account, are skipped.
            // Groups come out in the order in which each tax code first appears.
            foreach (var i in TaxAudit.Where(x => x.TaxCodeID.HasValue && x.AccountID != ChartOfAccounts.TaxLiability).GroupBy(x => x.TaxCodeID.Value))
            {
                // The name and rate are taken from the group's first entry. Sales and Purchases
                // flatten every entry's transactions into one array.
                var item = new Item()
                {
                    TaxCode = i.Key,
                    TaxCodeName = i.First().TaxCodeName,
                    TaxCodeRate = i.First().TaxCodeRate,
                    Sales = i.SelectMany(x => x.Sales).ToArray(),
                    Purchases = i.SelectMany(x => x.Purchases).ToArray()
                };

                ret.Add(item);
            }

            return ret.ToArray();
        }

        internal sealed class Item
        {
            public Guid TaxCode;
            public string TaxCodeName;
            public decimal TaxCodeRate;

            public Transaction[] Sales;
            public Transaction[] Purchases;

            public decimal NetPurchases { get { return this.Purchases.Sum(x => x.BaseAmount); } }
            public decimal TaxPaid { get { return this.Purchases.Sum(x => x.BaseTaxAmount); } }

            /// <summary>
            /// Sales sums are negated, so base amounts totalling -150 report a NetSales of 150.
            /// </summary>
            public decimal NetSales { get { return this.Sales.Sum(x => x.BaseAmount) * -1; } }
            public decimal TaxCollected { get { return this.Sales.Sum(x => x.BaseTaxAmount) * -1; } }
        }
    }
}
