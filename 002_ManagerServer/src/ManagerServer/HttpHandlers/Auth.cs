/*
 * Turns a non-blank secret token into a session cookie, then redirects to the default page;
 * otherwise it writes an error.
 */
using System;
using System.Net;

namespace ManagerServer.HttpHandlers
{
    internal sealed class Auth : HtmlResource
    {
        public string SecretToken;

        public override void Get()
        {
            // Tokens that are only whitespace take the error branch, just like null or empty ones.
            if (!string.IsNullOrWhiteSpace(SecretToken))
            {
                Response.Cookies.Add(new Cookie { Name = "session", Value = SecretToken, Expires = DateTime.UtcNow.AddYears(1) });
                Response.RedirectLocation = new Default().ToUrl();
            }
            else
            {
                Write("Error: Empty secret token");
            }
        }
    }
}
