/*
 * Removes every Business object stored under the empty Guid key, taking a ToArray snapshot before
 * removing, then redirects the response to the businesses list page.
 */
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses
{
    sealed class RemoveBusinesses : HtmlResource
    {
        public override void Get()
        {
            foreach (var value in this.Objects.Get(System.Guid.Empty).OfType<Manager.Model.Business>().ToArray())
            {
                this.Objects.Remove(System.Guid.Empty, value.Key);
            }

            this.Response.RedirectLocation = new Businesses().ToUrl();
        }
    }
}
