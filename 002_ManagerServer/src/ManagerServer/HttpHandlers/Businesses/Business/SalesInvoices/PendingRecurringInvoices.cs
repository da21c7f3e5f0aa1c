/*
 * Lists every issue date that recurring sales invoices have fallen due for up to today, and on
 * post issues one sales invoice for each of those dates. Get and Post both expand each
 * RecurringSalesInvoice into its due dates through GetDueIssueDates. Get shows the dates sorted
 * across all templates. Post creates the invoices with consecutive references and moves each
 * template's NextInvoice forward. GetIssueDate is the one place that turns an interval count into
 * a date, and listing, issuing and advancing all use it, so they agree on the schedule.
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

    // The recurring sales invoices due to be issued (next issue dates up to today); posting issues one sales invoice for
    // each due date, moves each template's next issue date past today and returns to the sales invoices.
    sealed class PendingRecurringInvoices : HtmlResource
    {
        // The issue dates of a recurring document due by the given day: its next issue date and each interval after it,
        // up to that day (none when no next issue date is set); recurring payslips are issued the same way.
        internal static DateTime[] GetDueIssueDates(DateTime next, int? periodNumber, Period periodType, DateTime today)
        {
            // Stays empty when the next issue date is after today, so the caller sees a
            // zero-length array and skips the template.
            var dates = new List<DateTime>();

            if (next != default(DateTime))
            {
                // Each date is computed afresh from next with offset i rather than by adding one
                // period to the previous date, so a month-end day is kept. For example, with next
                // = 31 Jan, monthly: i = 1 gives 28 or 29 Feb, and i = 2 gives 31 Mar, not 28 Mar.
                // Dates strictly increase with i because the step is at least one week or one
                // month, so the loop ends at the first date after today.
                for (var i = 0; GetIssueDate(next, periodNumber, periodType, i) <= today; i++)
                {
                    // The date is computed a second time here with the same arguments, so it
                    // equals the one just tested against today.
                    dates.Add(GetIssueDate(next, periodNumber, periodType, i));
                }
            }

            return dates.ToArray();
        }

        // The i-th issue date counted from the next issue date (every PeriodNumber months or weeks, at least one).
        internal static DateTime GetIssueDate(DateTime next, int? periodNumber, Period periodType, int i)
        {
            // A null, zero or negative period number counts as 1, which keeps each step moving
            // forward. For example, PeriodNumber 3 in months, next 15 Jan, i = 2 gives 15 Jul.
            var every = Math.Max(periodNumber ?? 1, 1);

            // Any period type other than Weeks is stepped in months.
            if (periodType == Period.Weeks)
            {
                return next.AddDays(7 * every * i);
            }

            // AddMonths clamps to the last day of a shorter month, which is why offsets are
            // applied to the original next date.
            return next.AddMonths(every * i);
        }

        static DateTime[] GetDueIssueDates(RecurringSalesInvoice recurring, DateTime today)
        {
            // Reads the template's schedule fields so Get and Post expand templates the same way.
            return GetDueIssueDates(recurring.NextInvoice, recurring.PeriodNumber, recurring.PeriodType, today);
        }

        public override void Get()
        {
            var today = DateTimeWithTimeZone.Today;
            var objects = Objects.Get(FileID.Value);
            // Customers are keyed by Key so each row can look up the name of the template's To
            // customer.
            var customers = objects.OfType<Customer>().ToDictionary(x => x.Key);
            // Passed to the edit links so the recurring invoice form can return to this page.
            var referrer = ToReferrer();

            // Flattens templates into one row per due date. A template three periods behind gives
            // three rows, and sorting by date interleaves rows from different templates.
            var pending = objects.OfType<RecurringSalesInvoice>()
                .SelectMany(x => GetDueIssueDates(x, today).Select(y => new { Recurring = x, IssueDate = y }))
                .OrderBy(x => x.IssueDate)
                .ToArray();

            using (new Template(this, Strings.RecurringSalesInvoices))
            using (Div(@class: "panel panel-default"))
            {
                using (Div(@class: "panel-heading"))
                using (Span(@class: "header"))
                {
                    Write(Strings.RecurringSalesInvoices);
                }

                // With nothing due, a centred "empty" message takes the place of the table.
                if (pending.Length == 0)
                {
                    using (Div(@class: "panel-body", style: "text-align: center; padding: 30px; color: #ccc; font-size: 18px; font-weight: bold"))
                    {
                        Write(Strings.Empty);
                    }
                }
                else
                {
                    using (Table(@class: "table table-striped", style: "margin-bottom: 0px"))
                    {
                        using (THead())
                        using (Tr())
                        {
                            using (Th(style: "width: 1px"))
                            {
                            }
                            using (Th(style: "text-align: center; white-space: nowrap"))
                            {
                                Write(Strings.Issue_date);
                            }
                            using (Th())
                            {
                                Write(Strings.Customer);
                            }
                            using (Th())
                            {
                                Write(Strings.InvoiceSummary);
                            }
                            using (Th(style: "text-align: center; white-space: nowrap"))
                            {
                                Write(Strings.Due_date);
                            }
                        }

                        foreach (var item in pending)
                        {
                            var recurring = item.Recurring;

                            using (Tr())
                            {
                                // Each row links to its recurring template's edit form, not to an
                                // invoice, because no invoice exists until Post runs.
                                using (Td(style: "width: 1px"))
                                using (A(new ManagerServer.HttpHandlers.Businesses.Business.Settings.RecurringSalesInvoices.RecurringSalesInvoiceForm { FileID = FileID, Key = recurring.Key, Referrer = referrer }.ToUrl(), @class: "btn-xs btn-default btn"))
                                {
                                    Write(Strings.Edit);
                                }
                                using (Td(style: "text-align: center; white-space: nowrap"))
                                {
                                    Write(item.IssueDate.ToLocalShortDisplayString());
                                }
                                using (Td())
                                {
                                    // The customer cell stays blank when the template has no
                                    // customer or its key is not among the file's customers.
                                    if (recurring.To.HasValue && customers.ContainsKey(recurring.To.Value))
                                    {
                                        // Customer names are HTML-encoded before being written
                                        // into the page; a null name writes nothing.
                                        Write(System.Net.WebUtility.HtmlEncode(customers[recurring.To.Value].Name ?? string.Empty));
                                    }
                                }
                                using (Td())
                                {
                                    // The summary is user text, so it is encoded the same way.
                                    Write(System.Net.WebUtility.HtmlEncode(recurring.InvoiceSummary ?? string.Empty));
                                }
                                using (Td(style: "text-align: center; white-space: nowrap"))
                                {
                                    // No due date is shown when the template sets no number of
                                    // days.
                                    if (recurring.DueDateDays.HasValue)
                                    {
                                        // Computed the same way Post sets DueDate. For example,
                                        // issue date 1 Mar with DueDateDays 30 shows 31 Mar.
                                        Write(item.IssueDate.AddDays(recurring.DueDateDays.Value).ToLocalShortDisplayString());
                                    }
                                }
                            }
                        }
                    }
                }

                using (Div(@class: "panel-footer"))
                using (Form())
                {
                    // The Create button appears only when there are rows, so posting is offered
                    // only when something is due.
                    if (pending.Length > 0)
                    {
                        InputSubmit(@class: "btn btn-primary", style: "font-weight: bold", value: Strings.Create);
                        Write("&nbsp;");
                    }

                    // Cancel returns to the sales invoices list without issuing anything.
                    using (A(new SalesInvoices { FileID = FileID }.ToUrl(), @class: "btn btn-default", style: "font-weight: bold"))
                    {
                        Write(Strings.Cancel);
                    }
                }
            }
        }

        // Issues the due invoices of each recurring sales invoice, numbered on from the last reference, then moves the
        // template's next issue date to the first date after today (so that a second post issues nothing more).
        public override void Post()
        {
            // Post computes today again and recomputes the due dates, rather than taking what the
            // page showed.
            var today = DateTimeWithTimeZone.Today;
            // Fetched once and incremented per invoice, so references run on without gaps across
            // all templates in this post. For example, starting at 105, a template with two due
            // dates takes 105 and 106, and the next one takes 107.
            var reference = this.GetNextSalesInvoiceReferenceNumber();

            // Ordered by next issue date, so templates scheduled earlier receive the lower
            // reference numbers.
            foreach (var recurring in Objects.Get(FileID.Value).OfType<RecurringSalesInvoice>().OrderBy(x => x.NextInvoice).ToArray())
            {
                var dates = GetDueIssueDates(recurring, today);
                // Templates not yet due are left unchanged, including their NextInvoice.
                if (dates.Length == 0)
                {
                    continue;
                }

                foreach (var date in dates)
                {
                    // Each invoice gets a fresh key and copies the template's customer, address,
                    // lines, tax, rounding, notes, theme and late-fee settings. The due date is
                    // the issue date plus DueDateDays, or null when no number of days is set.
                    var invoice = new SalesInvoice
                    {
                        Key = Guid.NewGuid(),
                        IssueDate = date,
                        DueDate = recurring.DueDateDays.HasValue ? date.AddDays(recurring.DueDateDays.Value) : (DateTime?)null,
                        Reference = (reference++).ToString(),
                        To = recurring.To,
                        BillingAddress = recurring.BillingAddress,
                        InvoiceSummary = recurring.InvoiceSummary,
                        Lines = (recurring.Lines ?? new TransactionLine[0]).Where(x => x != null).Select(x => ProtoBuf.Serializer.DeepClone(x)).ToArray(),
                        AmountsIncludeTax = recurring.AmountsIncludeTax,
                        RoundingMethod = recurring.RoundingMethod,
                        Notes = recurring.Notes,
                        HtmlTheme = recurring.HtmlTheme,
                        LatePaymentFees = recurring.LatePaymentFees,
                        LatePaymentFeesPercentage = recurring.LatePaymentFeesPercentage,
                    };

                    // Each invoice is stored separately; the template itself is only saved after
                    // all its dates have been issued.
                    Objects.Put(FileID.Value, invoice);
                }

                // Moves NextInvoice ahead by as many intervals as invoices were issued, counted
                // from the old date. For example, old 1 Jan monthly with today 15 Mar issues 1
                // Jan, 1 Feb and 1 Mar, and the new NextInvoice is 1 Apr, the first date after
                // today. A second post the same day therefore finds nothing due.
                recurring.NextInvoice = GetIssueDate(recurring.NextInvoice, recurring.PeriodNumber, recurring.PeriodType, dates.Length);
                Objects.Put(FileID.Value, recurring);
            }

            // After issuing, the browser is sent to the sales invoices list.
            Response.RedirectLocation = new SalesInvoices { FileID = FileID }.ToUrl();
        }
    }
}
