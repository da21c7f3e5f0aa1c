/*
 * A tax-return form for the Australian GST calculation worksheet that sets a new worksheet's
 * period to run from the file's earliest transaction to today.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CountryAustraliaGoodsAndServicesTax
{
    using Manager.Model.Regional.Australia;
    using ManagerServer.Extensions;

    // A GST calculation worksheet for the BAS: its period, accounting method and description.
    internal sealed class GstCalculationWorksheetForm : TaxReturnForm<CountryAustraliaGstCalculationWorksheet>
    {
        protected override string Text { get { return "GST Calculation Worksheet"; } }

        protected override void PreGet(CountryAustraliaGstCalculationWorksheet o)
        {
            // Only a new worksheet gets these defaults; an existing one keeps its stored period.
            if (!Key.HasValue)
            {
                o.From = this.GetMinTransactionDate();
                o.To = Manager.DateTimeWithTimeZone.Today;
            }
        }
    }
}
