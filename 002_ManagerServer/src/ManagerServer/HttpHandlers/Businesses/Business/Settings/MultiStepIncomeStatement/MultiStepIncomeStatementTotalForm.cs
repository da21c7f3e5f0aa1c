/*
 * Renders the edit form for a multi-step income statement total under the localized Total heading.
 * It has a narrow centred position box and a wider name box, each bound by property name to the
 * client-side view model through dataBindValue.
 */
using System.Web;
using Manager.Globalization;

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
            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Position);

                // The placeholder shows 0 while Position is empty.
                InputText(@class: "form-control input-sm", style: "width: 50px; text-align: center", dataBindValue: "value: Position", placeholder: "0");
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Name);

                InputText(@class: "form-control input-sm", style: "width: 400px", dataBindValue: "value: Name");
            }
        }
    }
}
