namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.PurchaseOrderTemplate
{
    using Manager.Globalization;

    // The prefix printed before a purchase order's number (deprecated setting: the settings list shows it only to
    // businesses that have it).
    sealed class PurchaseOrderTemplateForm : Form<Manager.Model.PurchaseOrderTemplate>
    {
        protected override bool IsUpdateOnly
        {
            get { return true; }
        }

        protected override string Text
        {
            get { return "Purchase Order Template"; }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.OrderNumberPrefix);
                InputText(@class: "form-control input-sm", style: "width: 100px; text-align: center", placeholder: "#", dataBindValue: "value: ReferenceNumberPrefix");
            }
        }
    }
}
