/*
 * Lists the file's sales orders as table rows, adds a column for each sales-order custom field
 * marked for the list, and offers a button to create an order. GetColumns and GetRows both call
 * GetCustomFields, which returns the fields in the same order each time, and this keeps every
 * custom-field cell under its own column.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.SalesOrders
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;

    // The Sales orders tab: each order with its date, number, customer, summary and total.
    sealed class SalesOrders : Table2
    {
        protected override string GetTitle()
        {
            return Strings.SalesOrders;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[]
            {
                new TitleButton { Name = Strings.NewSalesOrder, HttpHandler = new SalesOrderForm { FileID = FileID, Referrer = new SalesOrderView { FileID = FileID }.ToReferrer(), AppendKeyToReferrer = true } }
            };
        }

        CustomField[] GetCustomFields()
        {
            // Fields are ordered by Position, and by Name where positions are equal.
            return Objects.Get(FileID.Value).OfType<CustomField>().Where(x => x.Type == Serialization.SalesOrder && x.DisplayOnList).OrderBy(x => x.Position).ThenBy(x => x.Name).ToArray();
        }

        protected override Column[] GetColumns()
        {
            var columns = new List<Column>
            {
                new Column { Name = Strings.Date, Type = typeof(DateTime) },
                new Column { Name = "#", Type = typeof(int) },
                new Column { Name = Strings.Customer },
                new Column { Name = Strings.Description, IsOptional = true },
            };
            columns.AddRange(GetCustomFields().Select(x => new Column { Name = x.Name }));
            // The Amount column goes last, after any custom-field columns.
            columns.Add(new Column { Name = Strings.Amount, Type = typeof(decimal), IsBold = true });
            return columns.ToArray();
        }

        protected override Row[] GetRows()
        {
            var customFields = GetCustomFields();
            var referrer = ToReferrer();

            // The rows come from the GetSalesOrders extension, which supplies each order's
            // customer name, description, total and currency.
            return ManagerServer.Extensions.SalesOrders.GetSalesOrders(this)
                .Select(x =>
                {
                    // A date later than today is flagged, for example an order dated tomorrow; an
                    // order with no date is not flagged.
                    var cells = new List<Cell>
                    {
                        new Cell { Value = x.Date, IsFlagged = x.Date.HasValue && x.Date.Value > DateTimeWithTimeZone.Today },
                        new Cell { Value = x.Reference },
                        new Cell { Value = x.CustomerName },
                        new Cell { Value = x.Description },
                    };
                    // When an order has no custom fields, or has no value for a field, the cell is
                    // empty, so the row still has one cell per column.
                    cells.AddRange(customFields.Select(y => new Cell { Value = x.CustomFields != null && x.CustomFields.ContainsKey(y.Key) ? x.CustomFields[y.Key] : "" }));
                    // The total is shown in the order's own currency.
                    cells.Add(new Cell { Value = new CurrencyAmount(x.TotalAmount, x.Currency) });

                    return new Row
                    {
                        Edit = new SalesOrderForm { FileID = FileID, Key = x.Key, Referrer = referrer },
                        View = new SalesOrderView { FileID = FileID, Key = x.Key },
                        Cells = cells.ToArray()
                    };
                })
                .ToArray();
        }
    }
}
