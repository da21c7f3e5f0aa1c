/*
 * Renders the settings index page: inline CSS, a header bar, then one link tile per setting entry.
 * Entries come from Extensions.Settings.GetSettings with user permissions applied. Only visible
 * entries are shown, in DisplayName order, and each tile shows an icon and a name. The tiles float
 * left, so an empty div with clear: both closes the page.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings
{
    using System;
    using System.Linq;
    using HttpFramework;
    using HttpFramework.Html;
    using Extensions;

    internal sealed class Settings : HtmlResource
    {
        public override void Get()
        {
            using (new Template(this, Manager.Globalization.Strings.Settings))
            {
                using (Style())
                {
                    // Each tile floats left at a fixed 280px width with hidden overflow, so long
                    // names are clipped rather than wrapped. The icons sit at 40% opacity and rise
                    // to 80% on hover.
                    Write("a.item { display: block; float: left; margin-left: 20px; margin-bottom: 30px; width: 280px; font-weight: bold; line-height: 32px; font-size: 12px; overflow: hidden; white-space: nowrap }");

                    Write("a.item img { width: 32px; height: 32px; opacity: 0.4; border: none }");

                    Write("a.item:hover img { opacity: 0.8 }");
                }

                using (Div(style: "padding: 10px 15px; border-radius: 3px; border: 1px solid #ddd; background-color: #F5F5F5; box-shadow: 1px 1px 0 #FFFFFF inset; color: #CCCCCC; font-size: 14px; font-weight: bold; line-height: 28px; text-shadow: 1px 1px 0 #FFFFFF;"))
                {
                    Write(Manager.Globalization.Strings.Settings);
                }

                using (Div(style: "margin-top: 30px"))
                {
                    // Sorting happens before the Visible filter; hidden entries are dropped but do
                    // not affect the order of the rest.
                    foreach (var item in Extensions.Settings.GetSettings(this, applyUserPermissions: true).GetAll().OrderBy(x => x.DisplayName).Where(x => x.Visible))
                    {
                        using (A(item.Url, @class: "item"))
                        {
                            // The icon path is built from item.Icon, for example "box" gives
                            // resources/webalys/_32px/box.png.
                            Img("resources/webalys/_32px/" + item.Icon + ".png");

                            using (Span(style: "margin-left: 10px"))
                                Write(item.DisplayName);
                        }
                    }
                }

                // Clearing the floats keeps any content after this page from wrapping beside the
                // last row of tiles.
                using (Div(style: "clear: both"))
                {
                }
            }
        }
    }
}
