/*
 * Lets an administrator act as another user. It gives the target a fresh session token, saves it,
 * and sets a one-year "session" cookie carrying the target's key and session followed by the
 * administrator's key and session. It then redirects to the businesses list, while
 * non-administrators are sent back to the users list.
 */
using HttpFramework;
using Manager.Model;
using ManagerServer.Extensions;
using System;
using System.Linq;
using System.Net;

namespace ManagerServer.HttpHandlers.Users
{
    internal sealed class Impersonate : HtmlResource
    {
        public Guid User;

        public override void Get()
        {
            var currentUser = this.GetCurrentUser();

            if (currentUser.Type != UserType.Administrator)
            {
                Response.RedirectLocation = new Users().ToUrl();
                return;
            }

            // Single throws if no stored user, or more than one, has the requested key.
            var impersonateUser = Objects.Get(Guid.Empty).OfType<Manager.Model.User>().Single(x => x.Key == User);

            impersonateUser.Session = Guid.NewGuid().ToShortString();

            Objects.Put(Guid.Empty, impersonateUser);

            Response.Cookies.Add(new Cookie()
            {
                Name = "session",
                Value = impersonateUser.Key.ToShortString() + impersonateUser.Session + currentUser.Key.ToShortString() + currentUser.Session,
                Expires = DateTime.UtcNow.AddYears(1)
            });

            Response.RedirectLocation = new ManagerServer.HttpHandlers.Businesses.Businesses().ToUrl();
        }
    }
}
