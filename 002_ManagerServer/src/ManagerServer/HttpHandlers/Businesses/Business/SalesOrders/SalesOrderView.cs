/*
 * Renders one sales order of the business file named by FileID as a printable page, with a heading
 * bar of action links above it. It reads the file's objects once and picks from that list the
 * order by Key, then the customer, envelope offsets, logo and custom fields, along with the
 * business details, tabs and base currency. Clone and each "Copy to" entry open a form with no Key
 * and this order as Source, a referrer to the matching view without a key, and AppendKeyToReferrer
 * set. The body shows the logo, title, customer block, date and reference, business details,
 * summary, lines and custom fields, and HTML-encodes each stored text it writes.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.SalesOrders
{
    using System;
    using System.Linq;
    using System.Net;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;
    using ManagerServer.HttpHandlers.Businesses.Business.DeliveryNotes;
    using ManagerServer.HttpHandlers.Businesses.Business.PurchaseOrders;
    using ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices;
    using ManagerServer.HttpHandlers.Businesses.Business.Settings.Logo;

    // The printable sales order, with Edit, Clone, print and e-mail, and copies to a new sales invoice, delivery note or
    // purchase order.
    sealed class SalesOrderView : HtmlResource
    {
        /// <summary>
        /// The sales order to show, matched against SalesOrder.Key in this file's objects.
        /// </summary>
        public Guid Key;

        public override void Get()
        {
            using (new Template(this, Strings.SalesOrder))
            {
                // All objects of the business are read here once, and every later lookup (order,
                // customer, envelope, logo, custom fields) filters this same list.
                var objects = Objects.Get(FileID.Value);
                // SingleOrDefault gives null when no order has this Key and throws if two do.
                var order = objects.OfType<SalesOrder>().SingleOrDefault(x => x.Key == Key);
                // An unknown Key redirects to the sales order list of the same file and writes
                // nothing more; returning inside the using still disposes the Template.
                if (order == null)
                {
                    Response.RedirectLocation = new SalesOrders { FileID = FileID }.ToUrl();
                    return;
                }

                // The customer is looked up only when the order names one; a key that matches no
                // Customer also gives null, and then the To block and the e-mail recipient are
                // left out.
                var customer = order.Customer.HasValue ? objects.OfType<Customer>().SingleOrDefault(x => x.Key == order.Customer.Value) : null;
                var details = this.GetBusinessDetails();
                // Without a stored envelope a fresh one is used, whose null paddings count as 0 in
                // the spacing below.
                var envelope = objects.OfType<WindowFacedEnvelope>().FirstOrDefault(x => x.Key == Serialization.WindowFacedEnvelope) ?? new WindowFacedEnvelope();
                var tabs = this.GetTabs(true);
                var baseCurrency = this.GetBaseCurrencyGuid();
                // Currency is null when there is no base currency or no customer; otherwise it is
                // the customer's currency, falling back to the base one. For example, with a base
                // currency and a customer without one, the base currency is used. This value goes
                // to the lines table.
                var currency = baseCurrency.HasValue && customer != null ? customer.Currency ?? baseCurrency : null;

                using (Div(@class: "panel panel-default"))
                {
                    using (Div(@class: "panel-heading"))
                    {
                        using (Span(@class: "header"))
                            Write(Strings.SalesOrder);
                        Write("&nbsp;&nbsp;");
                        // Edit reopens this order in its form, with a referrer back to this page.
                        using (A(new SalesOrderForm { FileID = FileID, Key = Key, Referrer = ToReferrer() }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold"))
                            Write(Strings.Edit);
                        Write("&nbsp;");
                        // Clone opens an empty form seeded from this order (Source = Key).
                        using (A(new SalesOrderForm { FileID = FileID, AppendKeyToReferrer = true, Referrer = new SalesOrderView { FileID = FileID }.ToReferrer(), Source = Key }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold"))
                            Write(Strings.Clone);
                        Write("&nbsp;");
                        // Trim removes only whitespace, so an empty Reference gives a title ending
                        // in "#". The customer's e-mail is the recipient, null when there is no
                        // customer.
                        this.WritePrintEmailButtons((Strings.SalesOrder + " #" + order.Reference).Trim(), customer == null ? null : customer.Email);

                        // The Copy-to menu appears only when at least one target tab is visible,
                        // and each entry checks its own tab, so the menu is never empty.
                        if (tabs.SalesInvoices.Visible || tabs.DeliveryNotes.Visible || tabs.PurchaseOrders.Visible)
                        {
                            Write("&nbsp;");
                            using (Div(@class: "btn-group"))
                            {
                                using (Button(@class: "btn btn-default dropdown-toggle btn-sm", style: "font-weight: bold", toggle: "dropdown"))
                                {
                                    Write(Strings.CopyTo);
                                    Write("&nbsp;&hellip;");
                                }
                                using (Ul(@class: "dropdown-menu"))
                                {
                                    if (tabs.SalesInvoices.Visible)
                                        using (Li())
                                        using (A(new SalesInvoiceForm { FileID = FileID, AppendKeyToReferrer = true, Referrer = new SalesInvoiceView { FileID = FileID }.ToReferrer(), Source = Key }.ToUrl()))
                                            Write(Strings.NewSalesInvoice);
                                    if (tabs.DeliveryNotes.Visible)
                                        using (Li())
                                        using (A(new DeliveryNoteForm { FileID = FileID, AppendKeyToReferrer = true, Referrer = new DeliveryNoteView { FileID = FileID }.ToReferrer(), Source = Key }.ToUrl()))
                                            Write(Strings.NewDeliveryNote);
                                    if (tabs.PurchaseOrders.Visible)
                                        using (Li())
                                        using (A(new PurchaseOrderForm { FileID = FileID, AppendKeyToReferrer = true, Referrer = new PurchaseOrderView { FileID = FileID }.ToReferrer(), Source = Key }.ToUrl()))
                                            Write(Strings.NewPurchaseOrder);
                                }
                            }
                        }
                    }

                    using (Div(@class: "panel-body well"))
                    {
                        using (Div(id: "printable-content", @class: "panel", style: "max-width: 800px; font-size: 12px; padding: 30px"))
                        {
                            using (Style())
                            {
                                Write("@media print { div.frame h3 { text-align: left; font-size: 24pt } }");
                                Write("table.invoice-lines td.description { padding: 5px; padding-left: 10px }");
                                Write("table.invoice-lines td.amount { padding: 5px; padding-right: 10px; text-align: right }");
                            }

                            using (Div(style: "line-height: 175%"))
                            {
                                var logo = objects.OfType<Logo>().FirstOrDefault();
                                // Only the first Logo object is used, and only when it has
                                // content.
                                if (logo != null && logo.Content != null && logo.Content.Length > 0)
                                    using (Div(style: "float: right"))
                                        Img(new BusinessLogo { FileID = FileID, Key = logo.Key }.ToUrl(), style: "max-width: 300px; max-height: 150px");

                                using (H1(style: "float: left; margin-bottom: 20px; margin-top: 0px"))
                                    Write(Strings.SalesOrder);

                                // An empty spacer whose top padding moves the address block down.
                                // With a vertical padding of 15 it is 20 + 15 = 35px; with none it
                                // is 20px.
                                using (Div(style: "clear: both; padding-top: " + (20 + (envelope.CustomerAddressVerticalPadding ?? 0)) + "px"))
                                {
                                }

                                var address = customer == null ? null : customer.BillingAddress;
                                if (customer != null)
                                {
                                    // The "To" label's right padding is 10 plus the horizontal
                                    // padding, for example 10 + 0 = 10px when none is set.
                                    using (Div(style: "float: left; padding-right: " + (10 + (envelope.CustomerAddressHorizontalPadding ?? 0)) + "px; line-height: 175%; font-size: 13px"))
                                        Write("<b>" + Strings.To + "</b>");
                                    using (Div(style: "float: left; max-width: 250px; line-height: 175%; font-size: 13px"))
                                    {
                                        Write(WebUtility.HtmlEncode(customer.Name));
                                        if (!string.IsNullOrWhiteSpace(address))
                                        {
                                            Br();
                                            // The address is encoded before newlines are replaced,
                                            // so the inserted <br /> tags stay markup while any
                                            // markup typed into the address is escaped.
                                            Write(WebUtility.HtmlEncode(address).Replace("\n", "<br />"));
                                        }
                                        if (!string.IsNullOrWhiteSpace(customer.BusinessIdentifier))
                                        {
                                            Br();
                                            Write(WebUtility.HtmlEncode(customer.BusinessIdentifier));
                                        }
                                    }
                                }

                                // The date and reference sit in the left cell and the business
                                // details in the right, separated by the cell's right border.
                                using (Table(style: "float: right"))
                                using (Tr())
                                {
                                    using (Td(style: "padding-right: 20px; border-right: 1px solid #000; text-align: right; vertical-align: top"))
                                    {
                                        using (Div())
                                        {
                                            Write("<b>" + Strings.Date + "</b>");
                                            Br();
                                            Write(order.Date.ToLocalShortDisplayString());
                                        }
                                        using (Div(style: "margin-top: 10px"))
                                        {
                                            Write("<b>" + Strings.Reference + "</b>");
                                            Br();
                                            Write("# " + WebUtility.HtmlEncode(order.Reference));
                                        }
                                    }
                                    using (Td(style: "padding-left: 20px; vertical-align: top"))
                                    {
                                        Write("<b>" + WebUtility.HtmlEncode(details.BusinessName) + "</b>");
                                        if (!string.IsNullOrWhiteSpace(details.BusinessContactInformation))
                                        {
                                            Br();
                                            // The same encode-then-replace order as the customer
                                            // address.
                                            Write(WebUtility.HtmlEncode(details.BusinessContactInformation).Replace("\n", "<br />"));
                                        }
                                        if (!string.IsNullOrWhiteSpace(details.BusinessIdentifier))
                                        {
                                            Br();
                                            Write(WebUtility.HtmlEncode(details.BusinessIdentifier));
                                        }
                                    }
                                }
                            }

                            // Clears the floats of the address block, logo and table, so that the
                            // summary starts below all of them.
                            using (Div(style: "clear: both"))
                            {
                            }

                            if (!string.IsNullOrWhiteSpace(order.Summary))
                                using (Div(style: "font-weight: bold; font-size: 14px; margin-top: 20px"))
                                    Write(WebUtility.HtmlEncode(order.Summary));

                            using (Div(style: "margin-top: 20px"))
                                new ManagerServer.Extensions.TransactionLines(this) { Lines = order.Lines, AmountsIncludeTax = order.AmountsIncludeTax, Currency = currency }.Write();

                            // AutoNewLines turns single line breaks in custom field values into
                            // <br />.
                            var markdown = new MarkdownSharp.Markdown { AutoNewLines = true, StrictBoldItalic = true };
                            // Only sales-order custom fields marked for display on the view are
                            // shown, ordered by Position and then by Name.
                            foreach (var field in objects.OfType<CustomField>().Where(x => x.Type == Serialization.SalesOrder && x.DisplayOnView).OrderBy(x => x.Position).ThenBy(x => x.Name))
                            {
                                // A field is shown only when the order has a non-blank value under
                                // its key; a null dictionary shows none.
                                if (order.CustomFields != null && order.CustomFields.ContainsKey(field.Key) && !string.IsNullOrWhiteSpace(order.CustomFields[field.Key]))
                                    using (Div(style: "margin-top: 20px"))
                                    {
                                        using (Div(style: "font-weight: bold"))
                                            Write(WebUtility.HtmlEncode(field.Name));
                                        using (Div())
                                            Write(markdown.Transform(WebUtility.HtmlEncode(order.CustomFields[field.Key])));
                                    }
                            }
                        }

                        using (Div(style: "clear: both"))
                        {
                        }
                    }
                }
            }
        }
    }
}
