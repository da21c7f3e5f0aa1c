/*
 * Renders the tax summary report as a table with one row per tax code and six columns: net sales,
 * tax collected, total sales, net purchases, tax paid and total purchases. GetTaxSummary computes
 * the figures for the report's period and accounting basis, and a missing end date is taken as
 * today. The net sales and net purchases cells link to drill-down handlers. Each carries the same
 * period, basis, file and tax code, so it can recompute the summary and list the transactions
 * behind that figure.
 */
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.TaxSummary
{
    internal sealed class TaxSummaryView : Report<Manager.Model.TaxSummary>
    {
        public override string Name => Manager.Globalization.Strings.Tax_summary;

        public override HttpHandler ParentHandler => new TaxSummaryList { FileID = FileID };

        public override HttpHandler EditHandler => new TaxSummaryForm { FileID = FileID, Key = this.Key, Referrer = this.ToReferrer() };

        public override Report.ViewModel GetViewModel(Manager.Model.TaxSummary report)
        {
            Report.ViewModel viewModel = new Report.ViewModel
            {
                Subtitle = string.Format(Manager.Globalization.Strings.For_the_period_from_XXX_to_XXX, report.From.ToLocalShortDisplayString(), (report.To ?? Manager.DateTimeWithTimeZone.Today).ToLocalShortDisplayString())
            };

            // Each row gets its cells in the same order as these columns, so the two lists must be
            // changed together.
            viewModel.Columns.Add(new Report.Column { Name = Manager.Globalization.Strings.NetSales, Total = true });
            viewModel.Columns.Add(new Report.Column { Name = Manager.Globalization.Strings.TaxCollected, Total = true });
            viewModel.Columns.Add(new Report.Column { Name = Manager.Globalization.Strings.TotalSales, Total = true, IsBold = true });
            viewModel.Columns.Add(new Report.Column { Name = Manager.Globalization.Strings.NetPurchases, Total = true });
            viewModel.Columns.Add(new Report.Column { Name = Manager.Globalization.Strings.TaxPaid, Total = true });
            viewModel.Columns.Add(new Report.Column { Name = Manager.Globalization.Strings.TotalPurchases, Total = true, IsBold = true });

            // report.To is null for an open-ended period, and today is used in its place here, in
            // the subtitle and in both drill-down handlers.
            foreach (var item in ManagerServer.Extensions.TaxSummary.GetTaxSummary(this, report.From, report.To ?? Manager.DateTimeWithTimeZone.Today, report.AccountingBasis))
            {
                Report.Row row = new Report.Row
                {
                    Name = item.TaxCodeName
                };

                row.Cells.Add(new Report.Cell { Value = item.NetSales, HttpHandler = new TaxSummarySalesTransactions { From = report.From, To = report.To ?? Manager.DateTimeWithTimeZone.Today, AccountingBasis = report.AccountingBasis, FileID = FileID, TaxCode = item.TaxCode } });
                row.Cells.Add(new Report.Cell { Value = item.TaxCollected });
                // The total is derived rather than read: net sales of 100 and tax collected of 15
                // give 115.
                row.Cells.Add(new Report.Cell { Value = item.NetSales + item.TaxCollected });
                row.Cells.Add(new Report.Cell { Value = item.NetPurchases, HttpHandler = new TaxSummaryPurchaseTransactions { From = report.From, To = report.To ?? Manager.DateTimeWithTimeZone.Today, AccountingBasis = report.AccountingBasis, FileID = FileID, TaxCode = item.TaxCode } });
                row.Cells.Add(new Report.Cell { Value = item.TaxPaid });
                // Total purchases follow the same rule: net purchases of 200 and tax paid of 30
                // give 230.
                row.Cells.Add(new Report.Cell { Value = item.NetPurchases + item.TaxPaid });

                viewModel.Rows.Add(row);
            }

            return viewModel;
        }
    }
}
