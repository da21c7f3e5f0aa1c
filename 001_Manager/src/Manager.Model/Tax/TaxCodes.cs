namespace Manager.Model
{
    using System;
    using Manager.Model.Enums;

    // Master catalogue of in-built tax codes (a business picks them as InBuiltTaxCode, Key = Item.Key).
    // Rates are percentages. Rate: added to the net amount on documents. PayableRate: part of the
    // tax-inclusive amount (over 100 + total Rate) that goes to the tax liability account.
    public static class TaxCodes
    {
        public static readonly Guid UnitedKingdom_VAT_20 = new Guid("d5b990ce-6ad4-45e0-9f6b-1f5f96fa0bcc");
        public static readonly Guid UnitedKingdom_VAT_05 = new Guid("e591bbe1-d083-4209-9389-48d657f94c5c");
        public static readonly Guid UnitedKingdom_VAT_00 = new Guid("5f56b05b-b3bd-4d9e-a2ad-a70a17fbccfc");
        public static readonly Guid UnitedKingdom_VAT_Exempt = new Guid("f4a07417-a1b9-47d8-9311-5718f8ab9b73");
        public static readonly Guid UnitedKingdom_VAT_20_ON_IMPORTS = new Guid("307e4a3e-2a02-4502-ad07-6ce8855ec11d");
        public static readonly Guid UnitedKingdom_VAT_05_ON_IMPORTS = new Guid("735d0450-bebf-4ee7-b761-b91228d0110a");
        public static readonly Guid Australia_Deferred_GST_10 = new Guid("202ae102-1dc9-4a2b-8e6c-fbbf60976efa");

        public static readonly Item[] MasterTaxCodes = new[]
        {
            new Item(UnitedKingdom_VAT_20, Country.UnitedKingdom, "VAT 20%", "Standard rate", false, new Item.Component("VAT", 20m, 20m)),
            new Item(UnitedKingdom_VAT_05, Country.UnitedKingdom, "VAT 5%", "Reduced rate", false, new Item.Component("VAT", 5m, 5m)),
            new Item(UnitedKingdom_VAT_00, Country.UnitedKingdom, "VAT 0%", "Zero rate", false, new Item.Component("VAT", 0m, 0m)),
            new Item(UnitedKingdom_VAT_Exempt, Country.UnitedKingdom, "VAT Exempt", null, false, new Item.Component("VAT", 0m, 0m)),

            // Import VAT paid to customs or the carrier: the whole amount is VAT to reclaim.
            new Item(UnitedKingdom_VAT_20_ON_IMPORTS, Country.UnitedKingdom, "VAT 20% on imports", "Import VAT paid", false, new Item.Component("VAT", 0m, 100m)),
            new Item(UnitedKingdom_VAT_05_ON_IMPORTS, Country.UnitedKingdom, "VAT 5% on imports", "Import VAT paid", false, new Item.Component("VAT", 0m, 100m)),

            // GST on imports deferred to the BAS: 10% payable (7A) and 10% credit (1B), nothing charged and no net posting.
            new Item(Australia_Deferred_GST_10, Country.Australia, "Deferred GST 10%", "GST on imports deferred to the BAS", false, new Item.Component("GST", 0m, 10m), new Item.Component("Deferred GST", 0m, -10m)),
        };

        public sealed class Item
        {
            public readonly Guid Key;
            public readonly Country Country;
            public readonly string Code;
            public readonly string Description;
            public readonly bool TaxInvoice;
            public readonly Component[] Components;

            public Item(Guid key, Country country, string code, string description, bool taxInvoice, params Component[] components)
            {
                this.Key = key;
                this.Country = country;
                this.Code = code;
                this.Description = description;
                this.TaxInvoice = taxInvoice;
                this.Components = components;
            }

            public sealed class Component
            {
                public readonly string Name;
                public readonly decimal Rate;
                public readonly decimal PayableRate;

                public Component(string name, decimal rate, decimal payableRate)
                {
                    this.Name = name;
                    this.Rate = rate;
                    this.PayableRate = payableRate;
                }
            }
        }
    }
}
