using HttpFramework.Html;
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Model.Regional.UnitedKingdom;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CountryUnitedKingdomValueAddedTax
{
    sealed class VatReturnForm : Form<CountryUnitedKingdomVatReturn>
    {
        protected override string Text
        {
            get { return "VAT Return"; }
        }

        protected override void PreGet(CountryUnitedKingdomVatReturn o)
        {
            if (Key == null)
            {
                var minDate = Extensions.MinTransactionDate.GetMinTransactionDate(this);

                o.From = minDate;
                o.To = DateTimeWithTimeZone.Today;
            }
        }

        protected override void InnerGet()
        {
            using (Div(CssClass: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.From);
                }

                using (Div(CssClass: "controls"))
                {
                    InputDate("From");
                }
            }

            using (Div(CssClass: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.To);
                }

                using (Div(CssClass: "controls"))
                {
                    InputDate("To");
                }
            }

            using (Div(CssClass: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Accounting_Method);
                }

                using (Div(CssClass: "controls"))
                {
                    using (Select(Data: "select2value: AccountingBasis"))
                    {
                        Option(value: AccountingBasis.Accrual.ToString(), Contents: Strings.Accrual_basis);
                        Option(value: AccountingBasis.Cash.ToString(), Contents: Strings.Cash_basis);
                    }
                }
            }

            using (Div(CssClass: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Description);
                }

                InputText(CssClass: "form-control input-sm", Style: "width: 300px", Placeholder: Strings.Optional, Data: "value: Description");
            }
        }
    }
}
