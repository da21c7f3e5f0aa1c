using ManagerServer.Extensions;
using Manager.Model.Regional.Australia;
using HttpFramework.Html;

using Strings = Manager.Globalization.Strings;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CountryAustraliaGoodsAndServicesTax
{
    // A GST calculation worksheet for the BAS: its period, accounting method and description.
    internal sealed class GstCalculationWorksheetForm : Form<CountryAustraliaGstCalculationWorksheet>
    {
        protected override string Text { get { return "GST Calculation Worksheet"; } }

        protected override void PreGet(CountryAustraliaGstCalculationWorksheet o)
        {
            if (!this.Key.HasValue)
            {
                var minDate = this.GetMinTransactionDate();
				o.From = minDate;
				o.To = Manager.DateTimeWithTimeZone.Today;
            }
        }

        protected override void InnerGet()
        {
            using (Div(null, "form-group"))
            {
                using (Label())
                {
                    Write(Strings.From);
                }
                using (Div(null, "controls"))
                {
                    InputDate("From");
                }
            }
            using (Div(null, "form-group"))
            {
                using (Label())
                {
                    Write(Strings.To);
                }
                using (Div(null, "controls"))
                {
                    InputDate("To");
                }
            }
            using (Div(null, "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Accounting_Method);
                }
                using (Div(null, "controls"))
                using (Select(null, null, null, "select2value: AccountingBasis"))
                {
                    Option(null, null, null, Manager.Model.Enums.AccountingBasis.Accrual.ToString(), null, Strings.Accrual_basis);
                    Option(null, null, null, Manager.Model.Enums.AccountingBasis.Cash.ToString(), null, Strings.Cash_basis);
                }
            }
            using (Div(null, "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Description);
                }
                InputText(null, "form-control input-sm", null, "width: 300px", null, null, false, Strings.Optional, "value: Description");
            }
        }
    }
}
