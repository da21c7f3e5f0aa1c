/*
 * Serves the login page and checks the credentials posted from it. Get sends a user who is already
 * signed in to the businesses list; otherwise it draws the form, filling in the username from the
 * user key that begins the session cookie. Post tries three kinds of account in turn: the support
 * account, checked remotely and only in the Cloud edition; the built-in administrator, checked
 * against a BCrypt hash stored in a "password" file; and the stored users, matched by username and
 * BCrypt hash. A successful login saves the user under Guid.Empty with a new random session value
 * and sets a one-year "session" cookie made of the user key and that session, both in short-string
 * form. A failed login redraws the form with an error message.
 */
using Manager.Globalization;
using Manager.Model;
using ManagerServer.Extensions;
using System;
using System.IO;
using System.Linq;

namespace ManagerServer.HttpHandlers
{
    internal sealed class Login : HtmlResource
    {
        public sealed class FormData
        {
            /// <summary>
            /// Filled by name from the posted form fields "Username" and "Password".
            /// </summary>
            public string Username;
            public string Password;
        }

        public override void Get()
        {
            if (this.GetCurrentUser() != null)
            {
                this.Response.RedirectLocation = new Businesses.Businesses().ToUrl();
                return;
            }
            else
            {
                string username = null;

                var cookie = Request.Cookies["session"];

                if (cookie != null && !string.IsNullOrWhiteSpace(cookie.Value))
                {
                    // The first 22 characters of the cookie are the user key in short-string form,
                    // which is how Post and Logout write the cookie; they are used only to fill in
                    // the username.
                    var userKey = cookie.Value.Substring(0, 22).FromShortString();

                    var user = this.Objects.Get(Guid.Empty).OfType<User>().SingleOrDefault(x => x.Key == userKey);

                    if (user != null)
                    {
                        username = user.Username;
                    }
                }

                Get(username, error: false);
            }
        }

        private void Get(string username, bool error)
        {
            using (new Template(this, Strings.Login))
            {
                using (Div(style: "margin-top: 50px; padding: 50px; margin-left: auto; margin-right: auto; width: 500px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc"))
                {
                    using (Form())
                    {
                        // A logo.png in the application's base directory replaces the text heading
                        // with the logo image.
                        if (File.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "logo.png")))
                        {
                            using (Div(style: "text-align: center; margin-bottom: 20px; padding-bottom: 20px"))
                            {
                                Img(src: new Preferences.Logo().ToUrl(), style: "max-width: 100%");
                            }
                        }
                        else
                        {
                            using (Div(@class: "page-header", style: "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;"))
                            {
                                using (H3(style: "margin: 0px"))
                                {
                                    Write(Strings.Login);
                                }
                            }
                        }

                        // True when any user exists besides the built-in Administrator and Support
                        // keys; with none, only the administrator can log in.
                        var users = this.Objects.Get(Guid.Empty).OfType<User>().Any(x => x.Key != Users.Users.Administrator && x.Key != Users.Users.Support);

                        if (!users)
                        {
                            username = "administrator";
                        }

                        using (Div(@class: "form-group"))
                        {
                            using (Label())
                            {
                                Write(Strings.Username);
                            }

                            if (users)
                            {
                                InputText(@class: "form-control", readOnly: false, name: "Username", value: username, placeholder: null, tabIndex: 1, required: true);
                            }
                            else
                            {
                                // The visible read-only field has no name, so it is not posted;
                                // the hidden field below carries "administrator" as the Username
                                // value.
                                InputText(@class: "form-control", readOnly: true, name: null, value: username, placeholder: null, tabIndex: 1, required: false);

                                InputHidden(name: "Username", value: username);
                            }
                        }
                        using (Div(@class: "form-group"))
                        {
                            using (A(href: new ResetPassword().ToUrl(), style: "float: right; font-size: 11px"))
                            {
                                Write("Forgot your password?");
                            }

                            using (Label())
                            {
                                Write(Strings.Password);
                            }

                            // The cursor starts in the password field when the username is already
                            // filled in.
                            InputPassword(@class: "form-control", name: "Password", tabIndex: 2, autofocus: !string.IsNullOrWhiteSpace(username));
                        }
                        using (Div(@class: "form-group", style: "margin-top: 20px"))
                        {
                            InputSubmit(@class: "btn btn-primary", style: "font-weight: bold", tabIndex: 3, value: Strings.Login);
                        }

                        if (error)
                        {
                            using (Div(style: "color: red; font-weight: bold"))
                            {
                                Write(Strings.InvalidUsernameOrPassword);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads the administrator's BCrypt hash from a "password" file in the objects' base
        /// directory; if the file is missing or blank, only a blank password is accepted.
        /// </summary>
        private bool VerifyAdministratorPassword(string password)
        {
            var path = Path.Combine(this.Objects.BaseDirectory, "password");

            string password2 = null;

            if (File.Exists(path))
            {
                password2 = File.ReadAllText(path);
            }

            if (!string.IsNullOrWhiteSpace(password2))
            {
                try
                {
                    if (BCrypt.Net.BCrypt.Verify(password, password2))
                    {
                        return true;
                    }
                }
                catch (BCrypt.Net.SaltParseException)
                {
                    return false;
                }
            }
            else if (string.IsNullOrWhiteSpace(password))
            {
                return true;
            }

            return false;
        }

        public override void Post()
        {
            var form = HttpFramework.Serialization.Parse<FormData>(Request.Form);

            // A blank username redraws the form with the error.
            if (string.IsNullOrWhiteSpace(form.Username))
            {
                Get(form.Username, error: true);

                return;
            }

            // Support login is tried only in the Cloud edition; if the remote check fails, control
            // falls through to the checks below rather than returning.
            if (((HttpApplication)this.Application).Edition == Edition.Cloud && form.Username == "support")
            {
                var c = new MyManager.Client();

                var response = c.VerifyPassword(new MyManager.VerifyPasswordRequest()
                {
                    Password = form.Password,
                });


                if (response.OK)
                {
                    var support = new User()
                    {
                        Key = Users.Users.Support,
                        Name = "Support",
                        Session = Guid.NewGuid().ToShortString(),
                        Type = UserType.Administrator,
                        Username = "manager",
                    };

                    // The record is saved in the Guid.Empty collection, where Get and the user
                    // lookups below read users.
                    this.Objects.Put(Guid.Empty, support);

                    Response.Cookies.Add(new System.Net.Cookie()
                    {
                        Name = "session",
                        Value = support.Key.ToShortString() + support.Session,
                        Expires = DateTime.UtcNow.AddYears(1),
                    });

                    Response.RedirectLocation = new Businesses.Businesses().ToUrl();

                    return;
                }
            }

            // Runs before the blank-password check, so when no administrator hash is stored,
            // "administrator" with an empty password logs in.
            if (form.Username == "administrator" && VerifyAdministratorPassword(form.Password))
            {
                var administrator = new User()
                {
                    Key = Users.Users.Administrator,
                    Name = "Administrator",
                    Session = Guid.NewGuid().ToShortString(),
                    Type = UserType.Administrator,
                    Username = "administrator",
                };

                this.Objects.Put(Guid.Empty, administrator);

                Response.Cookies.Add(new System.Net.Cookie()
                {
                    Name = "session",
                    Value = administrator.Key.ToShortString() + administrator.Session,
                    Expires = DateTime.UtcNow.AddYears(1),
                });

                Response.RedirectLocation = new Businesses.Businesses().ToUrl();

                return;
            }
            else if (string.IsNullOrWhiteSpace(form.Password))
            {
                Get(form.Username, error: true);

                return;
            }
            else
            {
                // Skips the built-in accounts and users with no username, and compares usernames
                // case-insensitively; if several match, the first one wins.
                var user = this.Objects.Get(Guid.Empty).OfType<User>().Where(x => x.Key != Users.Users.Support && x.Key != Users.Users.Administrator).Where(x => !string.IsNullOrWhiteSpace(x.Username)).FirstOrDefault(x => x.Username.ToLowerInvariant() == form.Username.ToLowerInvariant());

                if (user == null)
                {
                    Get(form.Username, error: true);
                }
                else
                {
                    // A user with no stored password hash cannot log in.
                    if (string.IsNullOrWhiteSpace(user.Password))
                    {
                        Get(form.Username, error: true);
                    }
                    else
                    {
                        if (!BCrypt.Net.BCrypt.Verify(form.Password, user.Password))
                        {
                            Get(form.Username, error: true);

                            return;
                        }

                        // Each login stores a new session value, and the cookie below carries it.
                        user.Session = Guid.NewGuid().ToShortString();

                        this.Objects.Put(Guid.Empty, user);

                        Response.Cookies.Add(new System.Net.Cookie()
                        {
                            Name = "session",
                            Value = user.Key.ToShortString() + user.Session,
                            Expires = DateTime.UtcNow.AddYears(1),
                        });

                        Response.RedirectLocation = new Businesses.Businesses().ToUrl();
                    }
                }
            }
        }
    }
}
