/*
 * Deletes every Business object held under the empty Guid key for a user who is not restricted,
 * then redirects to the Businesses page.
 */
using System.Linq;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses
{
    sealed class RemoveBusinesses : HtmlResource
    {
        public override void Get()
        {
            this.EnsureCurrentUserNotRestricted();

            // ToArray copies the matches first, so the removals below do not change the sequence
            // being looped over.
            foreach (var value in this.Objects.Get(System.Guid.Empty).OfType<Manager.Model.Business>().ToArray())
            {
                this.Objects.Remove(System.Guid.Empty, value.Key);
            }

            this.Response.RedirectLocation = new Businesses().ToUrl();
        }
    }
}
