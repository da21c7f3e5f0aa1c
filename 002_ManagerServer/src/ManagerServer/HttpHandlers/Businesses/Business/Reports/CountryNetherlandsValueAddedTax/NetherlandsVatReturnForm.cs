using ManagerServer.Extensions;
using Manager.Model.Regional.Netherlands;
using HttpFramework.Html;

using Strings = Manager.Globalization.Strings;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CountryNetherlandsValueAddedTax
{
    internal sealed class NetherlandsVatReturnForm : Form<CountryNetherlandsVatReturn>
    {
        protected override string Text { get { return "VAT Return"; } }

        protected override void PreGet(CountryNetherlandsVatReturn o)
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
