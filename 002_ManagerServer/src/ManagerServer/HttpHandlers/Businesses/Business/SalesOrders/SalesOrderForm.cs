/*
 * Builds the edit form for a sales order and fills in a new order before the form is shown. PreGet
 * runs first: for an order without a key it sets today's date, the next number, the saved
 * tax-inclusive default and one blank line, and then lays fields from the order or quote named by
 * Source over them. InnerGet then writes the inputs bound to those fields. WriteCustomerSelect
 * writes the customer picker, and the customer chosen there sets the currency the lines are shown
 * in.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.SalesOrders
{
    using System;
    using System.Linq;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;
    using ManagerServer.Helpers.Forms;
    using ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices;

    // A sales order: customer, summary and lines; a new one takes the next number and the tax-inclusive default, or
    // the order it clones, or the customer, summary and lines of the sales quote it is copied from (Source).
    sealed class SalesOrderForm : Form<SalesOrder>
    {
        /// <summary>
        /// Key of an object to start a new order from; only a sales order or a sales quote is used,
        /// and the key is ignored when an existing order is being edited.
        /// </summary>
        public Guid? Source;

        protected override string Text
        {
            get { return Strings.SalesOrder; }
        }

        protected override DateTime? GetTransactionDate(SalesOrder o)
        {
            return o.Date;
        }

        protected override void PreGet(SalesOrder o)
        {
            // Defaults and copying apply only to a new order; an existing order is shown as it is
            // stored.
            if (!Key.HasValue)
            {
                var objects = Objects.Get(FileID.Value);

                o.Date = DateTimeWithTimeZone.Today;
                // The number is computed from the file's existing order references; the date and
                // number are never taken from Source, so a copy gets today's date and a new
                // number.
                o.Reference = References.GetNextReference(objects.OfType<SalesOrder>().Select(x => x.Reference));
                // Uses the saved default setting under its fixed key, or the Value of a newly
                // created setting when none has been saved.
                o.AmountsIncludeTax = (objects.OfType<SalesInvoiceAmountsTaxInclusiveDefault>().SingleOrDefault(x => x.Key == Serialization.SalesInvoiceAmountsTaxInclusiveDefault) ?? new SalesInvoiceAmountsTaxInclusiveDefault()).Value;
                o.Lines = new TransactionLine[1];

                // The search covers objects of every type, so the type tests below decide what
                // gets copied; a key that matches nothing, or matches another type, leaves the
                // defaults in place.
                var source = Source.HasValue ? objects.SingleOrDefault(x => x.Key == Source.Value) : null;
                if (source is SalesOrder)
                {
                    var order = (SalesOrder)source;
                    o.Customer = order.Customer;
                    o.Summary = order.Summary;
                    // DeepClone gives the new order its own line objects, so editing them cannot
                    // change the source order's lines.
                    o.Lines = ProtoBuf.Serializer.DeepClone(order.Lines);
                    o.AmountsIncludeTax = order.AmountsIncludeTax;
                    o.CustomFields = order.CustomFields;
                }
                if (source is SalesQuote)
                {
                    var quote = (SalesQuote)source;
                    // A quote's To and QuoteSummary become the order's Customer and Summary; the
                    // quote's custom fields are not copied.
                    o.Customer = quote.To;
                    o.Summary = quote.QuoteSummary;
                    o.Lines = ProtoBuf.Serializer.DeepClone(quote.Lines);
                    o.AmountsIncludeTax = quote.AmountsIncludeTax;
                }
            }

            // This also runs for existing orders: an order stored with null or zero lines gets one
            // empty line, so the lines table has a row to edit.
            if (o.Lines == null || o.Lines.Length == 0)
                o.Lines = new TransactionLine[1];
        }

        protected override void InnerGet()
        {
            // The tax-inclusive checkbox and its Set default link appear only when the file has
            // tax codes.
            if (Manager.Query.TaxCodes.HasTaxCodes(Objects, FileID.Value))
            {
                using (Div(style: "float: right"))
                using (Div(@class: "form-group"))
                {
                    using (Label(@class: "checkbox", style: "margin-bottom: 0px; min-height: none"))
                    {
                        InputCheckbox(style: "margin-top: 2px", dataBindValue: "checked: AmountsIncludeTax");
                        Write(Strings.AmountsAreTaxInclusive);
                    }
                    using (Div(style: "padding-left: 20px; font-size: 11px"))
                    using (A(new SalesInvoiceAmountsTaxInclusiveDefaultForm { FileID = FileID, Key = Serialization.SalesInvoiceAmountsTaxInclusiveDefault, Referrer = ToReferrer() }.ToUrl()))
                        Write(Strings.SetDefault);
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Date);
                using (Div(@class: "controls"))
                    InputDate("Date");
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
                    WriteCustomerSelect("Customer");
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Summary);
                InputText(@class: "form-control input-sm", style: "width: 500px", placeholder: Strings.Optional, dataBindValue: "value: Summary");
            }

            // Customer() is the customer select's bound value, so the lines follow the currency of
            // the chosen customer.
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
                currencyExpression: "Customer().currency");
        }

        // a select of the customers (with their currency, for the lines' amounts) bound to the field
        void WriteCustomerSelect(string field)
        {
            var baseCurrency = Manager.Query.BaseCurrency.GetBaseCurrency(Objects, FileID.Value);
            var codes = Manager.Model.Master.Currencies.Values.ToDictionary(x => x.Key, x => x.Code);

            using (Select(style: "width: 300px", dataBindValue: "select2data: " + field, attributes: new[] { Tuple.Create("placeholder", " "), Tuple.Create("width", "300px") }))
            {
                // An empty first option lets the select start with no customer.
                Option();
                foreach (var customer in Objects.Get(FileID.Value).OfType<Customer>().OrderBy(x => x.Name))
                {
                    // Without a base currency, every option gets a null currency; with one, a
                    // customer that has no currency of its own falls back to the base currency.
                    var currency = baseCurrency.HasValue ? customer.Currency ?? baseCurrency.Value : (Guid?)null;
                    // The attribute holds the code from the master currency list, or null when the
                    // key is missing from that list.
                    Option(value: customer.Key.ToString(), name: customer.Name, attributes: new[] { Tuple.Create("currency", currency.HasValue && codes.ContainsKey(currency.Value) ? codes[currency.Value] : null) });
                }
            }
        }
    }
}
