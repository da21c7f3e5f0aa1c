/*
 * Builds the create/edit form for a UK VAT return record. PreGet seeds the period only when a new
 * record is being created. InnerGet then renders the inputs, tied by name or data-bind to From,
 * To, AccountingBasis and Description.
 */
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

        /// <summary>
        /// A null Key means a new record. From then defaults to the earliest transaction date found
        /// by the helper, and To defaults to today. An existing record keeps its stored dates
        /// untouched.
        /// </summary>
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
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.From);
                }

                using (Div(@class: "controls"))
                {
                    InputDate("From");
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.To);
                }

                using (Div(@class: "controls"))
                {
                    InputDate("To");
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Accounting_Method);
                }

                using (Div(@class: "controls"))
                {
                    // The select2value binding links the chosen option to AccountingBasis. Option
                    // values are the enum member names from ToString, such as "Accrual" or "Cash",
                    // so renaming those enum members changes the values this select produces.
                    using (Select(dataBindValue: "select2value: AccountingBasis"))
                    {
                        Option(value: AccountingBasis.Accrual.ToString(), name: Strings.Accrual_basis);
                        Option(value: AccountingBasis.Cash.ToString(), name: Strings.Cash_basis);
                    }
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Description);
                }

                InputText(@class: "form-control input-sm", style: "width: 300px", placeholder: Strings.Optional, dataBindValue: "value: Description");
            }
        }
    }
}
