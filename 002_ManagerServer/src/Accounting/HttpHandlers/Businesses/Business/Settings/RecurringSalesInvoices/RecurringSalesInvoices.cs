/*
 * Lists recurring sales invoices ordered by next issue date, showing customer name, next issue
 * date and a text interval, with each row opening the edit form for that entry. Customer names
 * come from a lookup built from the same file's customers.
 */
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using System.Linq;
using ManagerServer.Extensions;
using DateExtensions = ManagerServer.Extensions.DateExtensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.RecurringSalesInvoices
{
    sealed class RecurringSalesInvoices : Table2
    {
        protected override string GetTitle() => Strings.RecurringSalesInvoices;

        protected override TitleButton[] GetPrimaryButtons() => new[] { new TitleButton { Name = Strings.NewRecurringSalesInvoice, HttpHandler = new RecurringSalesInvoiceForm { FileID = FileID, Referrer = this.ToReferrer() } } };

        protected override Column[] GetColumns() => new[]
        {
            new Column { Name = Strings.Customer      },
            new Column { Name = Strings.NextIssueDate , Type = typeof(System.DateTime)},
            new Column { Name = Strings.Interval      , Type = typeof(int)},
        };

        protected override Row[] GetRows()
        {
            // Customers are keyed by Key so each row can resolve its To reference without scanning
            // the list.
            var customers = this.Objects.Get(FileID.Value).OfType<Customer>().ToDictionary(x => x.Key);
            var array     = this.Objects.Get(FileID.Value).OfType<RecurringSalesInvoice>().OrderBy(x => x.NextInvoice).ToArray();
            var rows      = new Row[array.Length];

            for(var i = 0; i < rows.Length; i++)
            {
                var element = array[i];
                var row     = rows[i] = new Row();
                row.Edit    = new RecurringSalesInvoiceForm { FileID = FileID, Key = element.Key, Referrer = this.ToReferrer() };
                // All three cells are created up front so the customer cell stays empty rather
                // than missing when no name is found.
                row.Cells   = new Cell[] { new Cell(), new Cell(), new Cell() };

                // Any PeriodType other than Weeks is labelled as months.
                var pt = Strings.Months;
                if(element.PeriodType == Period.Weeks)
                { pt   = Strings.Weeks; }

                // The customer cell stays blank when To is null or points to a customer not in
                // this file.
                if(element.To != null)
                    if(customers.ContainsKey(element.To.Value)) row.Cells[0].Value = customers[element.To.Value].Name;

                row.Cells[1].Value = element.NextInvoice;
                // A missing PeriodNumber is shown as 1. For example, null with Weeks gives
                // Strings.Every, then 1, then Strings.Weeks.
                row.Cells[2].Value = $"{Strings.Every} {element.PeriodNumber ?? 1} {pt}";
            }
            return rows;
        }
    }
}
