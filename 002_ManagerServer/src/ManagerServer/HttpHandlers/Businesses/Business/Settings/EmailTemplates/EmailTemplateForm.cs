namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.EmailTemplates
{
    using HttpFramework.Html;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;

    [Secured]
    internal sealed class EmailTemplateForm : Form<EmailTemplate>
    {
        protected override string Text
        {
            get { return Strings.EmailTemplate; }
        }

        protected override void InnerGet()
        {
            using (new Div("form-group"))
            {
                using (Label())
                {
                    Write(Strings.Subject);
                }

                InputText("form-control input-sm", style: "width: 600px", databind: "value: Subject");
            }

            using (new Div("form-group"))
            {
                using (Label())
                {
                    Write(Strings.Message_body);
                }

                Textarea("form-control input-sm", style: "width: 600px; height: 120px", databind: "value: Body", branched: true);
            }
        }

        protected override bool IsUpdateOnly
        {
            get { return true; }
        }        
    }
}
