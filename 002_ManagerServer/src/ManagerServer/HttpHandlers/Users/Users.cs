/*
 * Lists every stored user except the two built-in ones, sorted by name, in a table whose columns
 * depend on whether the viewer is an administrator. For administrators it adds a new-user button,
 * an Edit link per row to UserForm, links from each business to UserPermissionForm and an
 * impersonate link. Each link to UserForm carries ToReferrer(), so saving there returns here. The
 * page carries no Roled attribute, so this administrator flag alone decides which of these
 * controls appear.
 */
namespace ManagerServer.HttpHandlers.Users
{
    using System;
    using System.Linq;
    using System.Net;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;

    // The users of this installation; an administrator adds and edits them, sets a restricted user's permissions in each
    // of their businesses and impersonates them.
    internal sealed class Users : HtmlResource
    {
        // keys of the built-in users
        public static readonly Guid Administrator = new Guid("5a8e6e52-2f7c-4d6b-9a51-3a0f8c7b2d10");

        public static readonly Guid Support = new Guid("c3d1f0a4-8b2e-4e57-9f6a-71b5e2d9a804");

        public override void Get()
        {
            // Read once and reused for the button, the header and every row, so header cells and
            // row cells stay in step.
            var administrator = this.IsAdministrator();
            var current = this.GetCurrentUser();
            // Indexed by key to drop stale business keys and look up names; ToDictionary throws if
            // two businesses share a key.
            var businesses = Objects.Get(Guid.Empty).OfType<Business>().ToDictionary(x => x.Key);

            using (new Template(this, Strings.Users))
            using (Div(style: "margin: 0 auto; width: 800px"))
            {
                if (administrator)
                    using (Div(style: "margin-bottom: 10px"))
                    using (A(new UserForm { Referrer = ToReferrer() }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold"))
                        Write(Strings.NewUser);

                using (Table(@class: "table", style: "background-color: #fff; border: 1px solid #ccc"))
                {
                    using (Tr())
                    {
                        // Empty 1px header cells stand over the Edit and Impersonate columns, so a
                        // non-administrator sees four columns and an administrator six.
                        if (administrator)
                            using (Th(style: "width: 1px")) { }
                        using (Th())
                            Write(Strings.Name);
                        using (Th())
                            Write(Strings.Username);
                        using (Th())
                            Write(Strings.Role);
                        using (Th())
                            Write(Strings.UserPermissions);
                        if (administrator)
                            using (Th(style: "width: 1px")) { }
                    }

                    // Both built-in users are left out, so they can be neither edited nor
                    // impersonated from here.
                    foreach (var user in Objects.Get(Guid.Empty).OfType<User>().Where(x => x.Key != Administrator && x.Key != Support).OrderBy(x => x.Name))
                        using (Tr())
                        {
                            if (administrator)
                                using (Td())
                                using (A(new UserForm { Key = user.Key, Referrer = ToReferrer() }.ToUrl(), @class: "btn-xs btn-default btn"))
                                    Write(Strings.Edit);
                            using (Td())
                                Write(WebUtility.HtmlEncode(user.Name ?? ""));
                            using (Td())
                                Write(WebUtility.HtmlEncode(user.Username ?? ""));
                            using (Td())
                                Write(user.Type == UserType.Administrator ? Strings.Administrator : Strings.RestrictedUser);
                            // Only restricted users list businesses; an administrator's cell stays
                            // empty. Keys of businesses no longer stored are skipped: a user
                            // holding keys A and X, with only A stored, shows A alone.
                            using (Td())
                                if (user.Type == UserType.Restricted)
                                    foreach (var business in (user.Businesses ?? new Guid[0]).Where(businesses.ContainsKey))
                                        using (Div())
                                        {
                                            // Each name opens that user's permissions in that
                                            // business; non-administrators get plain text.
                                            if (administrator)
                                                using (A(new UserPermissionForm { BusinessID = business, UserID = user.Key }.ToUrl()))
                                                    Write(WebUtility.HtmlEncode(businesses[business].Name ?? ""));
                                            else
                                                Write(WebUtility.HtmlEncode(businesses[business].Name ?? ""));
                                        }
                            if (administrator)
                                using (Td())
                                    if (current != null && user.Key != current.Key)
                                        using (A(new Impersonate { User = user.Key }.ToUrl(), @class: "btn-xs btn-default btn"))
                                            Write("Impersonate");
                        }
                }
            }
        }
    }
}
