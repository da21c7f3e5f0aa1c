/*
 * Lets the signed-in user view their name and username and set a new password. Get renders a form
 * with a read-only username and a password box. Post parses the submitted password, hashes it with
 * BCrypt and stores it, then redirects to the businesses list. The administrator account keeps its
 * hash in a separate file under the object store's base directory. Every other user's hash is
 * saved on its user object.
 */
using HttpFramework;
using Manager;
using Manager.Globalization;
using ManagerServer.Extensions;
using System;
using System.IO;

namespace ManagerServer.HttpHandlers.Profile
{
    internal sealed class ChangePasswordForm : HtmlResource
    {
        /// <summary>
        /// Only Password is bound from the posted form, so the read-only Username field is ignored
        /// on submit.
        /// </summary>
        public sealed class FormData
        {
            public string Password;
        }

        public override void Get()
        {
            using (new Template(this, Strings.User))
            {
                using (Div(style: "padding: 50px; margin-left: auto; margin-right: auto; width: 500px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc"))
                using (var form = Form(autocomplete: false))
                {
                    var user = this.GetCurrentUser();

                    using (var div = Div(@class: "page-header", style: "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;"))
                        using (div.H3(style: "margin: 0px"))
                            Write(user.Name);

                    using (var div = Div(@class: "form-group"))
                    {
                        using (var label = div.Label())
                            label.Write(Strings.Username);

                        div.InputText(value: user.Username, name: "Username", readOnly: true, autofocus: true, autocomplete: false);
                    }

                    using (var div = Div(@class: "form-group"))
                    {
                        using (var label = div.Label())
                            label.Write(Strings.Password);

                        div.InputPassword(@class: "form-control", id: "Password", placeholder: "************");
                    }

                    form.InputSubmit(@class: "btn btn-success", style: "font-weight: bold", value: Strings.Update);
                }
            }
        }

        public override void Post()
        {
            var formData = HttpFramework.Serialization.Parse<FormData>(Request.Form);

            var user = this.GetCurrentUser();

            // A blank or whitespace-only entry changes nothing, but the redirect below still runs.
            if (!String.IsNullOrWhiteSpace(formData.Password))
            {
                // The administrator's hash is written to a "password" file, which is overwritten
                // whole, instead of onto the user object.
                if (user.Key != Users.Users.Administrator)
                {
                    // BCrypt salts each hash, so the same password gives a different stored value
                    // every time.
                    user.Password = BCrypt.Net.BCrypt.HashPassword(formData.Password);
                    Objects.Put(Guid.Empty, user);
                }
                else
                    File.WriteAllText(Path.Combine(Objects.BaseDirectory, "password"), BCrypt.Net.BCrypt.HashPassword(formData.Password));
            }

            Response.RedirectLocation = new ManagerServer.HttpHandlers.Businesses.Businesses().ToUrl();
        }
    }
}
