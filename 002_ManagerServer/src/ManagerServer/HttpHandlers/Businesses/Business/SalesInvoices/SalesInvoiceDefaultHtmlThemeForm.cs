/*
 * Settings form for the HTML theme that new sales invoices start with. It lists sales invoice
 * print templates and view templates together, sorted by name, in one picker bound to HtmlTheme.
 * SalesInvoiceForm reads the stored choice for new invoices and builds the same list for its own
 * theme field.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices
{
    using System;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;

    // The HTML theme (a sales invoice print template or a view template) new sales invoices start with.
    sealed class SalesInvoiceDefaultHtmlThemeForm : Form<SalesInvoiceDefaultHtmlTheme>
    {
        protected override bool IsUpdateOnly
        {
            get { return true; }
        }

        protected override string Text
        {
            get { return Strings.SetDefault; }
        }

        protected override void InnerGet()
        {
            var objects = Objects.Get(FileID.Value);
            // Both kinds of template are reduced to key and name so they can share one list. Their
            // keys are the values the select stores.
            var themes = objects.OfType<SalesInvoicePrintTemplate>().Select(x => new { x.Key, x.Name })
                .Concat(objects.OfType<ViewTemplate>().Select(x => new { x.Key, x.Name }))
                .OrderBy(x => x.Name)
                .ToArray();

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write("HTML Theme");
                }

                using (Div(@class: "controls"))
                using (Select(dataBindValue: "select2data: HtmlTheme", attributes: new[] { Tuple.Create("placeholder", Strings.None), Tuple.Create("width", "300px") }))
                {
                    // The empty first option lets the picker show its "None" placeholder and lets
                    // the default be cleared.
                    Option();

                    foreach (var theme in themes)
                    {
                        // Each option's value is the template key as text, and the bound HtmlTheme
                        // receives that key.
                        Option(value: theme.Key.ToString(), name: theme.Name);
                    }
                }
            }
        }
    }
}
