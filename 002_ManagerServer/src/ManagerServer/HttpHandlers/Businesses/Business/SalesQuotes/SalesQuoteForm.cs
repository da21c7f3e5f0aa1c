/*
 * Builds the edit form for a sales quote and fills in a new quote before the form is shown. PreGet
 * runs first: for a quote without a key it sets today's issue date, the next number, the saved
 * tax-inclusive default, the saved default notes and one blank line. It then copies the other
 * fields of the quote named by Source over these. InnerGet loads the customers once, in name
 * order, and shares them between the customer select and a script that fills in the billing
 * address when a customer is picked.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.SalesQuotes
{
    using System;
    using System.Linq;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using ManagerServer.Extensions;
    using ManagerServer.Helpers.Forms;

    // A sales quote: customer, billing address, lines and notes; a new one takes the next number, the default notes and
    // the tax-inclusive default, or everything of the quote it clones (Source).
    sealed class SalesQuoteForm : Form<SalesQuote>
    {
        /// <summary>
        /// Key of a sales quote to clone into a new quote; it is ignored when an existing quote is
        /// being edited, or when no quote has that key.
        /// </summary>
        public Guid? Source;

        protected override string Text
        {
            get { return Strings.SalesQuote; }
        }

        protected override DateTime? GetTransactionDate(SalesQuote o)
        {
            return o.IssueDate;
        }

        protected override void PreGet(SalesQuote o)
        {
            // Defaults and cloning apply only to new quotes.
            if (!Key.HasValue)
            {
                var objects = Objects.Get(FileID.Value);

                o.IssueDate = DateTimeWithTimeZone.Today;
                // The number is computed from the file's existing quote references; the issue date
                // and number are not copied from Source, so a clone gets today's date and a new
                // number.
                o.Reference = References.GetNextReference(objects.OfType<SalesQuote>().Select(x => x.Reference));
                o.AmountsIncludeTax = (objects.OfType<SalesInvoiceAmountsTaxInclusiveDefault>().SingleOrDefault(x => x.Key == Serialization.SalesInvoiceAmountsTaxInclusiveDefault) ?? new SalesInvoiceAmountsTaxInclusiveDefault()).Value;
                // Uses the saved default notes, or the Value of a new setting when none has been
                // saved; a clone replaces these with its source's notes.
                o.Notes = (objects.OfType<SalesQuoteDefaultNotes>().SingleOrDefault(x => x.Key == Serialization.SalesQuoteDefaultNotes) ?? new SalesQuoteDefaultNotes()).Value;
                o.Lines = new TransactionLine[1];

                // Only sales quotes are searched, so a key that belongs to another kind of object
                // leaves the defaults in place.
                var source = Source.HasValue ? objects.OfType<SalesQuote>().SingleOrDefault(x => x.Key == Source.Value) : null;
                if (source != null)
                {
                    o.To = source.To;
                    o.BillingAddress = source.BillingAddress;
                    o.QuoteSummary = source.QuoteSummary;
                    // DeepClone gives the clone its own line objects, so editing its lines leaves
                    // the source's lines unchanged.
                    o.Lines = ProtoBuf.Serializer.DeepClone(source.Lines);
                    o.AmountsIncludeTax = source.AmountsIncludeTax;
                    o.RoundingMethod = source.RoundingMethod;
                    o.Notes = source.Notes;
                    o.CustomDocumentHeader = source.CustomDocumentHeader;
                    o.DocumentHeader = source.DocumentHeader;
                    o.CustomFields = source.CustomFields;
                }
            }

            // This also applies to stored quotes: null or empty lines become one empty line, so
            // the table has a row to edit.
            if (o.Lines == null || o.Lines.Length == 0)
                o.Lines = new TransactionLine[1];
        }

        protected override void InnerGet()
        {
            // Loaded once and ordered by name; the same array feeds both the select and the
            // billing-address script below.
            var customers = Objects.Get(FileID.Value).OfType<Customer>().OrderBy(x => x.Name).ToArray();

            using (Div(style: "float: right"))
            {
                // The tax-inclusive checkbox and its Set default link are written only when the
                // file has tax codes.
                if (Manager.Query.TaxCodes.HasTaxCodes(Objects, FileID.Value))
                {
                    using (Div(@class: "form-group"))
                    {
                        using (Label(@class: "checkbox", style: "margin-bottom: 0px; min-height: none"))
                        {
                            InputCheckbox(style: "margin-top: 2px", dataBindValue: "checked: AmountsIncludeTax");
                            Write(Strings.AmountsAreTaxInclusive);
                        }
                        using (Div(style: "padding-left: 20px; font-size: 11px"))
                        using (A(new SalesQuoteAmountsTaxInclusiveDefaultForm { FileID = FileID, Key = Serialization.SalesInvoiceAmountsTaxInclusiveDefault, Referrer = ToReferrer() }.ToUrl()))
                            Write(Strings.SetDefault);
                    }
                }

                using (Div(@class: "form-group"))
                {
                    using (Label())
                        Write(Strings.RoundingMethod);
                    using (Div(@class: "controls"))
                    using (Select(style: "width: 200px", dataBindValue: "select2value: RoundingMethod"))
                    {
                        // Each option's value is a RoundingMethod member name, for example
                        // "Nearest".
                        Option(value: RoundingMethod.None.ToString(), name: Strings.None);
                        Option(value: RoundingMethod.Nearest.ToString(), name: Strings.RoundToNearest);
                        Option(value: RoundingMethod.RoundDown.ToString(), name: Strings.RoundDown);
                    }
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Issue_date);
                using (Div(@class: "controls"))
                    InputDate("IssueDate");
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Reference);
                using (Div(@class: "input-group", style: "margin-bottom: 0px"))
                {
                    using (Span(@class: "input-group-addon"))
                        Write("#");
                    InputText(@class: "form-control input-sm", style: "width: 80px; text-align: center", dataBindValue: "value: Reference");
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Customer);
                using (Div(@class: "controls"))
                    WriteCustomerSelect("To", customers);
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Billing_address);
                // The script after this field replaces the text here whenever the customer
                // changes. Its map holds only customers whose address is not blank, so picking a
                // customer without an address sets an empty string, while a null selection leaves
                // the text as it is. Each address is written through EncodeJsString with no quotes
                // added around it, so that call's output forms the whole JavaScript literal.
                Textarea(@class: "form-control input-sm", style: "width: 300px; height: 100px", dataBindValue: "value: BillingAddress");
            }

            // the customer's billing address when a customer is chosen
            using (Script())
                Write("var billingAddresses = { " + string.Join(", ", customers.Where(x => !string.IsNullOrWhiteSpace(x.BillingAddress)).Select(x => "\"" + x.Key + "\": " + x.BillingAddress.EncodeJsString())) + " };" +
                    " viewModel.To.subscribe(function(value) { if (value != null) viewModel.BillingAddress(billingAddresses[value.id] || ''); });");

            using (Div(@class: "form-group"))
            {
                using (Label(@class: "checkbox", style: "margin-bottom: 0px; min-height: none"))
                {
                    InputCheckbox(style: "margin-top: 2px", dataBindValue: "checked: CustomDocumentHeader");
                    Write(Strings.CustomHeader);
                }
                // The header text box is shown only while the custom-header checkbox is ticked,
                // and its placeholder is the Quote label.
                using (Div(dataBindValue: "visible: CustomDocumentHeader"))
                    InputText(@class: "form-control input-sm", style: "width: 300px", placeholder: Strings.Quote, dataBindValue: "value: DocumentHeader");
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.QuoteSummary);
                InputText(@class: "form-control input-sm", style: "width: 500px", placeholder: Strings.Optional, dataBindValue: "value: QuoteSummary");
            }

            // The lines follow the currency of the customer chosen in the To select.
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
                workInProgressIncome: true,
                multiline: true,
                currencyExpression: "To().currency");

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Notes);
                    using (Span(style: "font-size: 11px; font-weight: normal; margin-left: 5px"))
                    {
                        Write("(");
                        // Opens the default-notes form, which returns here through the referrer.
                        using (A(new SalesQuoteDefaultNotesForm { FileID = FileID, Key = Serialization.SalesQuoteDefaultNotes, Referrer = ToReferrer() }.ToUrl()))
                            Write(Strings.SetDefault);
                        Write(")");
                    }
                }
                Textarea(@class: "form-control input-sm", style: "width: 500px; height: 100px", dataBindValue: "value: Notes");
            }
        }

        // a select of the customers (with their currency, for the lines' amounts) bound to the field
        void WriteCustomerSelect(string field, Customer[] customers)
        {
            var baseCurrency = Manager.Query.BaseCurrency.GetBaseCurrency(Objects, FileID.Value);
            var codes = Manager.Model.Master.Currencies.Values.ToDictionary(x => x.Key, x => x.Code);

            using (Select(style: "width: 300px", dataBindValue: "select2data: " + field, attributes: new[] { Tuple.Create("placeholder", " "), Tuple.Create("width", "300px") }))
            {
                // An empty first option lets the select start with no customer.
                Option();
                foreach (var customer in customers)
                {
                    // Without a base currency, every option gets a null currency; with one, a
                    // customer that has no currency of its own falls back to it, so such a
                    // customer shows the base currency's code.
                    var currency = baseCurrency.HasValue ? customer.Currency ?? baseCurrency.Value : (Guid?)null;
                    // A currency key that is missing from the master list gives a null attribute
                    // instead of an exception.
                    Option(value: customer.Key.ToString(), name: customer.Name, attributes: new[] { Tuple.Create("currency", currency.HasValue && codes.ContainsKey(currency.Value) ? codes[currency.Value] : null) });
                }
            }
        }
    }
}
