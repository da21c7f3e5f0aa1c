/*
 * Entry point for opening a business file: it reads the file's objects and redirects to the first
 * visible tab, or to the business list when no tab is visible.
 */
using System.Linq;
using Manager;
using Manager.Persistence;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business
{
    sealed class Start : HtmlResource
    {
        public override void Get()
        {
            try
            {
                // Reading all objects here is what surfaces the two failures handled below: a
                // SerializationException sends the user to NewVersionRequired, a
                // FileCorruptedException to the FileCorruped recovery page.
                var bs = this.Objects.Get(this.FileID.Value);
                var tabHandler = new HttpHandler { FileID = this.FileID, Application = base.Application, Request = base.Request };
                var tabs = Extensions.Tabs.GetTabs(tabHandler, true);
                var tab = tabs.GetAll().FirstOrDefault(x => x.Visible);

                if (tab != null)
                    base.Response.RedirectLocation = tab.HttpHandler;
                else
                    base.Response.RedirectLocation = new Businesses().ToUrl();
            }
            catch (SerializationException)
            {
                var handler = new NewVersionRequired { FileID = this.FileID };

                base.Response.RedirectLocation = handler.ToUrl();
            }
            catch (FileCorruptedException)
            {
                var handler = new FileCorruped { FileID = this.FileID };

                base.Response.RedirectLocation = handler.ToUrl();
            }
        }
    }
}
