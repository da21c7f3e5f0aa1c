/*
 * Gathers the tax codes of a business into one shape, turning three stored kinds into lists of
 * named components. Those kinds are user-defined codes, in-built codes looked up in the master
 * table, and UK VAT flat-rate codes. Each component has a rate and a payable rate. The Item
 * methods sum these and split an amount into per-component tax, rounding each share on its own.
 */
namespace Manager.Query
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Model;

    // The tax codes a business uses, whatever their kind. Rates are percentages.
    public static class TaxCodes
    {
        public static Item[] GetTaxCodes(ApplicationData objects, Guid fileId)
        {
            var master = Manager.Model.TaxCodes.MasterTaxCodes.ToDictionary(x => x.Key);
            var ret = new List<Item>();

            foreach (var o in objects.Get(fileId))
            {
                var taxCode = o as TaxCode;
                if (taxCode != null)
                {
                    // Null components are skipped and each component pays what it charges. A code
                    // without components becomes one component named after the code, with no
                    // account of its own.
                    var components = taxCode.Components != null && taxCode.Components.Length > 0
                        ? taxCode.Components.Where(x => x != null).Select(x => new Item.Component { Name = x.Name, Rate = x.Rate, PayableRate = x.Rate, Account = x.Account })
                        : new[] { new Item.Component { Name = taxCode.Name, Rate = taxCode.Rate, PayableRate = taxCode.Rate } };
                    ret.Add(new Item { Key = taxCode.Key, Name = taxCode.Name, Components = components.ToArray() });
                    continue;
                }

                var inBuiltTaxCode = o as InBuiltTaxCode;
                if (inBuiltTaxCode != null)
                {
                    Manager.Model.TaxCodes.Item m;
                    // An in-built key missing from the master table yields no item.
                    if (master.TryGetValue(inBuiltTaxCode.Key, out m))
                    {
                        ret.Add(new Item { Key = m.Key, Name = m.Code, Components = m.Components.Select(x => new Item.Component { Name = x.Name, Rate = x.Rate, PayableRate = x.PayableRate }).ToArray() });
                    }

                    continue;
                }

                var flatRate = o as CountryUnitedKingdomVatFlatRateTaxCode;
                if (flatRate != null)
                {
                    // VAT is charged at VatRate, FlatRate of the VAT-inclusive amount is payable.
                    var payableRate = flatRate.FlatRate * (100 + flatRate.VatRate) / 100;
                    // FlatRate 16.5 with VatRate 20 gives PayableRate 16.5 × 120 / 100 = 19.8. A
                    // gross 120 then pays 120 × 19.8 / 120 = 19.8, which is 16.5% of 120.
                    ret.Add(new Item { Key = flatRate.Key, Name = flatRate.Name, Components = new[] { new Item.Component { Name = "VAT", Rate = flatRate.VatRate, PayableRate = payableRate } } });
                }
            }

            // Items keep the order of the stored objects.
            return ret.ToArray();
        }

        public static bool HasTaxCodes(this ApplicationData objects, Guid fileId)
        {
            // Builds the full list just to test for emptiness.
            return GetTaxCodes(objects, fileId).Length > 0;
        }

        public sealed class Item
        {
            public Guid Key;
            public string Name;
            public Component[] Components;

            public decimal GetEffectiveRate()
            {
                // A code with no components has an effective rate of 0.
                return this.Components.Sum(x => x.Rate);
            }

            public decimal GetPayableRateRate()
            {
                return this.Components.Sum(x => x.PayableRate);
            }

            // Tax added to (or included in) an amount, by component name; only components with a rate.
            public Tuple<string, decimal>[] CalculateTaxAmounts(decimal amount, int decimalDigits, bool amountIncludesTax)
            {
                // At 10%, 110 including tax gives 110 × 10 / 110 = 10, while 110 excluding tax
                // gives 110 × 10 / 100 = 11.
                var divisor = amountIncludesTax ? 100 + this.GetEffectiveRate() : 100;
                // Zero only for tax-inclusive amounts under an effective rate of -100.
                if (divisor == 0)
                {
                    return new Tuple<string, decimal>[0];
                }

                // Zero-rate components are dropped, and each share is rounded separately, so the
                // shares may not add up to the rounded total tax.
                return this.Components
                    .Where(x => x.Rate != 0)
                    .Select(x => Tuple.Create(x.Name, Math.Round(amount * x.Rate / divisor, decimalDigits, MidpointRounding.AwayFromZero)))
                    .ToArray();
            }

            // Tax payable out of a tax-inclusive amount, by component (Item1 = the component's tax account, null = the built-in one).
            public Tuple<Guid?, decimal>[] CalculatePayableTaxAmounts(decimal amount, int decimalDigits)
            {
                // The amount is always treated as tax-inclusive, divided by 100 plus the charged
                // rate rather than the payable rate.
                var divisor = 100 + this.GetEffectiveRate();
                if (divisor == 0)
                {
                    return new Tuple<Guid?, decimal>[0];
                }

                return this.Components
                    .Where(x => x.PayableRate != 0)
                    .Select(x => Tuple.Create(x.Account, Math.Round(amount * x.PayableRate / divisor, decimalDigits, MidpointRounding.AwayFromZero)))
                    .ToArray();
            }

            public sealed class Component
            {
                public string Name;
                public decimal Rate;
                public decimal PayableRate;
                /// <summary>
                /// Set only for components of user-defined codes.
                /// </summary>
                public Guid? Account;
            }
        }
    }
}
