/*
 * Creates and edits a single sales invoice. For a new invoice, PreGet fills in defaults: today's
 * date, the next reference, and the stored tax-inclusive, notes and theme defaults. It then
 * overlays the fields of an optional source document, and finally the customer's billing address
 * when none was supplied. InnerGet renders the form, wiring the customer picker to
 * SalesInvoiceContactAutocomplete and a script that copies a chosen customer's billing address.
 * BeforeCreateOrUpdate gives billable-expense lines a key before the invoice is stored.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using ManagerServer.Extensions;
    using ManagerServer.Helpers.Forms;

    // A sales invoice: new (for a customer, or copied from a sales invoice, sales quote, sales order, delivery note or
    // recurring sales invoice) or edited.
    sealed class SalesInvoiceForm : Form<SalesInvoice>
    {
        /// <summary>
        /// Customer preselected for a new invoice; a source document's customer replaces it.
        /// </summary>
        public Guid? To;

        /// <summary>
        /// Key of any stored object to copy from. Only sales invoices, quotes, orders, delivery
        /// notes and recurring sales invoices contribute fields, and any other object, or an
        /// unknown key, leaves just the defaults.
        /// </summary>
        public Guid? Source;

        protected override string Text
        {
            get { return Strings.SalesInvoice; }
        }

        protected override DateTime? GetTransactionDate(SalesInvoice o)
        {
            // The issue date is the date handed to the base form as the invoice's transaction
            // date.
            return o.IssueDate;
        }

        // Defaults for a new sales invoice, then the details of the source document, if any.
        protected override void PreGet(SalesInvoice o)
        {
            // Defaults and copying apply only to a new invoice; an existing one keeps its stored
            // values.
            if (!Key.HasValue)
            {
                var objects = Objects.Get(FileID.Value);

                o.IssueDate = DateTimeWithTimeZone.Today;
                // Suggests the next free reference number, but the field stays editable.
                o.Reference = this.GetNextSalesInvoiceReferenceNumber().ToString();
                o.To = To;
                // A single empty line so the lines table starts with one row to fill in.
                o.Lines = new TransactionLine[1];

                // Each stored default is looked up by its fixed key. A missing tax-inclusive
                // default means amounts start tax-exclusive, and missing notes or theme defaults
                // leave those fields null.
                var amountsIncludeTax = objects.OfType<SalesInvoiceAmountsTaxInclusiveDefault>().SingleOrDefault(x => x.Key == Manager.Serialization.SalesInvoiceAmountsTaxInclusiveDefault);
                o.AmountsIncludeTax = amountsIncludeTax != null && amountsIncludeTax.Value;

                var defaultNotes = objects.OfType<SalesInvoiceDefaultNotes>().SingleOrDefault(x => x.Key == Manager.Serialization.SalesInvoiceDefaultNotes);
                o.Notes = defaultNotes == null ? null : defaultNotes.Value;

                var defaultHtmlTheme = objects.OfType<SalesInvoiceDefaultHtmlTheme>().SingleOrDefault(x => x.Key == Manager.Serialization.SalesInvoiceDefaultHtmlTheme);
                o.HtmlTheme = defaultHtmlTheme == null ? null : defaultHtmlTheme.HtmlTheme;

                // Looked up among every object in the file. The type checks below choose which
                // fields are copied, and each branch overwrites only the fields it names.
                var source = Source.HasValue ? objects.SingleOrDefault(x => x.Key == Source.Value) : null;

                // Clone of a sales invoice (a new reference, issued today, due as many days later as the original)
                if (source is SalesInvoice)
                {
                    var invoice = (SalesInvoice)source;
                    o.To = invoice.To;
                    o.BillingAddress = invoice.BillingAddress;
                    o.PurchaseOrderNumber = invoice.PurchaseOrderNumber;
                    o.SalesQuoteNumber = invoice.SalesQuoteNumber;
                    o.InvoiceSummary = invoice.InvoiceSummary;
                    // A cloned invoice keeps the original's lines, tax and withholding settings,
                    // custom fields and theme, but gets today's date and the new reference set
                    // above.
                    o.Lines = invoice.Lines;
                    o.AmountsIncludeTax = invoice.AmountsIncludeTax;
                    o.RoundingMethod = invoice.RoundingMethod;
                    o.Notes = invoice.Notes;
                    o.HtmlTheme = invoice.HtmlTheme;
                    o.LatePaymentFees = invoice.LatePaymentFees;
                    o.LatePaymentFeesPercentage = invoice.LatePaymentFeesPercentage;
                    o.WithholdingTaxType = invoice.WithholdingTaxType;
                    o.TdsRate = invoice.TdsRate;
                    o.WithholdingTaxAmount = invoice.WithholdingTaxAmount;
                    // The custom fields go into a new dictionary, so changes to the copy's entries
                    // leave the source's dictionary unchanged.
                    o.CustomFields = invoice.CustomFields == null ? null : new Dictionary<Guid, string>(invoice.CustomFields);
                    if (invoice.DueDate.HasValue)
                    {
                        // Keeps the original's payment term in days. For example, issued 1 Mar and
                        // due 31 Mar is 30 days, so a copy issued 10 Jun is due 10 Jul. Times of
                        // day are dropped before subtracting.
                        o.DueDate = o.IssueDate.AddDays((invoice.DueDate.Value.Date - invoice.IssueDate.Date).TotalDays);
                    }
                }

                // Sales invoice from a sales quote
                if (source is SalesQuote)
                {
                    var quote = (SalesQuote)source;
                    o.To = quote.To;
                    o.BillingAddress = quote.BillingAddress;
                    // The quote's own reference is recorded as the quote number on the invoice.
                    // Notes and theme keep the stored defaults.
                    o.SalesQuoteNumber = quote.Reference;
                    o.InvoiceSummary = quote.QuoteSummary;
                    o.Lines = quote.Lines;
                    o.AmountsIncludeTax = quote.AmountsIncludeTax;
                    o.RoundingMethod = quote.RoundingMethod;
                }

                // Sales invoice from a sales order
                if (source is SalesOrder)
                {
                    var order = (SalesOrder)source;
                    // A sales order supplies no billing address, so the customer's address is
                    // filled in below.
                    o.To = order.Customer;
                    o.InvoiceSummary = order.Summary;
                    o.Lines = order.Lines;
                    o.AmountsIncludeTax = order.AmountsIncludeTax;
                }

                // Sales invoice from a delivery note (the customer's order number is the purchase order number)
                if (source is DeliveryNote)
                {
                    var note = (DeliveryNote)source;
                    // A delivery note sets neither tax-inclusive amounts nor rounding, so the
                    // defaults set above stay.
                    o.To = note.Customer;
                    o.PurchaseOrderNumber = note.OrderNumber;
                    o.InvoiceSummary = note.DeliveryNoteSummary;
                    o.Lines = note.Lines;
                }

                // Sales invoice from a recurring sales invoice (due the template's number of days after today)
                if (source is RecurringSalesInvoice)
                {
                    var recurring = (RecurringSalesInvoice)source;
                    o.To = recurring.To;
                    o.BillingAddress = recurring.BillingAddress;
                    o.InvoiceSummary = recurring.InvoiceSummary;
                    o.Lines = recurring.Lines;
                    o.AmountsIncludeTax = recurring.AmountsIncludeTax;
                    o.RoundingMethod = recurring.RoundingMethod;
                    o.Notes = recurring.Notes;
                    o.HtmlTheme = recurring.HtmlTheme;
                    o.LatePaymentFees = recurring.LatePaymentFees;
                    o.LatePaymentFeesPercentage = recurring.LatePaymentFeesPercentage;
                    if (recurring.DueDateDays.HasValue)
                    {
                        // Counted from today's issue date, not from the template's schedule, so
                        // the result matches what posting the pending recurring invoices would
                        // give for an invoice issued today.
                        o.DueDate = o.IssueDate.AddDays(recurring.DueDateDays.Value);
                    }
                }

                // The customer's billing address where the source gave none
                if (o.To.HasValue && string.IsNullOrWhiteSpace(o.BillingAddress))
                {
                    // Runs after every source branch, so an address copied from a source is kept.
                    // It fills only an empty or whitespace address.
                    var customer = objects.OfType<Customer>().SingleOrDefault(x => x.Key == o.To.Value);
                    if (customer != null)
                    {
                        o.BillingAddress = customer.BillingAddress;
                    }
                }
            }

            // Also applies when editing, so an invoice stored without lines still shows one empty
            // row.
            if (o.Lines == null || o.Lines.Length == 0)
            {
                o.Lines = new TransactionLine[1];
            }
        }

        protected override void InnerGet()
        {
            var objects = Objects.Get(FileID.Value);
            // The tab settings decide whether the sales quote number field is shown.
            var tabs = this.GetTabs(false);

            using (Div(style: "float: right"))
            {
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

                // The customer's purchase order
                using (Div(@class: "form-group"))
                {
                    using (Label())
                    {
                        Write(Strings.PurchaseOrderNumber);
                    }

                    using (Div(@class: "input-group", style: "margin-bottom: 0px"))
                    {
                        using (Span(@class: "input-group-addon"))
                        {
                            Write("#");
                        }

                        InputText(@class: "form-control input-sm", style: "width: 80px; text-align: center", placeholder: Strings.Optional, dataBindValue: "value: PurchaseOrderNumber");
                    }
                }

                // The sales quote invoiced
                if (tabs.SalesQuotes.Visible)
                {
                    using (Div(@class: "form-group"))
                    {
                        using (Label())
                        {
                            Write(Strings.SalesQuote);
                        }

                        using (Div(@class: "input-group", style: "margin-bottom: 0px"))
                        {
                            using (Span(@class: "input-group-addon"))
                            {
                                Write("#");
                            }

                            InputText(@class: "form-control input-sm", style: "width: 80px; text-align: center", placeholder: Strings.Optional, dataBindValue: "value: SalesQuoteNumber");
                        }
                    }
                }

                // The tax-inclusive checkbox appears only when the file has tax codes. Its "set
                // default" link carries a referrer so the settings form returns to this invoice.
                if (Manager.Query.TaxCodes.HasTaxCodes(Objects, FileID.Value))
                {
                    using (Div(@class: "form-group"))
                    {
                        using (Label(@class: "checkbox", style: "margin-bottom: 0px; min-height: 0px"))
                        {
                            InputCheckbox(style: "margin-top: 2px", dataBindValue: "checked: AmountsIncludeTax");
                            Write(Strings.AmountsAreTaxInclusive);
                        }

                        using (Div(style: "padding-left: 20px; font-size: 11px"))
                        using (A(new SalesInvoiceAmountsTaxInclusiveDefaultForm { FileID = FileID, Key = Manager.Serialization.SalesInvoiceAmountsTaxInclusiveDefault, Referrer = ToReferrer() }.ToUrl()))
                        {
                            Write(Strings.SetDefault);
                        }
                    }
                }

                using (Div(@class: "form-group"))
                {
                    using (Label())
                    {
                        Write(Strings.RoundingMethod);
                    }

                    // The rounding choice is stored as the enum member's name.
                    using (Div(@class: "controls"))
                    using (Select(dataBindValue: "select2value: RoundingMethod", attributes: new[] { Tuple.Create("width", "200px") }))
                    {
                        Option(value: RoundingMethod.None.ToString(), name: Strings.None);
                        Option(value: RoundingMethod.Nearest.ToString(), name: Strings.RoundToNearest);
                        Option(value: RoundingMethod.RoundDown.ToString(), name: Strings.RoundDown);
                    }
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Issue_date);
                }

                using (Div(@class: "controls"))
                {
                    InputDate("IssueDate");
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Due_date);
                }

                using (Div(@class: "controls"))
                {
                    InputDate("DueDate");
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Customer);
                }

                using (Div(@class: "controls"))
                {
                    // The picker's items come from SalesInvoiceContactAutocomplete. Each item
                    // carries an id and a currency, which the address script and the lines'
                    // currency expression read.
                    InputItemAutocomplete("To", style: "width: 300px", autocomplete: new SalesInvoiceContactAutocomplete { FileID = FileID }.ToUrl());
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Billing_address);
                }

                Textarea(@class: "form-control input-sm", style: "width: 300px; height: 100px", dataBindValue: "value: BillingAddress");
            }

            // A customer picked fills in the billing address
            using (Script())
            {
                // Builds a JavaScript object literal mapping each customer key to its JS-encoded
                // billing address. Inactive customers are included too, so a customer already on
                // the invoice still maps to an address.
                var addresses = objects.OfType<Customer>().Select(x => "\"" + x.Key.ToString() + "\": " + (x.BillingAddress ?? string.Empty).EncodeJsString());
                Write("(function() { var addresses = { " + string.Join(", ", addresses) + " }; ");
                // Picking a customer replaces the billing address, but not while the view model is
                // first loading (which would overwrite a stored address), not when the picker is
                // cleared, and not for a key with no entry.
                Write("viewModel.To.subscribe(function(data) { if (viewModelInit || data == null) return; if (addresses.hasOwnProperty(data.id)) viewModel.BillingAddress(addresses[data.id]); }); })();");
            }

            // Ends the right-hand float, so the fields below start under both columns.
            using (Div(style: "clear: both"))
            {
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.InvoiceSummary);
                }

                InputText(@class: "form-control input-sm", style: "width: 500px", placeholder: Strings.Optional, dataBindValue: "value: InvoiceSummary, valueUpdate:'afterkeydown'");
            }

            // The lines editor takes its currency from the chosen customer's "currency" as sent by
            // the autocomplete. The flags choose which columns and account kinds the lines offer.
            this.DisplayLines(
                propertyName: "Lines",
                fileId: FileID,
                descriptionColumn: true,
                unitPriceColumn: true,
                salesInvoiceItemColumn: true,
                amountColumn: true,
                discountColumn: true,
                salesOfInventoryItems: true,
                accountColumn: true,
                qtyColumn: true,
                fixedAssets: true,
                workInProgressIncome: true,
                multiline: true,
                billableExpensesWithoutSubaccount: true,
                currencyExpression: "To().currency",
                intangibleAssets: true);

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.WithholdingTax);
                }

                using (Table())
                using (Tr())
                {
                    using (Td(style: "padding-right: 5px"))
                    using (Select(dataBindValue: "select2value: WithholdingTaxType", attributes: new[] { Tuple.Create("width", "100px") }))
                    {
                        // Withholding tax is either a percentage rate or a fixed amount.
                        Option(value: WithholdingTaxType.Rate.ToString(), name: Strings.Rate);
                        Option(value: WithholdingTaxType.Amount.ToString(), name: Strings.Amount);
                    }

                    // The rate box shows whenever the type is not Amount, including before a type
                    // is chosen. The amount box below shows only for Amount.
                    using (Td(dataBindValue: "visible: WithholdingTaxType() != '" + WithholdingTaxType.Amount.ToString() + "'"))
                    using (Div(@class: "input-group", style: "margin-bottom: 0px; width: 100px"))
                    {
                        InputText(@class: "form-control input-sm", style: "width: 60px; text-align: center", placeholder: "0", dataBindValue: "value: TdsRate");
                        using (Span(@class: "input-group-addon input-sm"))
                        {
                            Write("%");
                        }
                    }

                    using (Td(dataBindValue: "visible: WithholdingTaxType() == '" + WithholdingTaxType.Amount.ToString() + "'"))
                    {
                        InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right", placeholder: "0", dataBindValue: "value: WithholdingTaxAmount");
                    }
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.LatePaymentFees);
                }

                using (Table())
                using (Tr())
                {
                    using (Td(style: "padding-right: 5px"))
                    using (Select(dataBindValue: "select2value: LatePaymentFees", attributes: new[] { Tuple.Create("width", "150px") }))
                    {
                        Option(value: Manager.Model.Enums.LatePaymentFees.DoNotCharge.ToString(), name: Strings.DoNotCharge);
                        Option(value: Manager.Model.Enums.LatePaymentFees.ChargePercentageMonthly.ToString(), name: Strings.ChargeMonthly);
                    }

                    // The monthly percentage box shows only when late fees are charged; the value
                    // stays bound either way.
                    using (Td(dataBindValue: "visible: LatePaymentFees() == '" + Manager.Model.Enums.LatePaymentFees.ChargePercentageMonthly.ToString() + "'"))
                    using (Div(@class: "input-group", style: "margin-bottom: 0px; width: 100px"))
                    {
                        InputText(@class: "form-control input-sm", style: "width: 60px; text-align: center", dataBindValue: "value: LatePaymentFeesPercentage");
                        using (Span(@class: "input-group-addon input-sm"))
                        {
                            Write("%");
                        }
                    }
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Notes);
                    using (Span(style: "font-size: 11px; font-weight: normal; margin-left: 5px"))
                    {
                        Write("(");
                        // Opens the default-notes settings form and returns here through the
                        // referrer.
                        using (A(new SalesInvoiceDefaultNotesForm { FileID = FileID, Key = Manager.Serialization.SalesInvoiceDefaultNotes, Referrer = ToReferrer() }.ToUrl()))
                        {
                            Write(Strings.SetDefault);
                        }
                        Write(")");
                    }
                }

                Textarea(@class: "form-control input-sm", style: "width: 500px; height: 100px", dataBindValue: "value: Notes");
            }

            // The same combined, name-sorted list of print and view templates as the default-theme
            // form. The whole field is hidden when the file has neither kind.
            var themes = objects.OfType<SalesInvoicePrintTemplate>().Select(x => new { x.Key, x.Name })
                .Concat(objects.OfType<ViewTemplate>().Select(x => new { x.Key, x.Name }))
                .OrderBy(x => x.Name)
                .ToArray();

            if (themes.Length > 0)
            {
                using (Div(@class: "form-group"))
                {
                    using (Label())
                    {
                        Write("HTML Theme");
                        using (Span(style: "font-size: 11px; font-weight: normal; margin-left: 5px"))
                        {
                            Write("(");
                            using (A(new SalesInvoiceDefaultHtmlThemeForm { FileID = FileID, Key = Manager.Serialization.SalesInvoiceDefaultHtmlTheme, Referrer = ToReferrer() }.ToUrl()))
                            {
                                Write(Strings.SetDefault);
                            }
                            Write(")");
                        }
                    }

                    using (Div(@class: "controls"))
                    using (Select(dataBindValue: "select2data: HtmlTheme", attributes: new[] { Tuple.Create("placeholder", Strings.None), Tuple.Create("width", "300px") }))
                    {
                        // The empty option lets the select show the "None" placeholder and lets
                        // the theme be cleared.
                        Option();

                        foreach (var theme in themes)
                        {
                            Option(value: theme.Key.ToString(), name: theme.Name);
                        }
                    }
                }
            }
        }

        // Billable expenses on the lines get their own key (as on purchase invoices, payments and journal entries).
        protected override void BeforeCreateOrUpdate(SalesInvoice o)
        {
            // Each line on the billable expenses asset account that names a customer is given a
            // Disbursement key if it has none. Lines that already have one keep it across later
            // saves, and lines with no customer get none.
            if (o.Lines != null)
            {
                foreach (var line in o.Lines)
                {
                    if (line != null && line.Account == ChartOfAccounts.BillableExpensesAssetAccount && line.Customer.HasValue && !line.Disbursement.HasValue)
                    {
                        line.Disbursement = Guid.NewGuid();
                    }
                }
            }
        }
    }
}
