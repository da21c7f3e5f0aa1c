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
            using (Div(css: "form-group"))
            {
                using (Label())
                {
                    Write(Manager.Globalization.Strings.BaseCurrency);
                }

                using (Div(css: "controls"))
                {
                    using (Select(style: "width: 300px", data: "select2data: Currency", placeholder: Manager.Globalization.Strings.Empty))
                    {
                        Option();

                        foreach (Currencies.InBuiltCurrency i in Currencies.Values)
                        {
                            Option(value: i.Key.ToString(), text: i.Code + " - " + i.Name);
                        }
                    }
                }
            }
        }
    }
}
