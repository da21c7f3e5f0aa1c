/*
 * Shows the recurring payslips that have issue dates due up to today and, on post, issues them.
 * Get and Post each work out the due dates themselves with
 * PendingRecurringInvoices.GetDueIssueDates, so Post issues what is due when it runs, not what the
 * page listed. For each due date Post stores a new payslip copied from the template. It then moves
 * the template's NextPayslip on by as many periods as it issued and stores the template.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Payslips
{
    using System;
    using System.Linq;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;
    using ManagerServer.Extensions;
    using ManagerServer.HttpHandlers.Businesses.Business.SalesInvoices;

    // The recurring payslips due to be issued (next issue dates up to today); posting issues one payslip for each due
    // date, moves each template's next issue date past today and returns to the payslips, as recurring invoices do.
    sealed class PendingRecurringPayslips : HtmlResource
    {
        public override void Get()
        {
            var today = DateTimeWithTimeZone.Today;
            var objects = Objects.Get(FileID.Value);
            // Employees by key for the Employee column; ToDictionary throws if two share a key.
            var employees = objects.OfType<Employee>().ToDictionary(x => x.Key);
            // One entry per template and due date, so a template with three due dates shows three
            // rows; all entries are then sorted by date across templates.
            var pending = objects.OfType<RecurringPayslip>()
                .SelectMany(x => PendingRecurringInvoices.GetDueIssueDates(x.NextPayslip, x.PeriodNumber, x.PeriodType, today).Select(y => new { Recurring = x, Date = y }))
                .OrderBy(x => x.Date)
                .ToArray();

            using (new Template(this, Strings.RecurringPayslips))
            using (Div(@class: "panel panel-default"))
            {
                using (Div(@class: "panel-heading"))
                using (Span(@class: "header"))
                    Write(Strings.RecurringPayslips);

                using (Table(@class: "table table-striped", style: "margin-bottom: 0px"))
                {
                    using (THead())
                    using (Tr())
                    {
                        using (Th(style: "width: 1px")) { }
                        using (Th(style: "text-align: center; white-space: nowrap; width: 1px")) Write(Strings.Date);
                        using (Th()) Write(Strings.Employee);
                    }

                    foreach (var item in pending)
                        using (Tr())
                        {
                            // Edit opens the recurring payslip form for the template, with this
                            // page as the referrer.
                            using (Td(style: "width: 1px"))
                            using (A(new ManagerServer.HttpHandlers.Businesses.Business.Settings.RecurringPayslips.RecurringPayslipForm { FileID = FileID, Key = item.Recurring.Key, Referrer = ToReferrer() }.ToUrl(), @class: "btn-xs btn-default btn"))
                                Write(Strings.Edit);
                            using (Td(style: "text-align: center; white-space: nowrap")) Write(item.Date.ToLocalShortDisplayString());
                            // The name is HTML-encoded before it is written; a template with no
                            // employee, or one not found, leaves the cell empty.
                            using (Td())
                                if (item.Recurring.Employee.HasValue && employees.ContainsKey(item.Recurring.Employee.Value))
                                    Write(System.Net.WebUtility.HtmlEncode(employees[item.Recurring.Employee.Value].Name ?? string.Empty));
                        }
                }

                using (Div(@class: "panel-footer"))
                using (Form())
                {
                    // The Create button appears only when something is due; Cancel always returns
                    // to the payslips list.
                    if (pending.Length > 0)
                    {
                        InputSubmit(@class: "btn btn-primary", style: "font-weight: bold", value: Strings.Create);
                        Write("&nbsp;");
                    }

                    using (A(new Payslips { FileID = FileID }.ToUrl(), @class: "btn btn-default", style: "font-weight: bold"))
                        Write(Strings.Cancel);
                }
            }
        }

        public override void Post()
        {
            var today = DateTimeWithTimeZone.Today;

            // Templates are read into an array before any Put in the loop.
            foreach (var recurring in Objects.Get(FileID.Value).OfType<RecurringPayslip>().ToArray())
            {
                var dates = PendingRecurringInvoices.GetDueIssueDates(recurring.NextPayslip, recurring.PeriodNumber, recurring.PeriodType, today);
                // Templates with nothing due are left unchanged and not stored again.
                if (dates.Length == 0)
                    continue;

                // Each due date gets its own payslip with a fresh key.
                foreach (var date in dates)
                    Objects.Put(FileID.Value, new Payslip
                    {
                        Key = Guid.NewGuid(),
                        Date = date,
                        Employee = recurring.Employee,
                        Earnings = (recurring.Earnings ?? new Payslip.Earned[0]).Where(x => x != null).Select(x => ProtoBuf.Serializer.DeepClone(x)).ToArray(),
                        Deductions = (recurring.Deductions ?? new Payslip.Deduction[0]).Where(x => x != null).Select(x => ProtoBuf.Serializer.DeepClone(x)).ToArray(),
                        Contributions = (recurring.Contributions ?? new Payslip.Contribution[0]).Where(x => x != null).Select(x => ProtoBuf.Serializer.DeepClone(x)).ToArray(),
                        Notes = recurring.Notes,
                    });

                // GetIssueDate receives the old NextPayslip and the number of dates just issued;
                // with three issued, it is asked for the date three periods on.
                recurring.NextPayslip = PendingRecurringInvoices.GetIssueDate(recurring.NextPayslip, recurring.PeriodNumber, recurring.PeriodType, dates.Length);
                Objects.Put(FileID.Value, recurring);
            }

            // After posting, the browser is sent to the payslips list.
            Response.RedirectLocation = new Payslips { FileID = FileID }.ToUrl();
        }
    }
}
