/*
 * Labels every inventory item and kit, then takes accrual ledger lines on the inventory sales and
 * inventory purchases accounts in the period and groups them per kit or item. One row per group
 * gives sales, inventory cost, profit and margin percentage, sorted by label.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.InventoryProfitMargin
{
    using System.Linq;
    using Extensions;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;

    // Per inventory item or kit sold in the period: its sales, the cost of those sales (the cost the ledger takes off hand for
    // them), the profit and the margin on sales.
    sealed class InventoryProfitMarginView : Report<Manager.Model.InventoryProfitMargin>
    {
        public override string Name => Strings.InventoryProfitMargin;
        public override HttpHandler ParentHandler => new InventoryProfitMarginList { FileID = FileID };
        public override HttpHandler EditHandler => new InventoryProfitMarginForm { FileID = FileID, Key = Key, Referrer = ToReferrer() };

        public override Report.ViewModel GetViewModel(Manager.Model.InventoryProfitMargin report)
        {
            // Both ends of the period are fixed dates here, with no open end.
            var viewModel = new Report.ViewModel { Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.From.ToLocalShortDisplayString(), report.To.ToLocalShortDisplayString()) };
            viewModel.Columns.Add(new Report.Column { Name = Strings.Sales, NumberStyle = Report.NumberStyle.Currency, Total = true });
            viewModel.Columns.Add(new Report.Column { Name = Strings.InventoryCost, NumberStyle = Report.NumberStyle.Currency, Total = true });
            viewModel.Columns.Add(new Report.Column { Name = Strings.Profit, NumberStyle = Report.NumberStyle.Currency, IsBold = true, Total = true });
            // The margin column uses the quantity style, so it shows a plain number rather than
            // currency, and it has no total.
            viewModel.Columns.Add(new Report.Column { Name = Strings.Margin + " %", NumberStyle = Report.NumberStyle.Quantity });

            // Items with a code are labelled "code - name"; blank or whitespace codes give the
            // name alone.
            var items = Objects.Get(FileID.Value).OfType<InventoryItem>().ToDictionary(x => x.Key, x => string.IsNullOrWhiteSpace(x.Code) ? x.Name : x.Code + " - " + x.Name);
            // a kit sold is a row of its own, with the cost of its parts
            foreach (var kit in Objects.Get(FileID.Value).OfType<InventoryKit>())
                items.Add(kit.Key, kit.Name);
            // The kit key wins over the item key, so a kit's parts all add up under the kit's row.
            // Lines whose key has no label are dropped, and both ends of the date range are
            // inclusive.
            var sold = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual)
                .Where(x => (x.Account == ChartOfAccounts.InventorySales || x.Account == ChartOfAccounts.InventoryPurchases) && x.InventoryItem.HasValue && items.ContainsKey(x.InventoryKit ?? x.InventoryItem.Value))
                .Where(x => x.Date >= report.From && x.Date <= report.To)
                .GroupBy(x => x.InventoryKit ?? x.InventoryItem.Value)
                .OrderBy(x => items[x.Key]);

            foreach (var item in sold)
            {
                // Sales income posts as credits (negative), so negating the sum makes sales
                // positive.
                var sales = -item.Where(x => x.Account == ChartOfAccounts.InventorySales).Sum(x => x.BaseAmount);
                // Cost is the debit to the inventory purchases account for the items sold, so it
                // adds up as positive.
                var cost = item.Where(x => x.Account == ChartOfAccounts.InventoryPurchases).Sum(x => x.BaseAmount);
                var row = new Report.Row { Name = items[item.Key] };
                row.Cells.Add(new Report.Cell { Value = sales });
                row.Cells.Add(new Report.Cell { Value = cost });
                row.Cells.Add(new Report.Cell { Value = sales - cost });
                // The margin is profit over sales, rounded to two places: sales 200 and cost 150
                // give 25.00. With zero sales the cell is left empty instead of dividing by zero.
                row.Cells.Add(new Report.Cell { Value = sales == 0 ? (decimal?)null : System.Math.Round((sales - cost) / sales * 100, 2) });
                viewModel.Rows.Add(row);
            }

            return viewModel;
        }
    }
}
