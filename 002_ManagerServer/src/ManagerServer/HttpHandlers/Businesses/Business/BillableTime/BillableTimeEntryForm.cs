/*
 * Renders the edit form for a BillableTimeEntry, whose fields bind by the names in dataBindValue
 * to Date, Customer, Description, Hours, Minutes, HourlyRate and SalesInvoice. The base currency
 * and a table of currency codes are read at the start of InnerGet. These are what let the hourly
 * rate show the selected customer's currency as its unit.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.BillableTime
{
    using System;
    using System.Linq;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;

    // A billable time entry: the customer, the date, what was done, the time spent and the hourly rate, and the sales
    // invoice that bills it (none while uninvoiced).
    sealed class BillableTimeEntryForm : Form<BillableTimeEntry>
    {
        protected override string Text
        {
            get { return Strings.BillableTime; }
        }

        /// <summary>
        /// Hands the entry's own date to the base form as its transaction date.
        /// </summary>
        protected override DateTime? GetTransactionDate(BillableTimeEntry o)
        {
            return o.Date;
        }

        protected override void PreGet(BillableTimeEntry o)
        {
            // Only a new entry, one with no Key, gets today's date; an existing entry keeps its
            // stored date.
            if (!Key.HasValue)
                o.Date = DateTimeWithTimeZone.Today;
        }

        protected override void InnerGet()
        {
            var baseCurrency = Manager.Query.BaseCurrency.GetBaseCurrency(Objects, FileID.Value);
            // Maps currency key to code from the master currency list, for the customer options
            // and for the rate's unit.
            var codes = Manager.Model.Master.Currencies.Values.ToDictionary(x => x.Key, x => x.Code);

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
                    Write(Strings.Customer);
                using (Div(@class: "controls"))
                using (Select(style: "width: 300px", dataBindValue: "select2data: Customer", attributes: new[] { Tuple.Create("placeholder", " "), Tuple.Create("width", "300px") }))
                {
                    // An empty first option, shown with a blank placeholder, lets the user choose
                    // no customer.
                    Option();
                    foreach (var customer in Objects.Get(FileID.Value).OfType<Customer>().OrderBy(x => x.Name))
                    {
                        // A customer's currency falls back to the base currency, and with no base
                        // currency the attribute value is null. Example: a base currency of USD
                        // and a customer with no currency of its own give currency USD.
                        var currency = baseCurrency.HasValue ? customer.Currency ?? baseCurrency.Value : (Guid?)null;
                        Option(value: customer.Key.ToString(), name: customer.Name, attributes: new[] { Tuple.Create("currency", currency.HasValue && codes.ContainsKey(currency.Value) ? codes[currency.Value] : null) });
                    }
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Description);
                Textarea(@class: "form-control input-sm", style: "width: 500px; height: 60px", dataBindValue: "value: Description");
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.TimeSpent);
                using (Table())
                using (Tr())
                {
                    using (Td(style: "padding-right: 5px"))
                    using (Div(@class: "input-group", style: "width: 120px; margin-bottom: 0px"))
                    {
                        // Time spent is entered as two separate fields, hours and minutes.
                        InputText(@class: "form-control input-sm", style: "text-align: center", dataBindValue: "value: Hours");
                        using (Span(@class: "input-group-addon"))
                            Write(Strings.Hours);
                    }
                    using (Td())
                    using (Div(@class: "input-group", style: "width: 130px; margin-bottom: 0px"))
                    {
                        InputText(@class: "form-control input-sm", style: "text-align: center", dataBindValue: "value: Minutes");
                        using (Span(@class: "input-group-addon"))
                            Write(Strings.Minutes);
                    }
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.HourlyRate);
                // With a base currency the rate gets a unit addon; without one it is a plain,
                // narrower field.
                if (baseCurrency.HasValue)
                    using (Div(@class: "input-group", style: "width: 150px; margin-bottom: 0px"))
                    {
                        InputText(@class: "form-control input-sm", style: "text-align: right", dataBindValue: "value: HourlyRate");
                        // The addon text is bound to the selected customer's currency attribute
                        // when set, and otherwise to the base currency code embedded as an encoded
                        // JS string, which is empty if the code is unknown. Example: with a base
                        // currency of USD, a customer in EUR shows EUR and no customer shows USD.
                        using (Span(@class: "input-group-addon", dataBindValue: "text: Customer() != null && Customer().currency ? Customer().currency : " + (codes.ContainsKey(baseCurrency.Value) ? codes[baseCurrency.Value] : "").EncodeJsString()))
                        {
                        }
                    }
                else
                    InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right", dataBindValue: "value: HourlyRate");
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.SalesInvoice);
                using (Div(@class: "controls"))
                    InputItemAutocomplete("SalesInvoice", style: "width: 300px", autocomplete: new BillableTimeSalesInvoiceAutocomplete { FileID = FileID }.ToUrl(), placeholder: Strings.Uninvoiced);
                using (Span(@class: "help-block", dataBindValue: "visible: SalesInvoice() == null"))
                    Write(Strings.Uninvoiced);
            }
        }
    }
}
