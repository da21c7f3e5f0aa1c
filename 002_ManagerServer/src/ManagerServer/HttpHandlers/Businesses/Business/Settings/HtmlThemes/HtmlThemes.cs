/*
 * Renders the HTML Themes page. It loads the file's SalesInvoicePrintTemplate objects sorted by
 * name and writes a notice pointing to the View Templates page. It then shows a table with an edit
 * link per theme, or an empty well when there are none. Each edit link opens HtmlThemeForm on that
 * theme's Key with this page as referrer.
 */
using Manager.Globalization;
using ManagerServer.HttpHandlers.Businesses.Business.Settings.ViewTemplates;
using Manager.Model;
using System.Linq;
using System.Web;
using HttpFramework.Html;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.HtmlThemes
{
  internal sealed class HtmlThemes : HtmlResource
  {
    public override void Get()
    {
      using (new Template(this, title: "HTML Themes"))
      {
        // Only SalesInvoicePrintTemplate objects are listed here, even though the autocomplete
        // also returns ViewTemplate entries.
        var array = Objects.Get<SalesInvoicePrintTemplate>(FileID.Value).OfType<SalesInvoicePrintTemplate>().OrderBy(x => x.Name).ToArray();

        using (Div(@class: "panel panel-default"))
        {
          using (Div(@class: "panel-heading"))
            using (Span(@class: "header"))
              Write("HTML Themes");

          using (Div(style: "background-color: #ffffee; padding: 5px 10px; font-size: 11px; color: #444; border-bottom: 1px solid #ddd"))
          {
            Write("HTML Themes are being depreciated. Use ");          
            // The link URL comes from a ViewTemplates handler carrying the same FileID, so it
            // opens that page for this file.
            using (A(style: "font-weight: bold", href: new ViewTemplates.ViewTemplates() { FileID = FileID }.ToUrl()))
              Write("View Templates");
            Write(" instead.");
          }

          // With no themes the table is skipped entirely, including its header row.
          if (array.Any())
          {
            using (Table(@class: "table table-striped"))
            {
              using (THead())
              {
                using (Th(style: "text-align: center"))
                  Img(src: "resources/webalys/_16px/edition-35.png");
                using (Th())
                  Write(Strings.Name);
              }

              foreach (var t in array)
              {
                using (Tr())
                {
                  // The one-pixel width makes the cell shrink to fit the Edit button, leaving the
                  // rest of the row for the name.
                  using (Td(style: "width: 1px")) using (A(href: new HtmlThemeForm() { FileID = FileID, Referrer = ToReferrer(), Key = t.Key }.ToUrl(), @class: "btn-xs btn-default btn"))
                    Write(Strings.Edit);
                  // The theme name is HTML-encoded before writing, unlike the fixed label strings
                  // elsewhere on this page.
                  using (Td()) Write(HttpUtility.HtmlEncode(t.Name));
                }
              }
            }
          }
          else
          {
            // The well is written with no content, so an empty list shows only a padded blank box.
            using (Div(@class: "well", style: "text-align: center; padding: 50px"))
            { }
          }
        }
      }
    }
  }
}
