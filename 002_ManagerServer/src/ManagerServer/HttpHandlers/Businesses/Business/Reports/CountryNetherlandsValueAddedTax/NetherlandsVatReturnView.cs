/*
 * Reads the tax audit for the period and sums net sales and tax by tax-code rate into the Dutch
 * VAT boxes, one row per box with a net sales cell and a VAT cell.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CountryNetherlandsValueAddedTax
{
    using System.Linq;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Regional.Netherlands;
    using ManagerServer.Extensions;
    using ManagerServer.HttpHandlers.Businesses.Business.Reports.Report;

    // A Dutch VAT return for its period from the tax audit of the taxed transactions: turnover and VAT of sales at the
    // standard rate (21%, box 1a), at a reduced rate (1b) and at 0% (1e), the VAT due (5a), the input tax (5b) and the
    // balance (5c).
    sealed class NetherlandsVatReturnView : Report<CountryNetherlandsVatReturn>
    {
        public override string Name => "VAT Return";
        public override HttpHandler ParentHandler => new NetherlandsVatReturnList { FileID = FileID };
        public override HttpHandler EditHandler => new NetherlandsVatReturnForm { FileID = FileID, Key = Key, Referrer = ToReferrer() };

        public override ViewModel GetViewModel(CountryNetherlandsVatReturn report)
        {
            // A return with no end date runs to today.
            var to = report.To ?? DateTimeWithTimeZone.Today;
            // Keeps only audit lines with a tax code and leaves out lines posted to the tax
            // liability account itself.
            var items = this.GetTaxAudit(report.From, to, report.AccountingBasis).Where(x => x.TaxCodeID.HasValue && x.AccountID != ChartOfAccounts.TaxLiability).ToArray();
            // ShowZeroes makes boxes with no activity show 0 instead of staying blank.
            var viewModel = new ViewModel { Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.From.ToLocalShortDisplayString(), to.ToLocalShortDisplayString()), ShowZeroes = true };
            viewModel.Columns.Add(new Column { Name = Strings.NetSales });
            viewModel.Columns.Add(new Column { Name = "VAT", IsBold = true });

            // The 21% rate must match exactly; rates strictly between 0 and 21, such as 9, count
            // as reduced. A rate above 21 falls in none of 1a, 1b or 1e but still counts toward 5a
            // and 5b.
            var standard = items.Where(x => x.TaxCodeRate == 21).ToArray();
            var reduced = items.Where(x => x.TaxCodeRate > 0 && x.TaxCodeRate < 21).ToArray();
            var zero = items.Where(x => x.TaxCodeRate == 0).ToArray();
            // VAT due and input tax sum over every kept line, not just the three rate groups.
            var due = items.Sum(x => x.TaxCollected);
            var input = items.Sum(x => x.TaxPaid);
            // Each tuple is the box label, its net sales and its VAT; a null leaves that cell
            // empty. Box 5c is due minus input, so 2,100 due and 800 input give 1,300.
            foreach (var box in new (string, decimal?, decimal?)[]
            {
                ("1a Supplies and services taxed at the standard rate", standard.Sum(x => x.NetSales), standard.Sum(x => x.TaxCollected)),
                ("1b Supplies and services taxed at a reduced rate", reduced.Sum(x => x.NetSales), reduced.Sum(x => x.TaxCollected)),
                ("1e Supplies and services taxed at 0% or not taxed", zero.Sum(x => x.NetSales), null),
                ("5a VAT due", null, due),
                ("5b Input tax", null, input),
                ("5c Subtotal (5a minus 5b)", null, due - input),
            })
            {
                var row = new Row { Name = box.Item1 };
                row.Cells.Add(new Cell { Value = box.Item2 });
                row.Cells.Add(new Cell { Value = box.Item3 });
                viewModel.Rows.Add(row);
            }

            return viewModel;
        }
    }
}
