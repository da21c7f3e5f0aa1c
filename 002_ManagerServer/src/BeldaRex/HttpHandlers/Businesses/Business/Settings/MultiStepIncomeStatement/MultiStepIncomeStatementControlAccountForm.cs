using System.Linq;
using System.Web;
using Manager.Globalization;
using FluentValidation;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.MultiStepIncomeStatement
{
    internal sealed class MultiStepIncomeStatementControlAccountForm : Form<global::Manager.Model.ControlAccount>
    {
        public string Name;

        protected override string Text
        {
            get
            {
                return Strings.Account;
            }
        }

        protected override bool IsUpdateOnly
        {
            get
            {
                return true;
            }
        }

        protected override void InnerGet()
        {
            using (Div(cssClass: "form-group"))
            {
                using (Label())
                    Write(Strings.Position);

                InputText(cssClass: "form-control input-sm", style: "width: 50px; text-align: center", attribute: "value: Position", placeholder: "0");
            }

            using (Div(cssClass: "form-group"))
            {
                using (Label())
                    Write(Strings.Name);
                using (Div(cssClass: "controls"))
                    InputText(cssClass: "form-control input-sm", style: "width: 300px", value: Name, disabled: true);
            }

            using (Div(cssClass: "form-group"))
            {
                using (Label())
                    Write(Strings.Group);
                using (Div(cssClass: "controls"))
                    using (var select = Select(cssClass: null, style: "width: 200px", attribute: "select2data: MultiStepIncomeStatementGroup"))
                    {
                        Option();
                        foreach (var o in Objects.Get(FileID.Value).OfType<global::Manager.Model.MultiStepIncomeStatementGroup>().OrderBy(x => x.Position ?? 0).ToArray())
                            Option(value: o.Key.ToString(), title: o.Name);
                    }
            }
        }
    }
}
