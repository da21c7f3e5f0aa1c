/*
 * Handles logout by rewriting the "session" cookie from its length and then redirecting. An
 * 88-character cookie holds two 44-character key-and-session pairs; the first pair is dropped, the
 * second becomes the session, and the browser goes back to the users list. A cookie of at least 22
 * characters keeps its user key with a new random session, so the login page can still fill in the
 * username. A shorter cookie is expired. Every case except the first ends at the login page.
 */
using System;
using System.Net;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers
{
    internal sealed class Logout : HtmlResource
    {
        public override void Get()
        {
            var cookie = Request.Cookies["session"];

            if (cookie != null && !string.IsNullOrWhiteSpace(cookie.Value))
            {
                if (cookie.Value.Length == 88)
                {
                    Response.Cookies.Add(new Cookie()
                    {
                        Name = "session",
                        Value = cookie.Value.Substring(44, 44),
                        Expires = DateTime.UtcNow.AddYears(1),
                    });

                    Response.RedirectLocation = new Users.Users().ToUrl();

                    return;
                }
                else if (cookie.Value.Length >= 22)
                {
                    Response.Cookies.Add(new Cookie()
                    {
                        Name = "session",
                        Value = cookie.Value.Substring(0, 22) + Guid.NewGuid().ToShortString(),
                        Expires = DateTime.UtcNow.AddYears(1),
                    });
                }
                else
                {
                    Response.Cookies.Add(new Cookie()
                    {
                        Name = "session",
                        Value = null,
                        Expires = DateTime.UtcNow.AddYears(-1),
                    });
                }
            }

            Response.RedirectLocation = new Login().ToUrl();
        }
    }
}
