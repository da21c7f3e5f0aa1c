/*
 * Builds the form for creating or editing a purchase order. PreGet prepares the order object, and
 * InnerGet writes the HTML inputs, each bound by name to a property of that order. For a new order
 * (no Key), PreGet assigns the next numeric reference, the stored tax-inclusive default, today's
 * date, the preselected Supplier and one blank line. When Source names an existing document,
 * PreGet then copies fields and lines from it. The Supplier and Source fields are read only on
 * that new-order path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Manager.Model;
using Manager;
using HttpFramework.Html;
using HttpFramework;
using ManagerServer.Helpers.Forms;
using Manager.Globalization;
using Manager.Query;
using ManagerServer.HttpHandlers.Businesses.Business.PurchaseInvoices;

namespace ManagerServer.HttpHandlers.Businesses.Business.PurchaseOrders
{
    /// <summary>
    /// Form over PurchaseOrder; Text gives the form's heading and GetTransactionDate hands the
    /// order's Date to the base Form.
    /// </summary>
    sealed class PurchaseOrderForm : Form<PurchaseOrder>
    {
        /// <summary>
        /// Supplier to preselect on a new order; a PurchaseInvoice or PurchaseOrder source replaces
        /// it with that document's own supplier.
        /// </summary>
        public Guid? Supplier;
        /// <summary>
        /// Key of an object to copy from when creating; nothing is copied if no object in the file
        /// has that key or it is of an unhandled type.
        /// </summary>
        public Guid? Source;

        protected override string Text
        {
            get
            {
                return Strings.PurchaseOrder;
            }
        }

        protected override DateTime? GetTransactionDate(PurchaseOrder o)
        {
            return o.Date;
        }

        /// <summary>
        /// For an existing order this only guarantees at least one line; all defaulting and copying
        /// happens on the new-order path.
        /// </summary>
        protected override void PreGet(PurchaseOrder o)
        {
            if (!Key.HasValue) // New
            {
                {
                    PurchaseOrderTemplate p = Objects.Get(FileID.Value).OfType<PurchaseOrderTemplate>().SingleOrDefault(x => x.Key == Manager.Serialization.PurchaseOrderTemplate) ?? new PurchaseOrderTemplate();
                }

                // Reference
                string[] references = Objects.Get(FileID.Value).OfType<PurchaseOrder>().Where(x => !string.IsNullOrWhiteSpace(x.Reference)).Select(x => x.Reference).ToArray();
                // Next reference is one past the largest number found in existing references,
                // starting at 1, so a file with no numbered references yields "1"; references "7"
                // and "PO-12" give 13.
                long bestMax = 1;
                foreach (string reference in references)
                {
                    if (!string.IsNullOrWhiteSpace(reference))
                    {
                        // Keeps only the digits and joins them, so "A1-B2" reads as 12, not 1 or
                        // 2.
                        string strNum = string.Join("", reference.ToCharArray().Where(x => char.IsDigit(x)));
                        if (!string.IsNullOrWhiteSpace(strNum))
                        {
                            long num = 0;
                            // A digit string longer than a long can hold fails to parse and is
                            // skipped rather than throwing.
                            if (long.TryParse(strNum, out num))
                            {
                                if (num >= bestMax) bestMax = num + 1;
                            }
                        }
                    }
                }
                o.Reference = bestMax.ToString();

                {
                    // Uses the file's saved default when one exists under the fixed key, otherwise
                    // the Value of a fresh default object.
                    PurchaseOrderAmountsTaxInclusiveDefault p = Objects.Get(FileID.Value).OfType<PurchaseOrderAmountsTaxInclusiveDefault>().SingleOrDefault(x => x.Key == Manager.Serialization.PurchaseOrderAmountsTaxInclusiveDefault) ?? new PurchaseOrderAmountsTaxInclusiveDefault();

                    o.AmountsIncludeTax = p.Value;
                }

                // Date
                o.Date = DateTimeWithTimeZone.Today;

                // Supplier
                o.Supplier = Supplier;

                // Lines
                o.Lines = new TransactionLine[1];

                // The type checks below are separate ifs, so each one that matches overwrites the
                // defaults set above; a source that is none of these types leaves the defaults in
                // place.
                if (Source.HasValue)
                {
                    Manager.Model.Object src = Objects.Get(FileID.Value).SingleOrDefault(x => x.Key == Source.Value);
                    if (src != null)
                    {
                        // A purchase invoice names its supplier in From, so that becomes the
                        // order's Supplier.
                        if (src is PurchaseInvoice)
                        {
                            PurchaseInvoice s = (PurchaseInvoice)src;
                            o.AmountsIncludeTax = s.AmountsIncludeTax;
                            o.Supplier = s.From;
                            o.Lines = s.Lines;
                        }

                        // Copying an earlier purchase order also carries over who authorized it
                        // and its delivery instructions.
                        if (src is PurchaseOrder)
                        {
                            PurchaseOrder s = (PurchaseOrder)src;
                            o.AmountsIncludeTax = s.AmountsIncludeTax;
                            o.Supplier = s.Supplier;
                            o.Lines = s.Lines;
                            o.AuthorizedBy = s.AuthorizedBy;
                            o.DeliveryInstructions = s.DeliveryInstructions;
                        }

                        // Sales documents supply lines only; Supplier keeps the value from the
                        // Supplier field.
                        if (src is SalesQuote)
                        {
                            SalesQuote s = (SalesQuote)src;

                            o.AmountsIncludeTax = s.AmountsIncludeTax;

                            // Deep-cloned because the loop below rewrites Account and Amount,
                            // which would otherwise alter the quote's own lines.
                            o.Lines = ProtoBuf.Serializer.DeepClone(s.Lines);

                            Dictionary<Guid, InventoryItem> itemsByKey = Objects.Get(FileID.Value).OfType<InventoryItem>().ToDictionary(x => x.Key);

                            // Sales lines are turned into stock purchases: the account becomes
                            // inventory on hand and, when the item is known and has a purchase
                            // price, that price replaces the selling amount; a line selling at 50
                            // for an item bought at 30 becomes 30, and one with no item or price
                            // keeps 50.
                            foreach (TransactionLine line in o.Lines.Where(x => x.Account == ChartOfAccounts.InventorySales))
                            {
                                line.Account = ChartOfAccounts.InventoryOnHand;
                                if (line.InventoryItem.HasValue &&
                                    itemsByKey.ContainsKey(line.InventoryItem.Value))
                                {
                                    InventoryItem item = itemsByKey[line.InventoryItem.Value];
                                    if (item.PurchasePrice.HasValue) line.Amount = item.PurchasePrice.Value;
                                }
                            }
                        }

                        // Same conversion as for a sales quote, including purchase-price
                        // substitution.
                        if (src is SalesOrder)
                        {
                            SalesOrder s = (SalesOrder)src;

                            o.AmountsIncludeTax = s.AmountsIncludeTax;

                            o.Lines = ProtoBuf.Serializer.DeepClone(s.Lines);

                            Dictionary<Guid, InventoryItem> itemsByKey = Objects.Get(FileID.Value).OfType<InventoryItem>().ToDictionary(x => x.Key);

                            foreach (TransactionLine line in o.Lines.Where(x => x.Account == ChartOfAccounts.InventorySales))
                            {
                                line.Account = ChartOfAccounts.InventoryOnHand;
                                if (line.InventoryItem.HasValue &&
                                    itemsByKey.ContainsKey(line.InventoryItem.Value))
                                {
                                    InventoryItem item = itemsByKey[line.InventoryItem.Value];
                                    if (item.PurchasePrice.HasValue) line.Amount = item.PurchasePrice.Value;
                                }
                            }
                        }

                        // Unlike quotes and orders, invoice lines keep their sales amounts; only
                        // the account is switched.
                        if (src is SalesInvoice)
                        {
                            SalesInvoice s = (SalesInvoice)src;

                            o.AmountsIncludeTax = s.AmountsIncludeTax;

                            o.Lines = ProtoBuf.Serializer.DeepClone(s.Lines);

                            foreach (TransactionLine line in o.Lines.Where(x => x.Account == ChartOfAccounts.InventorySales))
                            {
                                line.Account = ChartOfAccounts.InventoryOnHand;
                            }
                        }

                        // A delivery note gives only lines; AmountsIncludeTax keeps the default
                        // set above.
                        if (src is DeliveryNote)
                        {
                            DeliveryNote s = (DeliveryNote)src;
                            o.Lines = ProtoBuf.Serializer.DeepClone(s.Lines);

                            foreach (TransactionLine line in o.Lines.Where(x => x.Account == ChartOfAccounts.InventorySales))
                            {
                                line.Account = ChartOfAccounts.InventoryOnHand;
                            }
                        }
                    }
                }
            }
            else
            {
                // Ensures the line editor always shows at least one row for an order saved without
                // lines.
                if (o.Lines == null || o.Lines.Length == 0) o.Lines = new TransactionLine[1];
            }
        }

        /// <summary>
        /// Writes the inputs; each dataBindValue or input name refers to a property of the order
        /// prepared in PreGet.
        /// </summary>
        protected override void InnerGet()
        {
            using (Div(style: "float: right"))
            {
                // The tax-inclusive switch appears only when the file has tax codes.
                if (Manager.Query.TaxCodes.HasTaxCodes(Objects, FileID.Value))
                {

                    using (Div(@class: "form-group"))
                    {
                        using (Label(forId: null, @class: "checkbox", style: "margin-bottom: 0px; min-height: none"))
                        {
                            InputCheckbox(dataBindValue: "checked: AmountsIncludeTax", style: "margin-top: 2px");
                            Write(Strings.AmountsAreTaxInclusive);
                        }
                        using (Div(style: "padding-left: 20px; font-size: 11px")) 
                        {
                            // Links to the form that edits the stored default read in PreGet, with
                            // a referrer leading back here.
                            string href = new PurchaseOrderAmountsTaxInclusiveDefaultForm() 
                            { 
                                FileID = FileID, 
                                Key = Manager.Serialization.PurchaseOrderAmountsTaxInclusiveDefault, 
                                Referrer =ToReferrer(), 
                            }.ToUrl();
                            using (A(href))
                            {
                                Write(Strings.SetDefault);
                            }
                        }
                    }
                }
            }

            // Issue date
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Issue_date);
                }
                using (Div(@class: "controls"))
                {
                    InputDate("Date");
                }
            }

            // Delivery date
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.DeliveryDate);
                }
                using (Div(@class: "controls"))
                {
                    InputDate("DeliveryDate");
                }
            }

            // Supplier
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Supplier);
                }
                using (Div(@class: "controls"))
                {
                    // Supplier suggestions come from the same contact source that purchase
                    // invoices use.
                    InputItemAutocomplete("Supplier", autocomplete: new PurchaseInvoiceContactAutocomplete() { FileID = FileID }.ToUrl());
                }
            }

            // Reference
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Reference);
                }
                using (Div(@class: "input-group", style: "margin-bottom: 0px"))
                {
                    using (Span(@class: "input-group-addon"))
                    {
                        Write("#");
                    }
                    InputText(@class: "form-control input-sm", style: "width: 80px; text-align: center", dataBindValue: "value: Reference");
                }
            }

            // Description
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Description);
                }
                InputText(@class: "form-control input-sm", style: "width: 500px", placeholder: Strings.Optional, dataBindValue: "value: Description");
            }

            // Lines
            this.DisplayLines("Lines", FileID, descriptionColumn: true, unitPriceColumn: true, expenseCategoryFirst: true, amountColumn: true, purchaseInvoiceItemsColumn: true, discountColumn: true, inventoryOnHandAccount: true, accountColumn: true, qtyColumn: true, fixedAssets: true, multiline: true, descriptionPlaceholder: "Description", employeeClearingAccount: true, billableExpenses: true, currencyExpression: "Supplier().currency", intangibleAssets: true);

            // DeliveryAddress
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.DeliveryAddress);
                }
                Textarea(@class: "form-control input-sm", style: "width: 400px; height: 100px", dataBindValue: "value: DeliveryAddress");
            }

            // Delivery instructions
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.DeliveryInstructions);
                }
                // Focus starts in delivery instructions.
                Textarea(@class: "form-control input-sm", style: "width: 400px; height: 100px", dataBindValue: "value: DeliveryInstructions", autofocus: true);
            }

            // Authorized by
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.AuthorizedBy);
                }
                InputText(@class: "form-control input-sm", style: "width: 400px", dataBindValue: "value: AuthorizedBy");
            }
        }
    }
}
