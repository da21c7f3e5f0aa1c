/*
 * Handles GET on the default resource by redirecting the response to the URL that a new Businesses
 * resource produces.
 */
using Manager.Model;
using HttpFramework;
using ManagerServer.HttpHandlers.Businesses;

namespace ManagerServer.HttpHandlers
{
    internal sealed class Default : HtmlResource
    {
        public override void Get()
        {
            this.Response.RedirectLocation = new Businesses.Businesses().ToUrl();
        }
    }
}
