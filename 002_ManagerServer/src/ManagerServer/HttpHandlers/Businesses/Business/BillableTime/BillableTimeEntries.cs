/*
 * Lists each BillableTimeEntry newest first. Date, description, time spent and rate come from the
 * entry itself, but the amount and the invoiced status come from Manager.Query.BillableTime,
 * matched by the entry's key. An entry without a known customer shows an empty customer name and
 * is priced in the base currency.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.BillableTime
{
    using System;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;
    using ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices;

    // The Billable time tab: each entry with its customer, date, description, time spent, hourly rate, amount and
    // whether a sales invoice bills it (a link to that invoice).
    sealed class BillableTimeEntries : Table2
    {
        protected override string GetTitle()
        {
            return Strings.BillableTime;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            // The new-entry button opens an empty BillableTimeEntryForm with this list as
            // referrer.
            return new[]
            {
                new TitleButton { Name = Strings.NewBillableTimeEntry, HttpHandler = new BillableTimeEntryForm { FileID = FileID, Referrer = ToReferrer() } }
            };
        }

        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column { Name = Strings.Date, Type = typeof(DateTime) },
                new Column { Name = Strings.Customer },
                new Column { Name = Strings.Description, IsOptional = true },
                new Column { Name = Strings.TimeSpent },
                new Column { Name = Strings.HourlyRate, Type = typeof(decimal) },
                new Column { Name = Strings.Amount, Type = typeof(decimal), IsBold = true },
                new Column { Name = Strings.Status },
            };
        }

        protected override Row[] GetRows()
        {
            var referrer = ToReferrer();
            var baseCurrency = this.GetBaseCurrencyGuid();
            var objects = Objects.Get(FileID.Value);
            var customers = objects.OfType<Customer>().ToDictionary(x => x.Key);
            // The query's items are keyed by entry key, so each row finds its computed amount and
            // status.
            var items = Manager.Query.BillableTime.GetBillableTime(Objects, FileID.Value).ToDictionary(x => x.Key);

            return objects.OfType<BillableTimeEntry>()
                .OrderByDescending(x => x.Date)
                .Select(x =>
                {
                    var customer = x.Customer.HasValue && customers.ContainsKey(x.Customer.Value) ? customers[x.Customer.Value] : null;
                    var item = items[x.Key];
                    // The query's status alone decides whether the entry counts as invoiced; only
                    // then is the entry's SalesInvoice key used for the link.
                    var invoiced = item.Status == Manager.Query.BillableTime.ItemStatus.Invoiced;

                    return new Row
                    {
                        Edit = new BillableTimeEntryForm { FileID = FileID, Key = x.Key, Referrer = referrer },
                        Cells = new[]
                        {
                            new Cell { Value = x.Date },
                            new Cell { Value = customer == null ? null : customer.Name },
                            new Cell { Value = x.Description },
                            new Cell { Value = x.GetTimeSpent() },
                            new Cell { Value = x.HourlyRate },
                            new Cell { Value = new CurrencyAmount(item.Amount, baseCurrency.HasValue && customer != null ? customer.Currency ?? baseCurrency : baseCurrency) },
                            invoiced
                                ? new Cell { Value = new SpanLabel { Text = Strings.Invoiced, Style = SpanLabelStyle.Success }, HttpHandler = new SalesInvoiceView { FileID = FileID, Key = x.SalesInvoice.Value } }
                                : new Cell { Value = new SpanLabel { Text = Strings.Uninvoiced, Style = SpanLabelStyle.Warning } },
                        }
                    };
                })
                .ToArray();
        }
    }
}
