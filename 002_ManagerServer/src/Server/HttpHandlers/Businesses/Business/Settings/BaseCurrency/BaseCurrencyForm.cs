/*
 * Renders the update-only settings form for the business's base currency. The form has a single
 * dropdown bound to Currency that lists every built-in currency, with an empty entry first.
 */
using Manager.Model;
using Manager.Model.Master;
using Manager.Query;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.BaseCurrency
{
    sealed class BaseCurrencyForm : Form<Manager.Model.BaseCurrency>
    {
        protected override bool IsUpdateOnly => true;

        protected override string Text => Manager.Globalization.Strings.BaseCurrency;

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Manager.Globalization.Strings.BaseCurrency);
                }

                using (Div(@class: "controls"))
                {
                    using (Select(style: "width: 300px", dataBindValue: "select2data: Currency", placeholder: Manager.Globalization.Strings.Empty))
                    {
                        // The empty first option lets the select2 placeholder show and leaves "no
                        // currency" as a choice.
                        Option();

                        foreach (Manager.Model.Master.Currencies.InBuiltCurrency i in Manager.Model.Master.Currencies.Values)
                        {
                            // The option value is the currency key in string form, and the visible
                            // label joins the code and the name with " - ".
                            Option(value: i.Key.ToString(), name: i.Code + " - " + i.Name);
                        }
                    }
                }
            }
        }
    }
}
