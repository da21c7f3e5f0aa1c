using System.Linq;
using HttpFramework;
using HttpFramework.Html;
using Manager.Globalization;
using Manager.Model;
using Manager.Objects;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.MultiStepIncomeStatement
{
    sealed class MultiStepIncomeStatementGroupForm : Form<MultiStepIncomeStatementGroup>
    {
        protected override string Text
        {
            get
            {
                return Strings.Group;
            }
        }

        protected override void InnerGet()
        {
            using (Div())
            {
                using (Label()) Write(Strings.Position);
                InputText(cssClass: "form-control input-sm", style: "width: 50px; text-align: center", maxLength: 1, bind: "value: Position");
            }

            using (Div())
            {
                using (Label()) Write(Strings.Name);

                using (Div(cssClass: "input-group"))
                {
                    using (Span(cssClass: "input-group-addon", style: "font-size: 12px", show: "visible: IsExpense"))
                        Write("Less:");

                    InputText(cssClass: "form-control input-sm", style: "width: 400px", bind: "value: Name");
                }
            }

            using (Div())
            using (Label(cssClass: "checkbox", style: "margin-bottom: 0px; min-height: none"))
            {
                InputCheckbox(style: "margin-top: 2px", bind: "checked: IsExpense");
                Write(Strings.Expenses);
            }

            using (Div())
            {
                using (Label()) Write(Strings.Total);

                using (Div(cssClass: "controls"))
                {
                    using (Select(style: "width: 200px", bind: "select2data: MultiStepIncomeStatementTotal"))
                    {
                        Option();

                        foreach (MultiStepIncomeStatementTotal multiStepIncomeStatementTotal in Objects.Get<MultiStepIncomeStatementTotal>(FileID.GetValueOrDefault()).OrderBy(x => x.Position ?? 0).ToArray())
                            Option(value: multiStepIncomeStatementTotal.Key.ToString(), text: multiStepIncomeStatementTotal.Name);
                    }
                }
            }
        }
    }
}
