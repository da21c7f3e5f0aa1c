namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.WindowFacedEnvelope
{
    // Where the customer's address sits on a printed document, for window-faced envelopes (deprecated setting: the
    // settings list shows it only to businesses that have it).
    sealed class WindowFacedEnvelopeForm : Form<Manager.Model.WindowFacedEnvelope>
    {
        protected override bool IsUpdateOnly
        {
            get { return true; }
        }

        protected override string Text
        {
            get { return "Window Faced Envelope"; }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label()) Write("Customer address vertical padding");
                InputText(@class: "form-control input-sm", style: "width: 80px; text-align: right", dataBindValue: "value: CustomerAddressVerticalPadding");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write("Customer address horizontal padding");
                InputText(@class: "form-control input-sm", style: "width: 80px; text-align: right", dataBindValue: "value: CustomerAddressHorizontalPadding");
            }
        }
    }
}
