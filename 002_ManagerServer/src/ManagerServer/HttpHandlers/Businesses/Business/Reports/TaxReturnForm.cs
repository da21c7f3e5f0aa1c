/*
 * Renders the shared body of a tax return form: From and To date inputs, an accounting method
 * select and a description box. The inputs bind to the edited object's From, To, AccountingBasis
 * and Description by those names. The subclass's T is expected to carry them.
 */
using HttpFramework.Html;
using Strings = Manager.Globalization.Strings;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports
{
    // What the forms of the tax returns share: the period, the accounting method and a description.
    internal abstract class TaxReturnForm<T> : Form<T> where T : Manager.Model.Object, new()
    {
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
                // The description input sits directly in its form group, with no controls div. Its
                // placeholder marks it optional, and nothing here requires a value.
                InputText(null, "form-control input-sm", null, "width: 300px", null, null, false, Strings.Optional, "value: Description");
            }
        }
    }
}
