/*
 * Checks inventory items, write-offs, production orders, kits, the profit margin report, and fixed
 * and intangible assets. Every test runs against one bank account that the constructor creates.
 * Purchases become payments out of that bank and sales become receipts into it, both built by Move
 * with one line per transaction. OnHand sums the inventory-on-hand ledger lines for an item, as a
 * quantity or as a cost. The expected costs follow from the unit prices posted, worked through in
 * the comments by each check.
 */
namespace Manager.Tests
{
    using System;
    using System.Linq;
    using Manager.Model;
    using Xunit;

    public class InventoryAndAssetsTests : BusinessTests
    {
        readonly Guid bank;

        public InventoryAndAssetsTests()
        {
            // Purchases credit this account and sales debit it.
            bank = Post("bank-account-form", ("Name", "Cheque account"));
        }

        Guid Item(string code, string name)
        {
            // Every item bought here costs 5 a unit and sells for 12.
            return Post("inventory-item-form", ("Code", code), ("Name", name), ("PurchasePrice", "5"), ("SalePrice", "12"));
        }

        // a payment (or, with a negative quantity, a receipt) of one line on the given account
        void Move(string date, Guid account, decimal qty, decimal price, params (string, string)[] line)
        {
            // Qty is always posted as a positive number, and Amount is the unit price. The extra
            // pairs become fields of Lines[0].
            var fields = new[] { ("Date", date), ("Lines[0].Account", account.ToString()), ("Lines[0].Qty", Math.Abs(qty).ToString()), ("Lines[0].Amount", price.ToString()) }
                .Concat(line.Select(x => ("Lines[0]." + x.Item1, x.Item2)));
            // A positive quantity posts a payment that credits the bank. A zero or negative
            // quantity posts a receipt that debits it.
            Post(qty > 0 ? "payment-form" : "receipt-form", fields.Concat(new[] { (qty > 0 ? "CreditAccount" : "DebitAccount", bank.ToString()) }).ToArray());
        }

        void Buy(Guid item, decimal qty, decimal price, string date = "2026-03-01")
        {
            Move(date, ChartOfAccounts.InventoryOnHand, qty, price, ("InventoryItem", item.ToString()));
        }

        void Sell(Guid item, decimal qty, decimal price)
        {
            Move("2026-03-10", ChartOfAccounts.InventorySales, -qty, price, ("InventoryItem", item.ToString()));
        }

        decimal OnHand(Guid item, bool qty = false)
        {
            // Sums inventory-on-hand lines for the item: Qty when qty is true, with a missing Qty
            // counting as 0, and BaseAmount otherwise.
            return Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(browser.Application.Objects, business, Manager.Model.Enums.AccountingBasis.Accrual)
                .Where(x => x.Account == ChartOfAccounts.InventoryOnHand && x.InventoryItem == item).Sum(x => qty ? x.Qty ?? 0 : x.BaseAmount);
        }

        [Fact]
        public void InventoryItemsAreListedWithQuantityAndCostOnHandAndTheirDrillDowns()
        {
            // A custom field for inventory items, put directly. The form below saves Red under its
            // key.
            var colour = Put(new CustomField { Type = Serialization.InventoryItem, Name = "Colour" });
            var chair = Post("inventory-item-form", ("Code", "CH1"), ("Name", "Chair"), ("PurchasePrice", "5"), ("CustomFields." + colour, "Red"));
            var desk = Item("DE1", "Desk");
            Post("inventory-item-form?Key=" + desk, ("Key", desk.ToString()), ("Code", "DE1"), ("Name", "Standing desk"));
            Buy(chair, 10, 5);
            Sell(chair, 4, 12);

            Assert.Equal("Red", browser.Application.Objects.Get<InventoryItem>(business).Single(x => x.Key == chair).CustomFields[colour]);
            var list = Page("inventory-items");
            Assert.Contains("Standing desk", list);
            // 10 bought at 5, less 4 sold, leaves 6 at 5 = 30.00 on hand. The value drilldown
            // shows the 4 × 5 = 20.00 taken off by the sale, and the quantity drilldown shows −4.
            Assert.Contains("30.00", list);
            Assert.Contains("-4", Page("inventory-item-qty-transactions?InventoryItem=" + chair));
            Assert.Contains("20.00", Page("inventory-item-value-transactions?InventoryItem=" + chair));
        }

        [Fact]
        public void CostOnHandAveragesPurchasesAtTwoPrices()
        {
            var chair = Item("CH1", "Chair");
            Buy(chair, 10, 5);
            Buy(chair, 10, 8, "2026-03-02");
            Sell(chair, 5, 12);

            // 20 bought, 5 sold, 15 left. The cost is 50 + 80 = 130, or 6.5 a unit. Selling 5
            // takes 32.5 off hand and posts that amount to the purchases account.
            Assert.Equal(15, OnHand(chair, qty: true));
            Assert.Equal(130 - 32.5m, OnHand(chair));
            Assert.Equal(32.5m, Balance(ChartOfAccounts.InventoryPurchases));
        }

        [Fact]
        public void WriteOffTakesQuantityAndCostOffHand()
        {
            var chair = Item("CH1", "Chair");
            Buy(chair, 10, 5);
            // The write-off form offers the expense account as an option.
            Assert.Contains("value=\"" + Account("Repairs and maintenance") + "\"", Page("inventory-write-off-form"));
            Post("inventory-write-off-form", ("Date", "2026-03-05"), ("Description", "Broken"), ("Account", Account("Repairs and maintenance").ToString()), ("Items[0].InventoryItem", chair.ToString()), ("Items[0].Qty", "2"));

            // Writing off 2 of 10 at 5 leaves 8 units worth 40 and charges 10 to the chosen
            // account.
            Assert.Equal(8, OnHand(chair, qty: true));
            Assert.Equal(40, OnHand(chair));
            Assert.Equal(10, Balance(Account("Repairs and maintenance")));
            Assert.Contains("Broken", Page("inventory-write-offs"));
        }

        [Fact]
        public void ProductionOrderTurnsComponentsIntoTheFinishedItemAtTheirCost()
        {
            var leg = Item("LEG", "Leg");
            var top = Item("TOP", "Top");
            var table = Item("TAB", "Table");
            Buy(leg, 8, 5);
            Buy(top, 2, 30);
            var order = Post("production-order-form", ("Date", "2026-03-05"), ("Description", "Tables"), ("OutputInventoryItem", table.ToString()), ("Qty", "2"),
                ("InputItems[0].InventoryItem", leg.ToString()), ("InputItems[0].Qty", "8"), ("InputItems[1].InventoryItem", top.ToString()), ("InputItems[1].Qty", "2"));

            // 8 legs at 5 (40) and 2 tops at 30 (60) are used up completely. The 2 tables take on
            // their 100 cost.
            Assert.Equal(0, OnHand(leg, qty: true));
            Assert.Equal(0, OnHand(top));
            Assert.Equal(2, OnHand(table, qty: true));
            Assert.Equal(100, OnHand(table));
            Assert.Contains("Tables", Page("production-orders"));
            Assert.Contains("Table", Page("production-order-view?Key=" + order));
        }

        [Fact]
        public void InventoryKitIsViewedWithItsItems()
        {
            var leg = Item("LEG", "Leg");
            var top = Item("TOP", "Top");
            var kit = Post("inventory-kit-form", ("Name", "Table kit"), ("SalePrice", "99"), ("BillOfMaterials[0].InventoryItem", leg.ToString()), ("BillOfMaterials[0].Qty", "4"), ("BillOfMaterials[1].InventoryItem", top.ToString()), ("BillOfMaterials[1].Qty", "1"));

            Assert.Contains("Table kit", Page("inventory-kits"));
            var view = Page("inventory-kit-view?Key=" + kit);
            Assert.Contains("Leg", view);
            Assert.Contains("Top", view);
        }

        [Fact]
        public void ProfitMarginReportShowsSalesCostAndMarginPerItem()
        {
            var chair = Item("CH1", "Chair");
            Buy(chair, 10, 5);
            Sell(chair, 4, 12);
            var pair = Post("inventory-kit-form", ("Name", "Pair of chairs"), ("BillOfMaterials[0].InventoryItem", chair.ToString()), ("BillOfMaterials[0].Qty", "2"));
            Sell(pair, 1, 30);
            var report = Post("inventory-profit-margin-form", ("From", "2026-03-01"), ("To", "2026-03-31"), ("Description", "March"));

            Assert.Contains("March", Page("inventory-profit-margin-list"));
            Assert.Contains("inventory-profit-margin-list", Page("reports"));
            var view = Page("inventory-profit-margin-view?Key=" + report);
            // Chair: 4 × 12 = 48 sales, 4 × 5 = 20 cost, 28 margin, and 28 / 48 = 58.33 percent.
            Assert.Contains("48.00", view);
            Assert.Contains("20.00", view);
            Assert.Contains("28.00", view);
            Assert.Contains("58.33", view);
            // The kit of 2 chairs sold once: 30 sales, 2 × 5 = 10 cost, 20 margin.
            Assert.Matches("Pair of chairs</td><td[^>]*>30.00</td><td[^>]*>10.00</td><td[^>]*>20.00<", view);
            // The totals row: 48 + 30 = 78 sales, 20 + 10 = 30 cost, 28 + 20 = 48 margin.
            Assert.Matches(">78.00</td><td[^>]*>30.00</td><td[^>]*>48.00<", view);
        }

        [Fact]
        public void DepreciationLowersTheBookValueOfAFixedAsset()
        {
            var van = Post("fixed-asset-form", ("Code", "1"), ("Name", "Van"));
            Post("fixed-asset-form", ("Code", "2"), ("Name", "Forklift"));
            // Buys the van for 1,000 as a one-unit payment line on the fixed assets account. The
            // forklift is bought nothing and is only listed.
            Move("2026-03-01", ChartOfAccounts.FixedAssets, 1, 1000, ("FixedAsset", van.ToString()));
            Post("fixed-asset-depreciation-form?FixedAsset=" + van, ("Date", "2026-03-31"), ("FixedAsset", van.ToString()), ("Amount", "100"), ("Description", "March"));

            var list = Page("fixed-assets");
            Assert.Contains("Forklift", list);
            // Book value is 1,000 less the 100 depreciation, 900, and the accumulated depreciation
            // account holds a credit of −100.
            Assert.Contains("900.00", list);
            Assert.Contains("1,000.00", Page("fixed-asset-transactions?FixedAsset=" + van));
            Assert.Contains("March", Page("fixed-asset-accumulated-depreciation-transactions?FixedAsset=" + van));
            Assert.Equal(-100, Balance(ChartOfAccounts.FixedAssetsAccumulatedDepreciation));
        }

        [Fact]
        public void AmortizationLowersTheBookValueOfAnIntangibleAsset()
        {
            var patent = Post("intangible-asset-form", ("Code", "P1"), ("Name", "Patent"));
            Move("2026-03-01", ChartOfAccounts.IntangibleAssets, 1, 600, ("IntangibleAsset", patent.ToString()));
            Post("intangible-asset-amortization-form?IntangibleAsset=" + patent, ("Date", "2026-03-31"), ("IntangibleAsset", patent.ToString()), ("Amount", "50"), ("Description", "March"));

            var list = Page("intangible-assets");
            Assert.Contains("Patent", list);
            // Book value is 600 less the 50 amortization, 550, with −50 on the accumulated
            // amortization account.
            Assert.Contains("550.00", list);
            Assert.Contains("March", Page("intangible-asset-accumulated-amortization-transactions?IntangibleAsset=" + patent));
            Assert.Equal(-50, Balance(ChartOfAccounts.IntangibleAssetsAccumulatedAmortization));
        }

        [Fact]
        public void ReopenedDocumentNamesItsIntangibleAsset()
        {
            var patent = Post("intangible-asset-form", ("Code", "P1"), ("Name", "Patent"));
            var invoice = Post("purchase-invoice-form", ("IssueDate", "2026-03-01"), ("Lines[0].Account", ChartOfAccounts.IntangibleAssets.ToString()), ("Lines[0].IntangibleAsset", patent.ToString()), ("Lines[0].Amount", "600"));
            // Reopening the saved invoice renders the line's asset already chosen, with both its
            // key and its name in the script that fills the selector.
            Assert.Contains("IntangibleAsset({ id: \"" + patent + "\", text: \"Patent\"", Page("purchase-invoice-form?Key=" + invoice));
        }
    }
}
