/*
 * Fills the Delivery notes table with six fixed columns, followed by one column for each
 * delivery-note custom field marked to show on lists. GetColumns and GetRows both call
 * GetCustomFields, so the extra columns and cells come out in the same order. Rows run newest
 * first, each with an edit link and a view link.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.DeliveryNotes
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;

    // The Delivery notes tab: each delivery note with its date, number, customer, order and invoice numbers and summary.
    sealed class DeliveryNotes : Table2
    {
        protected override string GetTitle()
        {
            return Strings.DeliveryNotes;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[]
            {
                new TitleButton { Name = Strings.NewDeliveryNote, HttpHandler = new DeliveryNoteForm { FileID = FileID, Referrer = new DeliveryNoteView { FileID = FileID }.ToReferrer(), AppendKeyToReferrer = true } }
            };
        }

        CustomField[] GetCustomFields()
        {
            // Custom fields name their document type by GUID; this is the GUID that stands for
            // DeliveryNote.
            var type = Serialization.GetGuidByType(typeof(DeliveryNote));
            // Position orders the fields, and the name breaks ties.
            return Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == type && x.DisplayOnList).OrderBy(x => x.Position).ThenBy(x => x.Name).ToArray();
        }

        protected override Column[] GetColumns()
        {
            var columns = new List<Column>
            {
                new Column { Name = Strings.DeliveryDate, Type = typeof(DateTime) },
                new Column { Name = "#", Type = typeof(int) },
                new Column { Name = Strings.Customer },
                new Column { Name = Strings.OrderNumber, IsOptional = true },
                new Column { Name = Strings.InvoiceNumber, IsOptional = true },
                new Column { Name = Strings.Description, IsOptional = true },
            };
            columns.AddRange(GetCustomFields().Select(x => new Column { Name = x.Name }));
            return columns.ToArray();
        }

        protected override Row[] GetRows()
        {
            var customFields = GetCustomFields();
            var referrer = ToReferrer();
            var objects = Objects.Get(FileID.Value);
            var customers = objects.OfType<Customer>().ToDictionary(x => x.Key);

            return objects.OfType<DeliveryNote>()
                .OrderByDescending(x => x.DeliveryDate)
                .ThenByDescending(x => (x.DeliveryNoteNumber ?? "").PadLeft(10, '0'))
                .Select(x =>
                {
                    var cells = new List<Cell>
                    {
                        new Cell { Value = x.DeliveryDate },
                        new Cell { Value = x.DeliveryNoteNumber },
                        new Cell { Value = x.Customer.HasValue && customers.ContainsKey(x.Customer.Value) ? customers[x.Customer.Value].Name : null },
                        new Cell { Value = x.OrderNumber },
                        new Cell { Value = x.InvoiceNumber },
                        new Cell { Value = x.DeliveryNoteSummary },
                    };
                    // A note with no value for a field gets an empty string, which keeps the cells
                    // lined up with the columns.
                    cells.AddRange(customFields.Select(y => new Cell { Value = x.CustomFields != null && x.CustomFields.ContainsKey(y.Key) ? x.CustomFields[y.Key] : "" }));

                    return new Row
                    {
                        Edit = new DeliveryNoteForm { FileID = FileID, Key = x.Key, Referrer = referrer },
                        View = new DeliveryNoteView { FileID = FileID, Key = x.Key },
                        Cells = cells.ToArray()
                    };
                })
                .ToArray();
        }
    }
}
