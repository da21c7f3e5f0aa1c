/*
 * Answers a POST by rendering the sales invoice named by the form's Key through the posted Markup,
 * using SalesInvoiceView, and writing the resulting HTML. A missing or blank Key produces a
 * centred "not selected" message instead.
 */
using HttpFramework;
using HttpFramework.Html;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.ViewTemplates
{
    sealed class SalesInvoiceAjaxView : HtmlResource
    {
        public override void Post()
        {
            if (!string.IsNullOrWhiteSpace(Request.Form["Key"]))
            {
                // Guid.Parse throws when Key is non-blank but not a valid GUID.
                var key = System.Guid.Parse(Request.Form["Key"]);
                var markup = Request.Form["Markup"];

                var bill = new SalesInvoices.SalesInvoiceView() { FileID = FileID, Key = key, Application = Application, Request = Request }.GetHtmlView(markup);

                Write(bill);
            }
            else
            {
                using (Div(style: "text-align: center"))
                {
                    Write("Sales invoice not selected");
                }
            }
        }
    }
}
