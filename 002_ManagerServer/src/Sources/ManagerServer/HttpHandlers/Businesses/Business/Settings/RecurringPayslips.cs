/*
 * Lists a file's recurring payslips as a table of employee, next issue date and interval, sorted
 * by next issue date. A title button opens a blank form, and each row's edit link opens the form
 * for that payslip with this list as referrer.
 */
using System;
using System.Linq;
using Manager.Model;
using Manager.Globalization;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.RecurringPayslips
{
    internal sealed class RecurringPayslips : Table2
    {
        protected override string GetTitle()
        {
            return Strings.RecurringPayslips;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new TitleButton[]
            {
                new TitleButton
                    { 
                        Name = Strings.NewRecurringPayslip, 
                        HttpHandler = new RecurringPayslipForm
                            {
                                FileID = this.FileID,
                                Referrer = this.ToReferrer()
                            }
                    }
            };
        }

        protected override Column[] GetColumns()
        {
            return new Column[]
            {
                new Column { Name = Strings.Employee },
                new Column { Name = Strings.NextIssueDate, Type = typeof(DateTime) },
                new Column { Name = Strings.Interval, Type = typeof(int) },
            };
        }

        protected override Row[] GetRows()
        {
            // Employees are indexed by key for the name lookup in each row. ToDictionary throws if
            // two employees share a key.
            var employees = this.Objects.Get(FileID.Value).OfType<Employee>().ToDictionary(x => x.Key);

            // Rows are sorted ascending by the next payslip date.
            var recurringPayslips = this.Objects.Get(FileID.Value).OfType<RecurringPayslip>().OrderBy(x => x.NextPayslip).ToArray();

            var rows = new Row[recurringPayslips.Length];

            for (var index = 0; index < rows.Length; index++)
            {
                var rp = recurringPayslips[index];

                rows[index] = new Row();

                rows[index].Edit = new RecurringPayslipForm
                    {
                        FileID = this.FileID,
                        Key = rp.Key,
                        Referrer = this.ToReferrer()
                    };

                // Three empty cells are created first and filled below. The employee cell stays
                // empty when no employee matches.
                rows[index].Cells = new Cell[]
                    {
                        new Cell(),
                        new Cell(),
                        new Cell(),
                    };

                // Every period type other than Weeks is shown as months.
                var periodTypeText = Strings.Months;

                if (rp.PeriodType == Manager.Model.Enums.Period.Weeks)
                {
                    periodTypeText = Strings.Weeks;
                }

                // A payslip with no employee, or with an employee key not found in this file,
                // leaves the name blank.
                if (rp.Employee != null && employees.ContainsKey(rp.Employee.Value))
                {
                    rows[index].Cells[0].Value = employees[rp.Employee.Value].Name;
                }

                rows[index].Cells[1].Value = rp.NextPayslip;

                // A missing PeriodNumber counts as 1. For example, PeriodType Weeks with no number
                // gives the Every text, then "1", then the Weeks text.
                rows[index].Cells[2].Value = Strings.Every + " " + (rp.PeriodNumber ?? 1).ToString() + " " + periodTypeText;
            }

            return rows;
        }
    }
}
