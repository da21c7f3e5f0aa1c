/*
 * Shows and saves the business name. Get renders a panel with a text field filled from
 * GetBusinessName. For a Restricted user the field is read-only, a help note is added and the
 * submit button is left out. Post checks the user first, then parses the form and finds the
 * Business whose Key equals FileID in the Guid.Empty collection. It sets the new name, writes the
 * object back and redirects to Referrer.
 */
using Manager;
using Manager.Globalization;
using Manager.Model;
using ManagerServer.Extensions;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business
{
    internal sealed class BusinessNameForm : HtmlResource
    {
        /// <summary>
        /// Post copies this value into the redirect location after the name is saved.
        /// </summary>
        public string Referrer;

        /// <summary>
        /// Its one member matches the input named "Name" that Get renders, which is the field the
        /// posted form carries.
        /// </summary>
        public sealed class FormData
        {
            public string Name;
        }

        public override void Get()
        {
            using (new Template(this, Strings.Business_Name))
            using (Form())
            {
                using (Div(@class: "panel panel-default"))
                {
                    using (Div(@class: "panel-heading")) using (Span(@class: "header")) Write(Strings.Business_Name);

                    var user = this.GetCurrentUser();
                    // A null user is not treated as restricted, so the field stays editable; only
                    // the Restricted type locks it.
                    var readOnly = user != null && user.Type == Manager.Model.UserType.Restricted;

                    using (Div(@class: "panel-body", style: "background-color: #f9f9f9; padding: 30px; box-shadow: inset 0px 1px 0px #fff;"))
                    {
                        using (Div(@class: "form-group"))
                        {
                            using (Label()) Write(Strings.Business_Name);
                            InputText(@class: "form-control input-sm", style: "width: 400px", name: "Name", value: this.GetBusinessName(), readOnly: readOnly);
                            if (readOnly) using (P(@class: "help-block")) Write(Strings.OnlyAdminsCanRenameBusinessName);
                        }
                    }

                    // Hiding the button is not the only guard, because Post checks the user again
                    // on the server.
                    if (!readOnly)
                        using (Div(@class: "panel-footer", style: "padding: 15px 30px"))
                            InputSubmit(@class: "btn btn-primary", style: "font-weight: bold", value: Strings.Update);
                }
            }
        }

        public override void Post()
        {
            // This runs before anything is parsed, loaded or written.
            this.EnsureCurrentUserNotRestricted();

            FormData formData = HttpFramework.Serialization.Parse<FormData>(Request.Form);

            // Businesses are kept under Guid.Empty rather than under their own key. Single throws
            // if no business, or more than one, has a Key equal to FileID.
            Manager.Model.Business value = this.Objects.Get(Guid.Empty).OfType<Manager.Model.Business>().Single(x => x.Key == FileID);
            value.Name = formData.Name;

            // The whole modified object is written back under the same Guid.Empty key it was read
            // from.
            this.Objects.Put(Guid.Empty, value);

            Response.RedirectLocation = Referrer;
        }
    }
}
