using System.Web;
using Manager.Globalization;
using FluentValidation;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.MultiStepIncomeStatement
{
    internal sealed class MultiStepIncomeStatementTotalForm : Form<global::Manager.Model.MultiStepIncomeStatementTotal>
    {
        protected override string Text
        {
            get
            {
                return Strings.Total;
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

                InputText(cssClass: "form-control input-sm", style: "width: 400px", attribute: "value: Name");
            }
        }
    }
}
