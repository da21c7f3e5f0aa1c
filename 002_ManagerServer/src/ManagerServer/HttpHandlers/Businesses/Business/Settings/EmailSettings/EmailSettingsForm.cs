/*
 * Renders the form for the business's EmailSettings object. It has a sender address, then a block
 * of SMTP server fields that shows only while UseCustomSmtpServer is checked. Inside that block,
 * username and password show only while RequiresAuthentication is also checked. Visibility is
 * driven on the page by the data-bind expressions, so no server round trip is needed to reveal the
 * nested fields.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.EmailSettings
{
    using Manager.Globalization;

    // How documents are e-mailed: the sender, and the business's own SMTP server (Email sends through it when set).
    sealed class EmailSettingsForm : Form<Manager.Model.EmailSettings>
    {
        protected override bool IsUpdateOnly
        {
            get { return true; }
        }

        protected override string Text
        {
            get { return Strings.EmailSettings; }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.From);
                // The placeholder is only a hint shown in an empty box; it is not submitted as the
                // From value.
                InputText(@class: "form-control input-sm", style: "width: 300px", placeholder: "no-reply@mailer.example", dataBindValue: "value: From");
            }

            using (Div(@class: "checkbox"))
            using (Label())
            {
                InputCheckbox(dataBindValue: "checked: UseCustomSmtpServer");
                Write(Strings.UseCustomSmtpServer);
            }

            // The visible binding only hides these inputs, so values typed into them earlier stay
            // in the bound model while the checkbox is off.
            using (Div(dataBindValue: "visible: UseCustomSmtpServer"))
            {
                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Strings.Host);
                    InputText(@class: "form-control input-sm", style: "width: 300px", dataBindValue: "value: Host");
                }

                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Strings.Port);
                    // Port is a plain text input; the 25 placeholder suggests the usual SMTP port
                    // but supplies no value when left empty.
                    InputText(@class: "form-control input-sm", style: "width: 80px", placeholder: "25", dataBindValue: "value: Port");
                }

                using (Div(@class: "checkbox"))
                using (Label())
                {
                    InputCheckbox(dataBindValue: "checked: SSL");
                    Write(Strings.UseSSL);
                }

                using (Div(@class: "checkbox"))
                using (Label())
                {
                    InputCheckbox(dataBindValue: "checked: RequiresAuthentication");
                    Write(Strings.SmtpServerRequiresAutentication);
                }

                // Nested inside the SMTP block, so the credentials show only when both checkboxes
                // are ticked.
                using (Div(dataBindValue: "visible: RequiresAuthentication"))
                {
                    using (Div(@class: "form-group"))
                    {
                        using (Label()) Write(Strings.Username);
                        InputText(@class: "form-control input-sm", style: "width: 300px", dataBindValue: "value: Username");
                    }

                    using (Div(@class: "form-group"))
                    {
                        using (Label()) Write(Strings.Password);
                        InputPassword(@class: "form-control input-sm", style: "width: 300px", attributes: System.Tuple.Create("bind", "value: Password"));
                    }
                }
            }
        }
    }
}
