/*
 * Renders and saves one user for an administrator. Get looks the user up by Key among the objects
 * stored under Guid.Empty, or starts from a blank restricted user, and prefills a POST form aimed
 * at this same resource. Post parses that form into FormData, overwrites the stored user's fields,
 * writes the user back under Guid.Empty and redirects. Key and Referrer reach Post through the URL
 * the form posts to, ToUrl() of this instance.
 */
namespace ManagerServer.HttpHandlers.Users
{
    using System;
    using System.Linq;
    using System.Net;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;

    // A user: name, username, password (kept as its BCrypt hash, as Login checks it; left empty it stays as it was),
    // role, and the businesses a restricted user may open.
    [Roled(RoleNames.Administrator)]
    internal sealed class UserForm : HtmlResource
    {
        /// <summary>
        /// Null means a new user: no stored user matches a null Key, so Get shows blanks and Post
        /// mints a fresh key. A Key that matches nothing behaves the same way, except that the
        /// button reads Update.
        /// </summary>
        public Guid? Key;
        /// <summary>
        /// Key of the page to return to after saving; null falls back to the user list.
        /// </summary>
        public Guid? Referrer;

        /// <summary>
        /// Filled from the posted fields by name; Businesses comes from the indexed checkbox names
        /// Businesses[0], Businesses[1] and so on.
        /// </summary>
        public sealed class FormData
        {
            public string Name;
            public string Username;
            public string Password;
            public UserType Type;
            public Guid[] Businesses;
        }

        public override void Get()
        {
            // SingleOrDefault throws if two stored users share the key. A new user starts as
            // Restricted, so that option is preselected below.
            var user = Objects.Get(Guid.Empty).OfType<User>().SingleOrDefault(x => x.Key == Key) ?? new User { Type = UserType.Restricted };
            var businesses = user.Businesses ?? new Guid[0];

            using (new Template(this, Strings.User))
            using (Div(style: "padding: 50px; margin-left: auto; margin-right: auto; width: 600px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc"))
            using (Form(ToUrl(), method: "POST"))
            {
                foreach (var field in new[] { Tuple.Create(Strings.Name, "Name", user.Name), Tuple.Create(Strings.Username, "Username", user.Username) })
                    using (Div(@class: "form-group"))
                    {
                        using (Label()) Write(field.Item1);
                        InputText(@class: "form-control input-sm", style: "width: 300px", name: field.Item2, value: field.Item3);
                    }

                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Strings.Password);
                    // Rendered without a value, so the stored hash never reaches the page and an
                    // untouched field posts empty.
                    InputPassword(@class: "form-control input-sm", style: "width: 300px", name: "Password");
                }

                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Strings.Role);
                    using (Select(@class: "form-control input-sm", style: "width: 300px", name: "Type"))
                    {
                        // Option values are the enum member names, which Post parses back into
                        // FormData.Type.
                        Option(value: UserType.Restricted.ToString(), selected: user.Type == UserType.Restricted, name: Strings.RestrictedUser);
                        Option(value: UserType.Administrator.ToString(), selected: user.Type == UserType.Administrator, name: Strings.Administrator);
                    }
                }

                using (Div(@class: "form-group"))
                {
                    using (Label()) Write(Strings.Businesses);
                    var i = 0;
                    foreach (var business in Objects.Get(Guid.Empty).OfType<Business>().OrderBy(x => x.Name))
                        using (Div(@class: "checkbox"))
                        using (Label())
                        {
                            // i counts every listed business, checked or not: with businesses A, B
                            // and C sorted by name, C gets Businesses[2]. Browsers submit only
                            // checked boxes.
                            InputCheckbox(name: "Businesses[" + i++ + "]", value: business.Key.ToString(), @checked: businesses.Contains(business.Key));
                            Write(WebUtility.HtmlEncode(business.Name ?? ""));
                        }
                }

                InputSubmit(@class: "btn btn-primary", style: "font-weight: bold", value: Key.HasValue ? Strings.Update : Strings.Create);
            }
        }

        public override void Post()
        {
            var form = HttpFramework.Serialization.Parse<FormData>(Request.Form);
            // A null or unknown Key gives a new user under Guid.NewGuid(), not under Key.
            var user = Objects.Get(Guid.Empty).OfType<User>().SingleOrDefault(x => x.Key == Key) ?? new User { Key = Guid.NewGuid() };
            user.Name = form.Name;
            user.Username = form.Username;
            user.Type = form.Type;
            // With no box checked, Businesses is null after parsing; an empty array is stored
            // instead, which Get and Users also read as no businesses.
            user.Businesses = form.Businesses ?? new Guid[0];
            // An empty password keeps the old hash; for a new user, Password then stays unset.
            if (!string.IsNullOrEmpty(form.Password))
                user.Password = BCrypt.Net.BCrypt.HashPassword(form.Password);
            // Stores the user under Guid.Empty, the same place Get and Users read it from.
            Objects.Put(Guid.Empty, user);

            // With no Referrer, UrlFromGuid gets Guid.Empty; if the URL comes back empty, the user
            // list is the target.
            Response.RedirectLocation = HttpHandler.UrlFromGuid(Referrer ?? Guid.Empty).IfEmptyReplaceWith(new Users().ToUrl());
        }
    }
}
