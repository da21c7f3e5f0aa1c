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
    sealed class PurchaseOrderForm : Form<PurchaseOrder>
    {
        public Guid? Supplier;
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

        protected override void PreGet(PurchaseOrder o)
        {
            if (!Key.HasValue) // New
            {
                {
                    PurchaseOrderTemplate p = Objects.Get(FileID.Value).OfType<PurchaseOrderTemplate>().SingleOrDefault(x => x.Key == Serialization.PurchaseOrderTemplate) ?? new PurchaseOrderTemplate();
                }

                // Reference
                string[] references = Objects.Get(FileID.Value).OfType<PurchaseOrder>().Where(x => !string.IsNullOrWhiteSpace(x.Reference)).Select(x => x.Reference).ToArray();
                long bestMax = 1;
                foreach (string reference in references)
                {
                    if (!string.IsNullOrWhiteSpace(reference))
                    {
                        string strNum = string.Join("", reference.ToCharArray().Where(x => char.IsDigit(x)));
                        if (!string.IsNullOrWhiteSpace(strNum))
                        {
                            long num = 0;
                            if (long.TryParse(strNum, out num))
                            {
                                if (num >= bestMax) bestMax = num + 1;
                            }
                        }
                    }
                }
                o.Reference = bestMax.ToString();

                {
                    PurchaseOrderAmountsTaxInclusiveDefault p = Objects.Get(FileID.Value).OfType<PurchaseOrderAmountsTaxInclusiveDefault>().SingleOrDefault(x => x.Key == Serialization.PurchaseOrderAmountsTaxInclusiveDefault) ?? new PurchaseOrderAmountsTaxInclusiveDefault();

                    o.AmountsIncludeTax = p.Value;
                }

                // Date
                o.Date = DateTimeWithTimeZone.Today;

                // Supplier
                o.Supplier = Supplier;

                // Lines
                o.Lines = new TransactionLine[1];

                if (Source.HasValue)
                {
                    Manager.Model.Object src = Objects.Get(FileID.Value).SingleOrDefault(x => x.Key == Source.Value);
                    if (src != null)
                    {
                        if (src is PurchaseInvoice)
                        {
                            PurchaseInvoice s = (PurchaseInvoice)src;
                            o.AmountsIncludeTax = s.AmountsIncludeTax;
                            o.Supplier = s.From;
                            o.Lines = s.Lines;
                        }

                        if (src is PurchaseOrder)
                        {
                            PurchaseOrder s = (PurchaseOrder)src;
                            o.AmountsIncludeTax = s.AmountsIncludeTax;
                            o.Supplier = s.Supplier;
                            o.Lines = s.Lines;
                            o.AuthorizedBy = s.AuthorizedBy;
                            o.DeliveryInstructions = s.DeliveryInstructions;
                        }

                        if (src is SalesQuote)
                        {
                            SalesQuote s = (SalesQuote)src;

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
                if (o.Lines == null || o.Lines.Length == 0) o.Lines = new TransactionLine[1];
            }
        }

        protected override void InnerGet()
        {
            using (Div("float: right"))
            {
                if (TaxCodes.HasTaxCodes(Objects, FileID.Value))
                {

                    using (Div("form-group"))
                    {
                        using (Label(htmlFor: null, cssClass: "checkbox", style: "margin-bottom: 0px; min-height: none"))
                        {
                            InputCheckbox(checkedBinding: "AmountsIncludeTax", marginTop: 2);
                            Write(Strings.AmountsAreTaxInclusive);
                        }
                        using (Div("padding-left: 20px; font-size: 11px")) 
                        {
                            string href = new PurchaseOrderAmountsTaxInclusiveDefaultForm() 
                            { 
                                FileID = FileID, 
                                Key = Serialization.PurchaseOrderAmountsTaxInclusiveDefault, 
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
            using (Div("form-group"))
            {
                using (Label())
                {
                    Write(Strings.Issue_date);
                }
                using (Div("controls"))
                {
                    InputDate("Date");
                }
            }

            // Delivery date
            using (Div("form-group"))
            {
                using (Label())
                {
                    Write(Strings.DeliveryDate);
                }
                using (Div("controls"))
                {
                    InputDate("DeliveryDate");
                }
            }

            // Supplier
            using (Div("form-group"))
            {
                using (Label())
                {
                    Write(Strings.Supplier);
                }
                using (Div("controls"))
                {
                    InputItemAutocomplete("Supplier", autocompleteUrl: new PurchaseInvoiceContactAutocomplete() { FileID = FileID }.ToUrl());
                }
            }

            // Reference
            using (Div("form-group"))
            {
                using (Label())
                {
                    Write(Strings.Reference);
                }
                using (Div("input-group", style: "margin-bottom: 0px"))
                {
                    using (Span("input-group-addon"))
                    {
                        Write("#");
                    }
                    InputText(cssClass: "form-control input-sm", style: "width: 80px; text-align: center", valueBinding: "Reference");
                }
            }

            // Description
            using (Div("form-group"))
            {
                using (Label())
                {
                    Write(Strings.Description);
                }
                InputText(cssClass: "form-control input-sm", style: "width: 500px", placeholder: Strings.Optional, valueBinding: "Description");
            }

            // Lines
            this.DisplayLines("Lines", FileID, currencyTextBinding: "Supplier().currency");

            // DeliveryAddress
            using (Div("form-group"))
            {
                using (Label())
                {
                    Write(Strings.DeliveryAddress);
                }
                Textarea(cssClass: "form-control input-sm", style: "width: 400px; height: 100px", valueBinding: "DeliveryAddress");
            }

            // Delivery instructions
            using (Div("form-group"))
            {
                using (Label())
                {
                    Write(Strings.DeliveryInstructions);
                }
                Textarea(cssClass: "form-control input-sm", style: "width: 400px; height: 100px", valueBinding: "DeliveryInstructions", focus: true);
            }

            // Authorized by
            using (Div("form-group"))
            {
                using (Label())
                {
                    Write(Strings.AuthorizedBy);
                }
                InputText(cssClass: "form-control input-sm", style: "width: 400px", valueBinding: "AuthorizedBy");
            }
        }
    }
}
