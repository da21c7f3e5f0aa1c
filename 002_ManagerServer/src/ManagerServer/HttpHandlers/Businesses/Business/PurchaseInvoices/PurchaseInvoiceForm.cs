/*
 * Prepares and renders the purchase invoice edit form. For a new invoice, PreGet sets today's
 * date, the supplier from From, the stored tax-inclusive setting and one empty line, then, when
 * Source names an existing object, copies fields from that purchase order, purchase invoice or
 * sales document; for an existing invoice it only makes sure one line exists. InnerGet writes the
 * inputs bound to the invoice's properties, and the supplier field queries
 * PurchaseInvoiceContactAutocomplete, whose currency value the lines editor reads through
 * From().currency. BeforeCreateOrUpdate gives each new customer-billable expense line its own
 * disbursement key before saving.
 */
using Manager;
using Manager.Extensions;
using Manager.Globalization;
using ManagerServer.Helpers.Forms;
using Manager.Model;
using Manager.Query;

using ManagerServer.Extensions;

using HttpFramework;
using HttpFramework.Html;

using System;
using System.Linq;

using Model = Manager.Model;

namespace ManagerServer.HttpHandlers.Businesses.Business.PurchaseInvoices
{
    sealed class PurchaseInvoiceForm : Form<Model.PurchaseInvoice>
    {
        /// <summary>
        /// Supplier key to preset on a new invoice; a purchase order or cloned invoice used as
        /// Source overrides it.
        /// </summary>
        public Guid? From;

        /// <summary>
        /// Key of an existing document to copy from when creating; ignored when Key is set, and
        /// nothing is copied if no object with this key exists in the file.
        /// </summary>
        public Guid? Source;

        protected override string Text
        {
            get
            {
                return Strings.PurchaseInvoice;
            }
        }

        /// <summary>
        /// The transaction date is the issue date, which stays null when none was entered.
        /// </summary>
        protected override DateTime? GetTransactionDate(Model.PurchaseInvoice o)
        {
            return o.IssueDate;
        }

        /// <summary>
        /// Set defaults for a new Purchase Invoice and copy details from the source document, if any
        /// </summary>
        protected override void PreGet(Model.PurchaseInvoice o)
        {
            // No Key means a new invoice; defaults and copying apply only then, so opening an
            // existing invoice never overwrites its saved fields.
            if (!this.Key.HasValue)
            {
                o.IssueDate = DateTimeWithTimeZone.Today;

                o.From = this.From;
                // One empty line gives the lines editor a row to start from.
                o.Lines = new Manager.Model.TransactionLine[1];

                // Reads the stored tax-inclusive setting by its fixed key; when none has been
                // saved, a newly constructed default object supplies the Value instead.
                var defaults = this.Objects.Get(this.FileID.Value).OfType<Model.PurchaseOrderAmountsTaxInclusiveDefault>().SingleOrDefault(x => x.Key == Manager.Serialization.PurchaseOrderAmountsTaxInclusiveDefault) ?? new Model.PurchaseOrderAmountsTaxInclusiveDefault();

                o.AmountsIncludeTax = defaults.Value;

                // The copy branches run after the defaults, so each overrides only the fields it
                // sets; the rest keep today's date, From and the stored tax setting.
                if (this.Source.HasValue)
                {
                    var obj = Objects.Get(FileID.Value).SingleOrDefault(x => x.Key == this.Source.Value);

                    if (obj != null)
                    {
                        // Create Purchase Invoice from Purchase Order
                        if (obj is Model.PurchaseOrder)
                        {
                            // Takes the purchase order's supplier, lines and description, and
                            // stores its Reference as the invoice's purchase order number; the
                            // lines array is assigned as is, without the deep clone the sales
                            // branches use before rewriting accounts.
                            Model.PurchaseOrder po = (Model.PurchaseOrder)obj;
                            o.From = po.Supplier;
                            o.Lines = po.Lines;
                            o.Description = po.Description;
                            o.AmountsIncludeTax = po.AmountsIncludeTax;
                            o.PurchaseOrderNumber = po.Reference;
                        }

                        // Clone from Purchase Invoice
                        if (obj is Model.PurchaseInvoice)
                        {
                            // Cloning keeps the original's issue date, supplier, tax setting,
                            // lines, notes and description; its reference, due date and purchase
                            // order number are not copied.
                            Model.PurchaseInvoice clone = (Model.PurchaseInvoice)obj;
                            o.IssueDate = clone.IssueDate;
                            o.From = clone.From;
                            o.AmountsIncludeTax = clone.AmountsIncludeTax;
                            o.Lines = clone.Lines;
                            o.Notes = clone.Notes;
                            o.Description = clone.Description;
                        }

                        // Create Purchase Invoice from Sales Quote
                        if (obj is Model.SalesQuote)
                        {
                            Model.SalesQuote quote = (Model.SalesQuote)obj;

                            o.AmountsIncludeTax = quote.AmountsIncludeTax;

                            // Deep cloning keeps the account and amount changes below off the
                            // quote's own lines.
                            o.Lines = ProtoBuf.Serializer.DeepClone(quote.Lines);

                            var inventoryItems = Objects.Get(this.FileID.Value).OfType<Model.InventoryItem>().ToDictionary(x => x.Key);

                            // Lines posted to inventory sales are moved to inventory on hand, and
                            // where the line's inventory item exists and has a purchase price,
                            // that price replaces the selling amount; for example an item sold at
                            // 120 with purchase price 80 gets Amount 80, while one without a
                            // purchase price keeps 120.
                            foreach (var line in o.Lines.Where(x => x.Account == Model.ChartOfAccounts.InventorySales))
                            {
                                line.Account = Model.ChartOfAccounts.InventoryOnHand;

                                if (line.InventoryItem.HasValue && inventoryItems.ContainsKey(line.InventoryItem.Value))
                                {
                                    Model.InventoryItem item = inventoryItems[line.InventoryItem.Value];
                                    if (item.PurchasePrice.HasValue)
                                    {
                                        line.Amount = item.PurchasePrice.Value;
                                    }
                                }
                            }
                        }

                        // Create Purchase Invoice from Sales Order
                        if (obj is Model.SalesOrder)
                        {
                            Model.SalesOrder order = (Model.SalesOrder)obj;

                            // Sales order lines get the same treatment as a quote: deep clone,
                            // inventory sales moved to inventory on hand, purchase price applied
                            // where known.
                            o.AmountsIncludeTax = order.AmountsIncludeTax;

                            o.Lines = ProtoBuf.Serializer.DeepClone(order.Lines);

                            var inventoryItems = Objects.Get(this.FileID.Value).OfType<Model.InventoryItem>().ToDictionary(x => x.Key);

                            foreach (var line in o.Lines.Where(x => x.Account == Model.ChartOfAccounts.InventorySales))
                            {
                                line.Account = Model.ChartOfAccounts.InventoryOnHand;

                                if (line.InventoryItem.HasValue && inventoryItems.ContainsKey(line.InventoryItem.Value))
                                {
                                    Model.InventoryItem item = inventoryItems[line.InventoryItem.Value];
                                    if (item.PurchasePrice.HasValue)
                                    {
                                        line.Amount = item.PurchasePrice.Value;
                                    }
                                }
                            }
                        }

                        // Create Purchase Invoice from Sales Invoice
                        if (obj is Model.SalesInvoice)
                        {
                            Model.SalesInvoice invoice = (Model.SalesInvoice)obj;

                            // Sales invoice lines are moved to inventory on hand but keep their
                            // sales amounts; no purchase price lookup is done here.
                            o.AmountsIncludeTax = invoice.AmountsIncludeTax;

                            o.Lines = ProtoBuf.Serializer.DeepClone(invoice.Lines);

                            foreach (var line in o.Lines.Where(x => x.Account == Model.ChartOfAccounts.InventorySales))
                            {
                                line.Account = Model.ChartOfAccounts.InventoryOnHand;
                            }
                        }

                        // Create Purchase Invoice from Delivery Note
                        if (obj is Model.DeliveryNote)
                        {
                            // Delivery note lines are remapped the same way; AmountsIncludeTax
                            // keeps the stored setting because the note's is not copied.
                            Model.DeliveryNote note = (Model.DeliveryNote)obj;

                            o.Lines = ProtoBuf.Serializer.DeepClone(note.Lines);

                            foreach (var line in o.Lines.Where(x => x.Account == Model.ChartOfAccounts.InventorySales))
                            {
                                line.Account = Model.ChartOfAccounts.InventoryOnHand;
                            }
                        }
                    }
                }
            }
            else
            {
                // An existing invoice saved without lines still gets one empty row for the editor.
                if (o.Lines == null || o.Lines.Length == 0)
                {
                    o.Lines = new Manager.Model.TransactionLine[1];
                }
            }
        }

        protected override void InnerGet()
        {
            // Tab visibility decides whether the purchase order number field is shown.
            var tabs = this.GetTabs(false);

            using (Div(null, null, "float: right"))
            {
                if (tabs.PurchaseOrders.Visible)
                {
                    using (Div(null, "form-group"))
                    {
                        using (Label())
                        {
                            this.Write(Strings.PurchaseOrder);
                        }

                        using (Div(null, "input-group", "margin-bottom: 0px"))
                        {
                            using (Span(null, "input-group-addon"))
                            {
                                this.Write("#");
                            }

                            this.InputText
                            (
                                null,
                                "form-control",
                                null,
                                "width: 100px; text-align: center",
                                null,
                                null,
                                false,
                                Strings.Optional,
                                "value: PurchaseOrderNumber"
                            );
                        }
                    }
                }

                // The tax-inclusive checkbox and its default link appear only when the business
                // has tax codes.
                if (Manager.Query.TaxCodes.HasTaxCodes(Objects, FileID.Value))
                {
                    using (Div(null, "form-group"))
                    {
                        using (Label(null, "checkbox", "margin-bottom: 0px; min-height: none"))
                        {
                            this.InputCheckbox
                            (
                                null,
                                null,
                                "margin-top: 2px",
                                null,
                                null,
                                null,
                                null,
                                "checked: AmountsIncludeTax"
                            );

                            this.Write(Strings.AmountsAreTaxInclusive);
                        }

                        using (Div(null, null, "padding-left: 20px; font-size: 11px"))
                        {
                            // The default-setting form is opened with the same key PreGet reads,
                            // so saving a value there changes the AmountsIncludeTax value new
                            // invoices start with.
                            string url = new PurchaseInvoiceAmountsTaxInclusiveDefaultForm
                            {
                                FileID = this.FileID,
                                Key = Manager.Serialization.PurchaseOrderAmountsTaxInclusiveDefault,
                                Referrer = this.ToReferrer()
                            }.ToUrl();

                            using (A(url))
                            {
                                this.Write(Strings.SetDefault);
                            }
                        }
                    }
                }
            }

            using (Div(null, "form-group"))
            {
                using (Label())
                {
                    this.Write(Strings.Issue_date);
                }

                using (Div(null, "controls"))
                {
                    this.InputDate("IssueDate", null);
                }
            }

            using (Div(null, "form-group"))
            {
                using (Label())
                {
                    this.Write(Strings.Due_date);
                }

                using (Div(null, "controls"))
                {
                    this.InputDate("DueDate", null);
                }
            }

            // Supplier
            using (Div(null, "form-group"))
            {
                using (Label())
                {
                    this.Write(Strings.Supplier);
                }

                using (Div(null, "controls"))
                {
                    // The autocomplete URL carries the file ID so the endpoint searches this
                    // business's suppliers; each result's currency is what the lines editor reads
                    // via From().currency.
                    this.InputItemAutocomplete("From", null, "width: 300px", new PurchaseInvoiceContactAutocomplete
                    {
                        FileID = this.FileID
                    }.ToUrl());
                }
            }

            // Reference
            using (Div(null, "form-group"))
            {
                using (Label())
                {
                    this.Write(Strings.Reference);
                }

                using (Div(null, "input-group", "margin-bottom: 0px"))
                {
                    using (Span(null, "input-group-addon"))
                    {
                        this.Write("#");
                    }

                    this.InputText
                    (
                        null,
                        "form-control input-sm",
                        null,
                        "width: 80px; text-align: center",
                        null,
                        null,
                        false,
                        null,
                        "value: Reference"
                    );
                }
            }

            using (Div(null, "form-group"))
            {
                using (Label())
                {
                    this.Write(Strings.Description);   
                }

                // valueUpdate afterkeydown pushes the description into the model on each key press
                // rather than when the field loses focus.
                this.InputText
                (
                    null,
                    "form-control input-sm",
                    null,
                    "width: 500px",
                    null,
                    null,
                    false,
                    null,
                    "value: Description, valueUpdate:'afterkeydown'"
                );
            }

            // Details
            this.DisplayLines
            (
                "Lines",
                this.FileID,
                true, false, true, false, false, false, false, false, false, false,
                true, true, true, true, true, false, true, true, true, false, false, false, true,
                "Description",
                false, true, false, false, true, false,
                "From().currency",
                true,
                false
            );

            // Notes
            using (Div(null, "form-group"))
            {
                using (Label())
                {
                    this.Write(Strings.Internal_information);
                }

                // The internal information box is bound to Notes, the same field a cloned invoice
                // copies.
                this.Textarea
                (
                    null,
                    "form-control input-sm",
                    "width: 400px; height: 100px",
                    null,
                    null,
                    null,
                    null,
                    "value: Notes",
                    false,
                    true
                );
            }
        }

        /// <summary>
        /// Each line posted to the billable expenses asset account with a customer but no
        /// Disbursement gets a fresh Guid, while lines that already have one keep it, so saving
        /// again does not change existing keys.
        /// </summary>
        protected override void BeforeCreateOrUpdate(Model.PurchaseInvoice o)
        {
            // Lines may be null on a posted invoice, so the loop is guarded.
            if (o.Lines != null)
            {
                foreach (var line in o.Lines)
                {
                    if (line.Account == Manager.Model.ChartOfAccounts.BillableExpensesAssetAccount && line.Customer.HasValue && !line.Disbursement.HasValue)
                    {
                        line.Disbursement = Guid.NewGuid();
                    }
                }
            }
        }
    }
}
