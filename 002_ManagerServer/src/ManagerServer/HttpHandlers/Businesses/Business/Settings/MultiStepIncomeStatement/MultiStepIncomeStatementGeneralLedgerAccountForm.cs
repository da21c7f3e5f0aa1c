/*
 * Renders the edit form for where a general ledger account sits in a multi-step income statement:
 * its position, its name and the group it belongs to. Position and group are bound through
 * data-bind attributes, while the name is only displayed. The group dropdown lists the current
 * file's groups in position order.
 */
using Manager.Globalization;
using Manager.Model;
using HttpFramework;
using HttpFramework.Html;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.MultiStepIncomeStatement
{
    sealed class MultiStepIncomeStatementGeneralLedgerAccountForm : Form<GeneralLedgerAccount>
    {
        /// <summary>
        /// Set by the caller before rendering; it becomes the fixed value of the read-only name box
        /// rather than a bound field.
        /// </summary>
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
            using (Div())
            {
                using (Label()) Write(Strings.Position);
                // maxLength 1 allows one character, so a position such as "3" fits but "12" does
                // not.
                InputText(@class: "form-control input-sm", style: "width: 50px; text-align: center", maxLength: 1, dataBindValue: "value: Position");
            }

            using (Div())
            {
                using (Label()) Write(Strings.Name);

                using (Div(@class: "controls"))
                {
                    InputText(@class: "form-control input-sm", style: "width: 300px", readOnly: true, value: Name);
                }
            }

            using (Div())
            {
                using (Label()) Write(Strings.Group);

                using (Div(@class: "controls"))
                {
                    using (Select(style: "width: 200px", dataBindValue: "select2data: MultiStepIncomeStatementGroup"))
                    {
                        // The empty first option lets the account have no group selected.
                        Option();

                        // A null FileID becomes 0. Groups with a null Position sort as 0, so
                        // positions null, 2, 1 list as null, 1, 2, and ties keep their stored
                        // order.
                        foreach (MultiStepIncomeStatementGroup multiStepIncomeStatementGroup in Objects.Get<MultiStepIncomeStatementGroup>(FileID.GetValueOrDefault()).OrderBy(x => x.Position ?? 0).ToArray())
                            Option(value: multiStepIncomeStatementGroup.Key.ToString(), name: multiStepIncomeStatementGroup.Name);
                    }
                }
            }
        }
    }
}
