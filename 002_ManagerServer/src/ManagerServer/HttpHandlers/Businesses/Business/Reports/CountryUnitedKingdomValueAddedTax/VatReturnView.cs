/*
 * Computes the UK VAT figures for the report's period and accounting method and lays them out as
 * nine labelled rows in a single amount column.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CountryUnitedKingdomValueAddedTax
{
    using Manager;
    using Manager.Globalization;
    using Manager.Model.Regional.UnitedKingdom;
    using ManagerServer.Extensions;
    using ManagerServer.HttpHandlers.Businesses.Business.Reports.Report;

    // The nine boxes of a UK VAT return for its period, as VatReturnForUnitedKingdom computes them (boxes 8 and 9, supplies
    // to and acquisitions from the EU, have no tax codes to come from).
    sealed class VatReturnView : Report<CountryUnitedKingdomVatReturn>
    {
        public override string Name => "VAT Return";
        public override HttpHandler ParentHandler => new VatReturnList { FileID = FileID };
        public override HttpHandler EditHandler => new VatReturnForm { FileID = FileID, Key = Key, Referrer = ToReferrer() };

        public override ViewModel GetViewModel(CountryUnitedKingdomVatReturn report)
        {
            // An open-ended return runs to today, and the subtitle shows that resolved end date.
            var to = report.To ?? DateTimeWithTimeZone.Today;
            // G1 to G7 hold boxes 1 to 7 in order; box 3 and box 5 are taken as computed rather
            // than added up here.
            var vat = this.GetVatReturnForUnitedKingdom(report.From, to, report.AccountingBasis);
            // ShowZeroes keeps boxes with a zero value visible, so all nine always print.
            var viewModel = new ViewModel { Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.From.ToLocalShortDisplayString(), to.ToLocalShortDisplayString()), ShowZeroes = true };
            viewModel.Columns.Add(new Column { Name = Strings.Amount, IsBold = true });
            // The 0m literals give the tuple array a decimal second element, so every box lands in
            // a decimal cell.
            foreach (var box in new[]
            {
                ("1 VAT due in this period on sales and other outputs", vat.G1),
                ("2 VAT due in this period on acquisitions from other EC Member States", vat.G2),
                ("3 Total VAT due (the sum of boxes 1 and 2)", vat.G3),
                ("4 VAT reclaimed in this period on purchases and other inputs", vat.G4),
                ("5 Net VAT to be paid to HM Revenue & Customs or reclaimed by you", vat.G5),
                ("6 Total value of sales and all other outputs excluding any VAT", vat.G6),
                ("7 Total value of purchases and all other inputs excluding any VAT", vat.G7),
                ("8 Total value of all supplies of goods to other EC Member States", 0m),
                ("9 Total value of all acquisitions of goods from other EC Member States", 0m),
            })
            {
                var row = new Row { Name = box.Item1 };
                row.Cells.Add(new Cell { Value = box.Item2 });
                viewModel.Rows.Add(row);
            }

            return viewModel;
        }
    }
}
