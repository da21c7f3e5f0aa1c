/*
 * Edits a DeliveryNote. For a new note, PreGet fills in today's date, the next number and one
 * blank line, then copies fields from the object whose key is Source, depending on its type. It
 * falls back to the customer's billing address when no address was copied. InnerGet writes the
 * form, including a script that swaps in a customer's billing address whenever the customer
 * changes. BeforeCreateOrUpdate drops blank lines and gives inventory lines a default account and
 * description. GetLines keeps only what a delivery note needs of another document's lines.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.DeliveryNotes
{
    using System;
    using System.Linq;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;
    using ManagerServer.HttpHandlers.Special;

    // A delivery note: customer, delivery address, order and invoice numbers, and lines of inventory items (or
    // descriptions) with quantities. A new one takes the next number, or copies the delivery note it clones, or the
    // sales invoice, sales order or sales quote it is made from (Source).
    sealed class DeliveryNoteForm : Form<DeliveryNote>
    {
        /// <summary>
        /// Key of the object to copy from. A key of any other type, or one that matches nothing,
        /// leaves the new note with only its defaults.
        /// </summary>
        public Guid? Source;

        protected override string Text
        {
            get { return Strings.DeliveryNote; }
        }

        /// <summary>
        /// The delivery date serves as the note's transaction date.
        /// </summary>
        protected override DateTime? GetTransactionDate(DeliveryNote o)
        {
            return o.DeliveryDate;
        }

        protected override void PreGet(DeliveryNote o)
        {
            if (!Key.HasValue)
            {
                var objects = Objects.Get(FileID.Value);
                var customers = objects.OfType<Customer>().ToDictionary(x => x.Key);

                o.DeliveryDate = DateTimeWithTimeZone.Today;
                // GetNextReference is given every existing DeliveryNoteNumber, empty ones
                // included.
                o.DeliveryNoteNumber = References.GetNextReference(objects.OfType<DeliveryNote>().Select(x => x.DeliveryNoteNumber));
                // One empty line, so the lines table has a row to type into.
                o.Lines = new TransactionLine[1];

                // SingleOrDefault returns null when no object has the key and throws if two share
                // it.
                var source = Source.HasValue ? objects.SingleOrDefault(x => x.Key == Source.Value) : null;
                // Each source type is checked with its own if on the runtime type. A cloned note
                // also passes on Notes and CustomFields, which the other sources leave unset.
                if (source is DeliveryNote)
                {
                    var note = (DeliveryNote)source;
                    o.Customer = note.Customer;
                    o.DeliveryAddress = note.DeliveryAddress;
                    o.OrderNumber = note.OrderNumber;
                    o.InvoiceNumber = note.InvoiceNumber;
                    o.DeliveryNoteSummary = note.DeliveryNoteSummary;
                    o.Lines = GetLines(note.Lines);
                    o.Notes = note.Notes;
                    o.CustomFields = note.CustomFields;
                }
                if (source is SalesInvoice)
                {
                    var invoice = (SalesInvoice)source;
                    // From an invoice, its reference becomes the invoice number and its purchase
                    // order number becomes the order number.
                    o.Customer = invoice.To;
                    o.DeliveryAddress = invoice.BillingAddress;
                    o.OrderNumber = invoice.PurchaseOrderNumber;
                    o.InvoiceNumber = invoice.Reference;
                    o.DeliveryNoteSummary = invoice.InvoiceSummary;
                    o.Lines = GetLines(invoice.Lines);
                }
                if (source is SalesOrder)
                {
                    var order = (SalesOrder)source;
                    // A sales order gives no address, so the billing-address fallback below fills
                    // it.
                    o.Customer = order.Customer;
                    o.OrderNumber = order.Reference;
                    o.DeliveryNoteSummary = order.Summary;
                    o.Lines = GetLines(order.Lines);
                }
                if (source is SalesQuote)
                {
                    var quote = (SalesQuote)source;
                    // A quote gives no order or invoice number.
                    o.Customer = quote.To;
                    o.DeliveryAddress = quote.BillingAddress;
                    o.DeliveryNoteSummary = quote.QuoteSummary;
                    o.Lines = GetLines(quote.Lines);
                }

                // the customer's billing address where the document names no address
                if (string.IsNullOrWhiteSpace(o.DeliveryAddress) && o.Customer.HasValue && customers.ContainsKey(o.Customer.Value))
                    o.DeliveryAddress = customers[o.Customer.Value].BillingAddress;
            }

            // Also covers saved notes with no lines, so the table always has at least one row.
            if (o.Lines == null || o.Lines.Length == 0)
                o.Lines = new TransactionLine[1];
        }

        // what a delivery note keeps of a document's lines: the item, description and quantity (and the account, by
        // which a purchase order or invoice copied from the delivery note knows the inventory lines)
        static TransactionLine[] GetLines(TransactionLine[] lines)
        {
            // A null list gives no lines, and null entries are skipped. Every other field of the
            // source lines, such as amounts, is left out of the new lines.
            return (lines ?? new TransactionLine[0])
                .Where(x => x != null)
                .Select(x => new TransactionLine { Account = x.Account, InventoryItem = x.InventoryItem, Description = x.Description, Qty = x.Qty })
                .ToArray();
        }

        protected override void InnerGet()
        {
            // Sorted by name for the customer select; also the source of the address map in the
            // script.
            var customers = Objects.Get(FileID.Value).OfType<Customer>().OrderBy(x => x.Name).ToArray();

            using (Div(style: "float: right"))
            {
                using (Div(@class: "form-group"))
                {
                    using (Label())
                        Write(Strings.OrderNumber);
                    using (Div(@class: "input-group", style: "margin-bottom: 0px"))
                    {
                        using (Span(@class: "input-group-addon"))
                            Write("#");
                        InputText(@class: "form-control input-sm", style: "width: 100px; text-align: center", placeholder: Strings.Optional, dataBindValue: "value: OrderNumber");
                    }
                }

                using (Div(@class: "form-group"))
                {
                    using (Label())
                        Write(Strings.InvoiceNumber);
                    using (Div(@class: "input-group", style: "margin-bottom: 0px"))
                    {
                        using (Span(@class: "input-group-addon"))
                            Write("#");
                        InputText(@class: "form-control input-sm", style: "width: 100px; text-align: center", placeholder: Strings.Optional, dataBindValue: "value: InvoiceNumber");
                    }
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.DeliveryDate);
                using (Div(@class: "controls"))
                    InputDate("DeliveryDate");
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.DeliveryNoteReference);
                using (Div(@class: "input-group", style: "margin-bottom: 0px"))
                {
                    using (Span(@class: "input-group-addon"))
                        Write("#");
                    // The number is free text; the Delivery notes list pads it to sort it.
                    InputText(@class: "form-control input-sm", style: "width: 80px; text-align: center", dataBindValue: "value: DeliveryNoteNumber");
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Customer);
                using (Div(@class: "controls"))
                using (Select(style: "width: 300px", dataBindValue: "select2data: Customer", attributes: new[] { Tuple.Create("placeholder", " "), Tuple.Create("width", "300px") }))
                {
                    // The empty option lets the select show its blank placeholder and leave the
                    // note without a customer.
                    Option();
                    foreach (var customer in customers)
                        Option(value: customer.Key.ToString(), name: customer.Name);
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.DeliveryAddress);
                Textarea(@class: "form-control input-sm", style: "width: 300px; height: 100px", dataBindValue: "value: DeliveryAddress");
            }

            // the customer's billing address when a customer is chosen
            using (Script())
                Write("var deliveryAddresses = { " + string.Join(", ", customers.Where(x => !string.IsNullOrWhiteSpace(x.BillingAddress)).Select(x => "\"" + x.Key + "\": " + x.BillingAddress.EncodeJsString())) + " };" +
                    " viewModel.Customer.subscribe(function(value) { if (value != null) viewModel.DeliveryAddress(deliveryAddresses[value.id] || ''); });");

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.DeliveryNoteSummary);
                InputText(@class: "form-control input-sm", style: "width: 500px", placeholder: Strings.Optional, dataBindValue: "value: DeliveryNoteSummary");
            }

            // the lines: an inventory item (its name stands for an empty description), a description, a quantity
            using (Div(@class: "form-group"))
            using (Table())
            {
                using (THead())
                using (Tr())
                {
                    using (Th(style: "text-align: left; min-width: 250px"))
                    using (Label())
                        Write(Strings.InventoryItem);
                    using (Th(style: "text-align: left"))
                    using (Label())
                        Write(Strings.Description);
                    using (Th(style: "text-align: center"))
                    using (Label())
                        Write(Strings.Qty);
                    using (Th())
                    {
                    }
                }

                // One table row for each entry of the Lines array.
                using (TBody("foreach: Lines"))
                using (Tr())
                {
                    // The item picker loads its choices from the InventoryOnHandItemAutocomplete
                    // URL.
                    using (Td(style: "vertical-align: top; padding-right: 5px"))
                        InputHidden(dataBindValue: "select2data: InventoryItem", attributes: new[]
                        {
                            Tuple.Create("placeholder", Strings.InventoryItem),
                            Tuple.Create("width", "250px"),
                            Tuple.Create("autocomplete", new InventoryOnHandItemAutocomplete { FileID = FileID }.ToUrl()),
                        });
                    using (Td(style: "vertical-align: top; padding-right: 5px"))
                        Textarea(@class: "form-control input-sm autosize", style: "height: 20px; width: 300px; margin-bottom: 0px; resize: none", dataBindValue: "value: Description, autosize: Description, attr: { placeholder: InventoryItem() != null ? InventoryItem().text : '' }");
                    using (Td(style: "vertical-align: top; padding-right: 5px"))
                        InputText(@class: "form-control input-sm", style: "width: 80px; text-align: center; margin-bottom: 0px", placeholder: "1", dataBindValue: "value: Qty");
                    // The remove link is hidden while one line is left, so the form keeps at least
                    // one row.
                    using (Td(style: "vertical-align: top; padding-left: 5px; padding-top: 5px"))
                    using (A("#", @class: "close", style: "font-size: 24px; float: none", dataBindValue: "click: $root.RemoveLines, visible: $root.Lines().length > 1"))
                        Write("&times;");
                }
            }

            using (Div(@class: "form-group"))
            using (Button(@class: "btn btn-default btn-xs", dataBindValue: "click: AddLines"))
                Write(Strings.AddLine);

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Notes);
                Textarea(@class: "form-control input-sm", style: "width: 500px; height: 100px", placeholder: Strings.DeliveryNoteInstructions, dataBindValue: "value: Notes");
            }
        }

        // empty lines are left out; a line of an inventory item is a sale of it and, without a description, is
        // described by the item (the printed delivery note shows descriptions)
        protected override void BeforeCreateOrUpdate(DeliveryNote o)
        {
            // Items by key, for the descriptions filled in below.
            var items = Objects.Get(FileID.Value).OfType<InventoryItem>().ToDictionary(x => x.Key);
            // A line is kept if it has an item, a non-blank description or a quantity. For
            // example, a line with only Qty 3 stays, while one whose description is only spaces
            // goes.
            o.Lines = (o.Lines ?? new TransactionLine[0])
                .Where(x => x != null && (x.InventoryItem.HasValue || !string.IsNullOrWhiteSpace(x.Description) || x.Qty.HasValue))
                .ToArray();
            foreach (var line in o.Lines.Where(x => x.InventoryItem.HasValue))
            {
                // An account already on the line, such as one copied by GetLines, is kept.
                if (line.Account == null)
                    line.Account = ChartOfAccounts.InventorySales;
                if (string.IsNullOrWhiteSpace(line.Description) && items.ContainsKey(line.InventoryItem.Value))
                    line.Description = (items[line.InventoryItem.Value].Code + " " + items[line.InventoryItem.Value].Name).Trim();
            }
        }
    }
}
