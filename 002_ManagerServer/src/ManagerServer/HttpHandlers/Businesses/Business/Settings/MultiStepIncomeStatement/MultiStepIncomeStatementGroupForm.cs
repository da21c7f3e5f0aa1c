/*
 * Renders the edit form for a multi-step income statement group: position, name, an expenses
 * checkbox and the total the group rolls into. Each input is bound by a data-bind attribute to the
 * matching property. The name box shows a "Less:" prefix only while the group is marked as an
 * expense. The total dropdown offers the current file's totals in position order.
 */
using System.Linq;
using HttpFramework;
using HttpFramework.Html;
using Manager.Globalization;
using Manager.Model;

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
                // maxLength 1 limits the position to a single character, such as "2".
                InputText(@class: "form-control input-sm", style: "width: 50px; text-align: center", maxLength: 1, dataBindValue: "value: Position");
            }

            using (Div())
            {
                using (Label()) Write(Strings.Name);

                using (Div(@class: "input-group"))
                {
                    // Shown only while IsExpense is true, so ticking the Expenses checkbox below
                    // displays "Less:" before the name.
                    using (Span(@class: "input-group-addon", style: "font-size: 12px", dataBindValue: "visible: IsExpense"))
                        Write("Less:");

                    InputText(@class: "form-control input-sm", style: "width: 400px", dataBindValue: "value: Name");
                }
            }

            using (Div())
            using (Label(@class: "checkbox", style: "margin-bottom: 0px; min-height: none"))
            {
                // Binding IsExpense here also controls the "Less:" prefix on the name.
                InputCheckbox(style: "margin-top: 2px", dataBindValue: "checked: IsExpense");
                Write(Strings.Expenses);
            }

            using (Div())
            {
                using (Label()) Write(Strings.Total);

                using (Div(@class: "controls"))
                {
                    using (Select(style: "width: 200px", dataBindValue: "select2data: MultiStepIncomeStatementTotal"))
                    {
                        // The blank first option leaves the group without a total.
                        Option();

                        // A null FileID becomes 0. Totals with a null Position sort as 0, e.g.
                        // null, 3, 1 lists as null, 1, 3.
                        foreach (MultiStepIncomeStatementTotal multiStepIncomeStatementTotal in Objects.Get<MultiStepIncomeStatementTotal>(FileID.GetValueOrDefault()).OrderBy(x => x.Position ?? 0).ToArray())
                            Option(value: multiStepIncomeStatementTotal.Key.ToString(), name: multiStepIncomeStatementTotal.Name);
                    }
                }
            }
        }
    }
}
