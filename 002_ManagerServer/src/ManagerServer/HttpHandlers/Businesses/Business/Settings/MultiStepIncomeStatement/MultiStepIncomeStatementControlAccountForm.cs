/*
 * Renders the edit form for where a control account sits in the multi-step income statement. It
 * shows a bound position box, the account name from the Name field as a read-only box, and a
 * picker of the business's statement groups. Text supplies the heading, and IsUpdateOnly returning
 * true tells the base Form this record is only edited.
 */
using System.Linq;
using System.Web;
using Manager.Globalization;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.MultiStepIncomeStatement
{
    internal sealed class MultiStepIncomeStatementControlAccountForm : Form<global::Manager.Model.ControlAccount>
    {
        /// <summary>
        /// Set by whoever builds the form and written into the disabled name box, so the name is
        /// shown but not bound to the view model.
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
            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Position);

                InputText(@class: "form-control input-sm", style: "width: 50px; text-align: center", dataBindValue: "value: Position", placeholder: "0");
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Name);
                using (Div(@class: "controls"))
                    InputText(@class: "form-control input-sm", style: "width: 300px", value: Name, disabled: true);
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Group);
                using (Div(@class: "controls"))
                    using (var select = Select(@class: null, style: "width: 200px", dataBindValue: "select2data: MultiStepIncomeStatementGroup"))
                    {
                        // The empty first option lets the group stay unset until one is picked.
                        Option();
                        // Groups sort by Position with null counted as 0, so positions 2, null and
                        // -1 list as -1, null, 2. Each option uses the group key as its value and
                        // the name as its title.
                        foreach (var o in Objects.Get(FileID.Value).OfType<global::Manager.Model.MultiStepIncomeStatementGroup>().OrderBy(x => x.Position ?? 0).ToArray())
                            Option(value: o.Key.ToString(), title: o.Name);
                    }
            }
        }
    }
}
