namespace ManagerServer.Extensions
{
    using System;
    using System.Linq;
    using Manager.Model;
    using Manager.Model.Enums;

    // The GST calculation worksheet for the BAS, from the tax audit of the period's taxed transactions (lines without a
    // tax code stay out): sales and purchases including GST, those under a 0% code as GST-free (G3) or bought without
    // GST (G14), purchases on asset accounts as capital purchases (G10); GST is one eleventh of what is subject to it.
    // Deferred GST on imports (7A) is 10% of the purchases under the deferred GST code, which it also credits (1B).
    public static class GstCalculationWorksheetAustralia
    {
        internal static Model GetGstCalculationWorksheetForAustralia(this HttpHandler httpHandler, DateTime from, DateTime to, AccountingBasis accountingBasis)
        {
            var items = httpHandler.GetTaxAudit(from, to, accountingBasis).Where(x => x.TaxCodeID.HasValue && x.AccountID != ChartOfAccounts.TaxLiability).ToArray();
            var deferred = items.Where(x => x.TaxCodeID == Manager.Model.TaxCodes.Australia_Deferred_GST_10).ToArray();
            var taxed = items.Except(deferred).ToArray();

            return new Model
            {
                G1 = taxed.Sum(x => x.NetSales + x.TaxCollected),
                G3 = taxed.Where(x => x.TaxCodeRate == 0).Sum(x => x.NetSales),
                G10 = taxed.Where(x => x.AccountCategory == ChartOfAccountsCategory.Assets).Sum(x => x.NetPurchases + x.TaxPaid),
                G11 = taxed.Where(x => x.AccountCategory != ChartOfAccountsCategory.Assets).Sum(x => x.NetPurchases + x.TaxPaid),
                G14 = taxed.Where(x => x.TaxCodeRate == 0).Sum(x => x.NetPurchases),
                _7A = Math.Round(deferred.Sum(x => x.NetPurchases) / 10, 2, MidpointRounding.AwayFromZero),
            };
        }

        internal sealed class Model
        {
            public decimal G1, G2, G3, G4, G7, G10, G11, G13, G14, G15, G18, _7A;

            public decimal G5 { get { return G2 + G3 + G4; } }
            public decimal G6 { get { return G1 - G5; } }
            public decimal G8 { get { return G6 + G7; } }
            public decimal G9 { get { return Math.Round(G8 / 11, 2, MidpointRounding.AwayFromZero); } }
            public decimal G12 { get { return G10 + G11; } }
            public decimal G16 { get { return G13 + G14 + G15; } }
            public decimal G17 { get { return G12 - G16; } }
            public decimal G19 { get { return G17 + G18; } }
            public decimal G20 { get { return Math.Round(G19 / 11, 2, MidpointRounding.AwayFromZero); } }
            public decimal _1A { get { return G9; } }
            public decimal _1B { get { return G20 + _7A; } }
            public decimal _8A { get { return _1A + _7A; } }
            public decimal _9 { get { return _1B - _8A; } }
        }
    }
}
