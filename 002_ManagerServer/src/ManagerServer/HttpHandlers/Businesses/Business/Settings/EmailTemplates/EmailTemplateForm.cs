/*
 * Renders the edit form for one email template: a subject text box and a message body text area,
 * each tied by its data-bind string to the matching EmailTemplate property. The EmailTemplates
 * list opens it with the file, key and referrer already set.
 */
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
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Subject);
                }

                InputText(@class: "form-control input-sm", style: "width: 600px", dataBindValue: "value: Subject");
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Message_body);
                }

                Textarea(@class: "form-control input-sm", style: "width: 600px; height: 120px", dataBindValue: "value: Body");
            }
        }

        /// <summary>
        /// Always true: each template is edited under a fixed type key supplied by the
        /// EmailTemplates list.
        /// </summary>
        protected override bool IsUpdateOnly
        {
            get { return true; }
        }        
    }
}
