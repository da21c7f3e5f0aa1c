/*
 * Renders a centred box with the business name as a heading, followed by a translated message
 * saying an upgrade is needed. It has only a Get handler, so it shows text and takes no input.
 */
using Manager.Globalization;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business
{
    internal sealed class NewVersionRequired : HtmlResource
    {
        public override void Get()
        {
            // The page title is a fixed English string, while the body message comes from Strings.
            using (new Template(this, "New Version Required"))
            {
                using (Div(style: "margin-top: 100px; padding: 50px; margin-left: auto; margin-right: auto; width: 400px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc"))
                {
                    using (Div(@class: "page-header", style: "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;"))
                    using (H4(style: "margin: 0px"))
                        Write(this.GetBusinessName());
                    using (P())
                        Write(Strings.Upgrade_necessary);
                }
            }
        }
    }
}
