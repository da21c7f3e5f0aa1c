/*
 * Renders the tracking code form: one labelled text input bound to Name, under the TrackingCode
 * heading.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.TrackingCodes
{
    using Manager.Globalization;
    using Manager.Model;

    sealed class TrackingCodeForm : Form<TrackingCode>
    {
        protected override string Text
        {
            get { return Strings.TrackingCode; }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Name);
                // Name is the only field, and TrackingCodes sorts by it.
                InputText(@class: "form-control input-sm", style: "width: 300px", dataBindValue: "value: Name");
            }
        }
    }
}
