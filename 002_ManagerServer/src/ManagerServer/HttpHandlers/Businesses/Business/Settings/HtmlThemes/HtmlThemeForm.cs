/*
 * Renders the editing form for a SalesInvoicePrintTemplate titled "HTML Theme". The Name input
 * sits above two side-by-side textareas, bound to the template's HTML and CSS, each taking half
 * the width of a full-width table.
 */
using Strings = Manager.Globalization.Strings;
using Manager.Model;
using HttpFramework.Html;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.HtmlThemes
{
  internal sealed class HtmlThemeForm : Form<SalesInvoicePrintTemplate>
  {
    protected override string Text { get { return "HTML Theme"; } }

    protected override void InnerGet()
    {
      using (Div(@class: "form-group"))
      {
        using (Label()) Write(Strings.Name);
        InputText(@class: "form-control input-sm", style: "width: 300px", dataBindValue: "value: Name");
      }

      using (Table(style: "width: 100%"))
      using (Tr())
      {
        using (Td(style: "width: 50%"))
        {
          using (Div(@class: "form-group"))
          {
            using (Label()) Write("HTML");
            Textarea(@class: "form-control input-sm", style: "width: 100%; height: 600px", dataBindValue: "value: HTML");
          }
        }

        // A narrow spacer cell keeps the HTML and CSS textareas from touching.
        using (Td()) Write("&nbsp;");

        using (Td(style: "width: 50%"))
        {
          using (Div(@class: "form-group"))
          {
            using (Label()) Write("CSS");
            Textarea(@class: "form-control input-sm", style: "width: 100%; height: 600px", dataBindValue: "value: CSS");
          }
        }
      }
    }
  }
}
