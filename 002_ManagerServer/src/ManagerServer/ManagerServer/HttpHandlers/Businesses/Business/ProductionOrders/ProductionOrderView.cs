/*
 * Renders a printable page for one production order in the current business file: a header with
 * the business logo, the order date and business details, then the finished item and its quantity,
 * a bordered table of input items, and the description. The order is looked up by Key; when none
 * matches, the response redirects to the production order list instead of drawing the page.
 * Inventory items are loaded once into a dictionary keyed by their Key so each output and input
 * line can be named by code and name. Any line whose item is unset or no longer exists is written
 * without a name. The heading also offers Edit and Clone links to ProductionOrderForm, and print
 * and email buttons.
 */
using HttpFramework;
using System;
using System.Linq;
using System.Net;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using Manager.Globalization;
using ManagerServer.Extensions;
using Model = Manager.Model;

namespace ManagerServer.HttpHandlers.Businesses.Business.ProductionOrders
{
    sealed class ProductionOrderView : HtmlResource
    {
        /// <summary>
        /// Key of the production order to display.
        /// </summary>
        public Guid Key;

        public override void Get()
        {
            using (new Template(this, Strings.ProductionOrder))
            {
                // OfType keeps only production orders, and SingleOrDefault returns null for an
                // unknown key but throws if two orders share it.
                var productionOrder = Objects.Get(FileID.Value)
                    .OfType<Model.ProductionOrder>().SingleOrDefault(x => x.Key == Key);
                if (productionOrder == null)
                {
                    // The redirect goes to the production order list for the same file; return
                    // stops rendering after the template has been opened.
                    Response.RedirectLocation = new ProductionOrders() { FileID = FileID }.ToUrl();
                    return;
                }

                var customers = Objects.Get(FileID.Value).OfType<Model.Customer>().ToDictionary(x => x.Key);
                var businessDetails = this.GetBusinessDetails();

                var windowFacedEnvelope =
                    Objects.Get(FileID.Value).OfType<Manager.Model.WindowFacedEnvelope>()
                    .FirstOrDefault(x => x.Key == Manager.Serialization.WindowFacedEnvelope);
                if (windowFacedEnvelope == null)
                    windowFacedEnvelope = new Model.WindowFacedEnvelope();

                // Keyed by Key so the lookups below can test ContainsKey before indexing;
                // ToDictionary throws if two inventory items share a key.
                var inventoryItems = Objects.Get(FileID.Value).OfType<Model.InventoryItem>().ToDictionary(x => x.Key);
                Manager.Query.BaseCurrency.GetBaseCurrency(Objects, FileID.Value);

                // An empty or whitespace business name in the stored details falls back to
                // GetBusinessName, so the header has a name to show.
                if (string.IsNullOrWhiteSpace(businessDetails.BusinessName))
                    businessDetails.BusinessName = this.GetBusinessName();

                string businessName = this.GetBusinessName();

                using (Div(null, "panel panel-default"))
                {
                    using (Div(null, "panel-heading"))
                    {
                        using (Span(null, "header")) Write(Strings.ProductionOrder);
                        Write("&nbsp;&nbsp;");
                        // Edit opens the form on this order with Key set and the referrer from
                        // ToReferrer.
                        using (A(new ProductionOrderForm() { FileID = FileID, Key = Key, Referrer = ToReferrer() }.ToUrl(), null, "btn btn-default btn-sm", "font-weight: bold")) Write(Strings.Edit);
                        Write("&nbsp;");
                        // Clone opens the form with no Key and Source set to this order, so PreGet
                        // seeds a new order from it; unlike Edit, the referrer is built from a
                        // ProductionOrderView without a Key, and AppendKeyToReferrer is set.
                        using (A(new ProductionOrderForm() { FileID = FileID, AppendKeyToReferrer = true, Referrer = new ProductionOrderView { FileID = FileID }.ToReferrer(), Source = Key }.ToUrl(), null, "btn btn-default btn-sm", "font-weight: bold")) Write(Strings.Clone);
                        Write("&nbsp;");
                        this.WritePrintEmailButtons(Strings.ProductionOrder);
                    }
                    // The printable-content div holds everything below at up to 800 pixels wide;
                    // the heading with its buttons sits outside it.
                    using (Div(null, "panel-body well"))
                    using (Div("printable-content", "panel", "max-width: 800px; font-size: 12px; padding: 30px"))
                    {
                        using (Style())
                        {
                            // In print, h3 headings inside div.frame are left-aligned at 24pt; the
                            // other two rules pad the description and amount cells of the input
                            // table.
                            Write("@media print { div.frame h3 { text-align: left; font-size: 24pt } }");
                            Write("table.invoice-lines td.description { padding: 5px; padding-left: 10px }");
                            Write("table.invoice-lines td.amount { padding: 5px; padding-right: 10px; text-align: center; width: 100px }");
                        }
                        using (Div(null, null, "line-height: 175%"))
                        {
                            // Only the first Logo object is used. It is drawn only when its
                            // content has at least one byte, as an image served by the
                            // BusinessLogo handler for that logo's key.
                            var logo = Objects.Get(FileID.Value).OfType<Logo>().FirstOrDefault();
                            if (logo != null)
                            {
                                var content = logo.Content;
                                if (content != null && content.Length > 0)
                                {
                                    using (Div(null, null, "float: right"))
                                        Img(new ManagerServer.HttpHandlers.Businesses.Business.Settings.Logo.BusinessLogo { FileID = FileID, Key = logo.Key }.ToUrl(), "max-width: 300px; max-height: 150px");
                                }
                            }
                            using (H1(null, null, "float: left; margin-bottom: 20px; margin-top: 0px"))
                                Write(Strings.ProductionOrder);
                            using (var table = Table(null, null, "float: right"))
                            using (var tr = Tr())
                            {
                                // The left cell holds the order date, separated by a vertical rule
                                // from the business details on the right.
                                using (var td = Td(null, null, "padding-right: 20px; border-right: 1px solid #000; text-align: right; vertical-align: top"))
                                using (Div())
                                {
                                    Write("<b>" + Strings.Date + "</b>");
                                    Br();
                                    Write(productionOrder.Date.ToLocalShortDisplayString());
                                }
                                using (var td = Td(null, null, "padding-left: 20px; vertical-align: top"))
                                {
                                    Write("<b>" + WebUtility.HtmlEncode(businessDetails.BusinessName) + "</b>");
                                    if (!string.IsNullOrWhiteSpace(businessDetails.BusinessContactInformation))
                                    {
                                        Br();
                                        // Encoding runs before newlines become <br /> tags, so the
                                        // inserted tags survive while any markup in the contact
                                        // text is escaped; multi-line contact information thus
                                        // prints one line per row.
                                        Write(WebUtility.HtmlEncode(businessDetails.BusinessContactInformation).Replace("\n", "<br />"));
                                    }
                                    if (!string.IsNullOrWhiteSpace(businessDetails.BusinessIdentifier))
                                    {
                                        Br();
                                        Write(WebUtility.HtmlEncode(businessDetails.BusinessIdentifier));
                                    }
                                }
                            }
                        }
                        using (Div(null, null, "clear: both"))
                        {
                        }
                        using (Div(null, null, "font-weight: bold; font-size: 14px; margin-top: 20px"))
                        {
                            // A null Qty prints as 1; for example, a null Qty and an output item
                            // with code A1 and name Widget give "1 × A1 Widget".
                            Write((productionOrder.Qty ?? 1).ToNumberString());
                            Write("&nbsp;&times;&nbsp;");
                            // The name is written only when an output item is set and still
                            // present in the dictionary; otherwise the line shows just the
                            // quantity and the × sign.
                            if (productionOrder.OutputInventoryItem.HasValue && inventoryItems.ContainsKey(productionOrder.OutputInventoryItem.Value))
                            {
                                Write(WebUtility.HtmlEncode(inventoryItems[productionOrder.OutputInventoryItem.Value].Code + " " + inventoryItems[productionOrder.OutputInventoryItem.Value].Name));
                            }
                        }
                        using (var table = Table(null, "invoice-lines", "width: 100%; margin-top: 20px; border-spacing: 0px; margin-bottom: 0px; border-top: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000"))
                        {
                            using (THead())
                            using (var tr = Tr())
                            {
                                using (var th = Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 20px; white-space: no-wrap; text-align: center"))
                                    Write("<b>" + Strings.Qty + "</b>");
                                using (var th = Th(null, null, "border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; text-align: left"))
                                    Write("<b>" + Strings.InventoryItem + "</b>");
                            }
                            using (TBody())
                            {
                                // InputItems must not be null here, since foreach over a null
                                // array throws.
                                foreach (Model.ProductionOrder.Item item in productionOrder.InputItems)
                                {
                                    using (var tr = Tr())
                                    {
                                        using (var td = Td(null, "amount", "border-left: 1px solid #000; text-align: center; width: 20px; white-space: no-wrap"))
                                            Write((item.Qty ?? 1).ToString());
                                        using (var td = Td(null, "description", "border-left: 1px solid #000"))
                                        {
                                            // An unset or missing inventory item leaves the
                                            // description cell empty but keeps the row.
                                            if (item.InventoryItem.HasValue && inventoryItems.ContainsKey(item.InventoryItem.Value))
                                            {
                                                Write(WebUtility.HtmlEncode(inventoryItems[item.InventoryItem.Value].Code + " " + inventoryItems[item.InventoryItem.Value].Name));
                                            }
                                        }
                                    }
                                }
                                // A trailing blank row closes the table below the last input line.
                                using (var tr = Tr())
                                {
                                    using (var td = Td(null, "amount", "border-left: 1px solid #000"))
                                        Write("&nbsp;");
                                    using (var td = Td(null, "description", "border-left: 1px solid #000"))
                                        Write("&nbsp;");
                                }
                            }
                        }
                        using (Div(null, null, "margin-top: 20px; line-height: 175%;"))
                        {
                            using (Div(null, null, "font-weight: bold")) Write(Strings.Description);
                            // The description is HTML-encoded, so markup typed into it displays as
                            // text.
                            using (Div()) Write(WebUtility.HtmlEncode(productionOrder.Description));
                        }
                    }
                }
            }
        }
    }
}
