namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.SalesQuoteTemplate
{
    using Manager.Globalization;

    // The sales quote template (deprecated settings item, shown while one is stored): the title and the number prefix
    // printed on quotes (SalesQuoteView).
    sealed class SalesQuoteTemplateForm : Form<Manager.Model.SalesQuoteTemplate>
    {
        protected override bool IsUpdateOnly
        {
            get { return true; }
        }

        // as the settings item names it (ManagerServer/Extensions/Settings.cs); no label in Strings
        protected override string Text
        {
            get { return "Sales Quote Template"; }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.QuoteTitle);
                InputText(@class: "form-control input-sm", style: "width: 200px", placeholder: Strings.Quote, dataBindValue: "value: Title");
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.QuoteNumberPrefix);
                InputText(@class: "form-control input-sm", style: "width: 100px; text-align: center", placeholder: "#", dataBindValue: "value: ReferenceNumberPrefix");
            }
        }
    }
}
