/*
 * Renders the body of the capital subaccount form: one labelled text input whose data-bind
 * expression ties it to the subaccount's Name, under the heading Text returns.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.CapitalSubaccounts
{
    using Manager.Globalization;
    using Manager.Model;

    // A capital subaccount (drawings, contributions...): its name.
    sealed class CapitalSubaccountForm : Form<CapitalSubaccount>
    {
        protected override string Text
        {
            get { return Strings.SubAccount; }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Name);
                // Only the data-bind expression links this input to Name; no other field is shown.
                InputText(@class: "form-control input-sm", style: "width: 300px", dataBindValue: "value: Name");
            }
        }
    }
}
