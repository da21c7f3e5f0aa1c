/*
 * Renders a business file's inventory kits in three ways: a printable read-only page for one kit,
 * a form that creates, edits or clones a kit, and a list sorted by name. The list gives each row
 * an edit link to the form and a view link to the page. The page links to the form for editing and
 * cloning. A clone is a form request with no Key and with the source kit's key in Source; PreGet
 * copies that kit's fields into the new object before the fields are drawn. Each handler reads the
 * file's objects through this.Objects.Get(FileID.Value), so FileID must be set before Get or
 * GetRows runs.
 */
using System;
using System.Linq;
using System.Net;
using Manager.Model;
using Manager.Globalization;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.InventoryKits
{
    internal sealed class InventoryKitView : HtmlResource
    {
        /// <summary>
        /// Key of the kit to show; it is compared with each kit's Key among the file's objects.
        /// </summary>
        public Guid Key;

        public override void Get()
        {
            using (new Template(this, Strings.InventoryKit))
            {
                // SingleOrDefault gives null when no kit has this key, and throws if two kits
                // share it.
                var inventoryKit = this.Objects.Get(FileID.Value).OfType<InventoryKit>().SingleOrDefault(x => x.Key == Key);

                // An unknown key leads back to the kit list for the same file instead of an empty
                // page.
                if (inventoryKit == null)
                {
                    this.Response.RedirectLocation = new InventoryKits { FileID = FileID }.ToUrl();

                    // Returning here skips the rest of the page, and the using block still
                    // disposes the template.
                    return;
                }

                // Items are indexed by key so that each bill-of-materials line can look up its
                // code and name directly. ToDictionary throws if two items share a key.
                var inventoryItems = this.Objects.Get(FileID.Value).OfType<InventoryItem>().ToDictionary(x => x.Key);

                using (this.Div(@class: "panel panel-default"))
                {
                    using (this.Div(@class: "panel-heading"))
                    {
                        using (this.Span(null, "header")) Write(Strings.InventoryKit);

                        Write("&nbsp;&nbsp;");

                        // The edit link carries this kit's Key and this page as referrer, so the
                        // form knows which kit to load and where to return.
                        using (this.A(href: new InventoryKitForm
                        {
                            FileID = this.FileID,
                            Key = Key,
                            Referrer = ToReferrer()
                        }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold")) this.Write(Strings.Edit);

                        Write("&nbsp;");

                        // The clone link leaves Key unset and puts this kit's key in Source, so
                        // PreGet fills a new kit from it. The referrer is a kit view with no Key,
                        // paired with AppendKeyToReferrer.
                        using (this.A(href: new InventoryKitForm
                        {
                            FileID = this.FileID,
                            AppendKeyToReferrer = true,
                            Referrer = new InventoryKitView { FileID = FileID }.ToReferrer(),
                            Source = Key,
                        }.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold")) this.Write(Strings.Clone);
                    }

                    using (this.Div(@class: "panel-body well"))
                    using (this.Div("printable-content", "panel", style: "max-width: 800px; font-size: 12px; padding: 30px"))
                    {
                        // Inline CSS for print headings and for the description and amount cell
                        // classes used in the table below.
                        using (this.Style())
                        {
                            Write("@media print { div.frame h3 { text-align: left; font-size: 24pt } }");
                            Write("table.invoice-lines td.description { padding: 5px; padding-left: 10px }");
                            Write("table.invoice-lines td.amount { padding: 5px; padding-right: 10px; text-align: center; width: 100px }");
                        }

                        using (this.Div(style: "line-height: 175%"))
                        {
                            using (this.H1(style: @"float: left; margin-bottom: 20px; margin-top: 0px"))
                            {
                                Write(Strings.InventoryKit);
                            }
                        }

                        // An empty block with clear: both ends the float of the heading above, so
                        // the kit name starts below it.
                        using (this.Div(style: @"clear: both"))
                        {
                        }

                        // The name is HTML-encoded because it is stored text written straight into
                        // the markup.
                        using (this.Div(style: @"font-weight: bold; font-size: 14px; margin-top: 20px")) Write(WebUtility.HtmlEncode(inventoryKit.Name));

                        using (var table = this.Table(null, "invoice-lines", style: 
                                                              @"width: 100%; margin-top: 20px; border-spacing: 0px; margin-bottom: 0px; border-top: 1px solid #000; border-right: 1px solid #000; border-bottom: 1px solid #000"))
                        {
                            using (this.THead())
                            using (this.Tr())
                            {
                                using (this.Th(@class: null, style: 
                                    @"border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; width: 20px; white-space: no-wrap; text-align: center")) Write("<b>" + Strings.Qty + "</b>");
                                using (this.Th(null, null, style: @"border-left: 1px solid #000; border-bottom: 1px solid #000; padding: 5px; text-align: left")) Write("<b>" + Strings.InventoryItem + "</b>");
                            }

                            using (this.TBody())
                            {
                                // One table row for each bill-of-materials line, in stored order.
                                foreach (var item in inventoryKit.BillOfMaterials)
                                {
                                    using (this.Tr())
                                    {
                                        // A missing quantity is shown as 1, which matches the
                                        // placeholder "1" in the form's quantity box.
                                        using (this.Td(@class: "amount", style: 
                                            @"border-left: 1px solid #000; text-align: center; width: 20px; white-space: no-wrap")) Write((item.Qty ?? 1M).ToString());
                                        using (this.Td(@class: "description", style: @"border-left: 1px solid #000")) 
                                        {
                                            // A line with no item, or with an item key not found
                                            // in this file, leaves its description cell empty
                                            // instead of throwing.
                                            if (item.InventoryItem != null && inventoryItems.ContainsKey(item.InventoryItem.Value))
                                            {
                                                Write(WebUtility.HtmlEncode(inventoryItems[item.InventoryItem.Value].Code + " " + inventoryItems[item.InventoryItem.Value].Name));
                                            }
                                        }
                                    }
                                }

                                // A closing row of non-breaking spaces follows the last line, so
                                // the table body has a row even when the bill of materials is
                                // empty.
                                using (this.Tr())
                                {
                                    using (this.Td(@class: "amount", style: @"border-left: 1px solid #000")) Write("&nbsp;");
                                    using (this.Td(@class: "description", style: @"border-left: 1px solid #000")) Write("&nbsp;");
                                }
                            }
                        }

                        using (this.Div(style: @"margin-top: 20px; line-height: 175%;"))
                        {
                            using (this.Div(style: @"font-weight: bold")) Write(Strings.Description);

                            using (this.Div()) Write(WebUtility.HtmlEncode(inventoryKit.Description));
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// Form for one kit. A null Key means a new kit.
    /// </summary>
    internal sealed class InventoryKitForm : Form<InventoryKit>
    {
        /// <summary>
        /// Key of an existing object to copy into a new kit; PreGet reads it only when Key is null.
        /// </summary>
        public Guid? Source;

        protected override string Text
        {
            get { return Strings.InventoryKit; }
        }

        protected override void PreGet(InventoryKit o)
        {
            // Copying happens only for a new kit, so a Source passed along with a Key never
            // overwrites the kit being edited.
            if (Key == null && Source != null)
            {
                // The search covers every object in the file, and the type check below ignores a
                // Source key that belongs to something other than a kit.
                var sourceObject = this.Objects.Get(FileID.Value).SingleOrDefault(x => x.Key == Source.Value);

                if (sourceObject != null && sourceObject is InventoryKit)
                {
                    var source = (InventoryKit)sourceObject;

                    o.Name = source.Name;

                    o.SalePrice = source.SalePrice;

                    o.TaxCode = source.TaxCode;

                    o.Description = source.Description;

                    // Tax code, price and bill of materials are taken as they are; Key is left as
                    // it is on the new object.
                    o.BillOfMaterials = source.BillOfMaterials;
                }
            }

            // An empty or null bill of materials gets one default element, so the editor below
            // always draws at least one line.
            if (o.BillOfMaterials == null || o.BillOfMaterials.Length == 0)
            {
                o.BillOfMaterials = new InventoryKit.Item[1];
            }
        }

        /// <summary>
        /// Inputs are tied to the model by data-bind expressions such as "value: Name", so each
        /// bound name must match an InventoryKit member.
        /// </summary>
        protected override void InnerGet()
        {
            using (this.Div(@class: "form-group"))
            {
                using (this.Label()) this.Write(Strings.Name);

                using (this.Div(@class: "controls"))
                {
                    this.InputText(@class: @"form-control input-sm", style: "width: 300px", dataBindValue: "value: Name");
                }
            }

            using (this.Div(@class: "form-group"))
            {
                using (this.Label()) this.Write(Strings.Description);

                using (this.Div(@class: "controls"))
                {
                    this.InputText(@class: @"form-control input-sm", style: "width: 400px", dataBindValue: "value: Description");
                }
            }

            using (this.Div(@class: "form-group"))
            {
                using (this.Label()) this.Write(Strings.SalePrice);

                this.InputText(@class: @"form-control input-sm", style: "width: 100px", dataBindValue: "value: SalePrice");
            }

            using (this.Div(@class: "form-group"))
            {
                using (this.Table(style: "margin-left: -20px"))
                {
                    using (this.THead())
                    using (this.Tr())
                    {
                        using (this.Th()) { }
                        using (this.Th(style: "text-align: left", colspan: 2)) using (this.Label()) Write(Strings.BillOfMaterials);
                        using (this.Th()) { }
                    }
                    // The sortable binding repeats this row once per BillOfMaterials entry and
                    // lets the user drag rows by the element with class sortableHandle, which
                    // reorders the array.
                    using (this.TBody("sortable: { data: BillOfMaterials, options: { handle: '.sortableHandle', cursor: 'move' } }"))
                    using (this.Tr())
                    {
                        using (this.Td(@class: "sortableHandle", style: "cursor: move"))
                        {
                            // The drag handle is fully transparent when there is only one line,
                            // because there is nothing to reorder.
                            this.Img(src: "resources/webalys/_16px/interface-30.png", style: "margin-right: 4px", 
                                dataBindValue: "style: { opacity: ($root.BillOfMaterials().length > 1) ? '0.25' : '0' }");
                        }

                        using (this.Td(style: "vertical-align: top")) 
                        {
                            // An empty quantity shows the placeholder 1, which the view also uses
                            // as the default quantity.
                            this.InputText(@class: @"regular form-control input-sm", 
                                style: @"width: 80px; text-align: center; margin-bottom: 0px; line-height: 14px", placeholder: "1", dataBindValue: "value: Qty");
                        }

                        using (this.Td(style: "vertical-align: top"))
                        {
                            // The item picker is a hidden input with a select2data binding. Its
                            // choices come from the on-hand item autocomplete URL for this file.
                            this.InputHidden(
                                dataBindValue: "select2data: InventoryItem",
                                attributes: new Tuple<string, string>[]
                                    {
                                        new Tuple<string, string>("placeholder", Strings.InventoryItem),
                                        new Tuple<string, string>("width", "300px"),
                                        new Tuple<string, string>(
                                            "autocomplete", new Special.InventoryOnHandItemAutocomplete { FileID = this.FileID }.ToUrl())
                                    });
                        }

                        // The remove cross is visible only while more than one line exists, so the
                        // last line cannot be removed here.
                        using (this.Td(style: "vertical-align: top; padding-left: 5px; padding-top: 5px"))
                        using (this.A(@class: "close", style: "font-size: 24px; float: none", dataBindValue: "click: $root.RemoveBillOfMaterials, visible: $root.BillOfMaterials().length > 1", href: "#"))
                        {
                            Write("&times;");
                        }
                    }
                }

                using (this.Div(style: "margin-top: 5px"))
                {
                    // Adds a line through the AddBillOfMaterials click binding.
                    using (this.Button(@class: "btn btn-default btn-xs", dataBindValue: "click: AddBillOfMaterials")) this.Write(Strings.AddLine);
                }
            }

            // The tax code field is drawn only when the file has tax codes.
            if (Manager.Query.TaxCodes.HasTaxCodes(this.Objects, this.FileID.Value))
            {
                using (this.Div(@class: "form-group"))
                {
                    using (this.Label()) this.Write(Strings.TaxCode);

                    using (this.Div(@class: "controls"))
                    using (this.Select(style: "width: 200px", dataBindValue: "select2data: TaxCode", attributes: new Tuple<string, string>[] { new Tuple<string, string>("placeholder", Strings.NoTax) }))
                    {
                        // An empty first option lets the user clear the choice, which shows the
                        // NoTax placeholder.
                        this.Option(value: null, name: null);

                        // Tax codes are listed from highest effective rate to lowest.
                        foreach (var taxCode in Manager.Query.TaxCodes.GetTaxCodes(this.Objects, this.FileID.Value).OrderByDescending(x => x.GetEffectiveRate()))
                        {
                            this.Option(value: taxCode.Key.ToString(), name: taxCode.Name);
                        }
                    }
                }
            }
        }
    }


    /// <summary>
    /// List of the file's kits, with a title button for a new kit.
    /// </summary>
    internal sealed class InventoryKits : Table2
    {
        protected override string GetTitle()
        {
            return Strings.InventoryKits;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            // The list's own address is the referrer, so the form returns here after the new kit
            // is handled.
            var referrer = ToReferrer();

            return new TitleButton[]
                {
                    new TitleButton { Name = Strings.NewInventoryKit, HttpHandler = new InventoryKitForm { FileID = this.FileID, Referrer = referrer } }
                };
        }

        protected override Column[] GetColumns()
        {
            return new Column[]
                {
                    new Column { Name = Strings.Name }, 
                    new Column { Name = Strings.Description }, 
                };
        }

        protected override Row[] GetRows()
        {
            var referrer = ToReferrer();

            // Kits are sorted by name. OrderBy is stable, so kits with the same name keep the
            // order in which the file returns them.
            var inventoryKits = this.Objects.Get(FileID.Value).OfType<InventoryKit>().OrderBy(x => x.Name).ToArray();

            var rows = new Row[inventoryKits.Length];

            for (var index = 0; index < rows.Length; index++)
            {
                var inventoryKit = inventoryKits[index];

                // The edit link carries the list as referrer. The view link has none, because the
                // view page does not use one.
                rows[index] = new Row
                {
                    Edit = new InventoryKitForm { FileID = FileID, Key = inventoryKit.Key, Referrer = referrer },
                    View = new InventoryKitView { FileID = FileID, Key = inventoryKit.Key },
                    Cells = new Cell[]
                        {
                            new Cell { Value = inventoryKit.Name },
                            new Cell { Value = inventoryKit.Description },
                        }
                };
            }

            return rows;
        }
    }
}
