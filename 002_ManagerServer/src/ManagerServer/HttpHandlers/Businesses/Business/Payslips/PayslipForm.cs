/*
 * Form for one payslip: GetTransactionDate supplies its date, PreGet fills in a new one (copied
 * from Source when given) and gives each line list at least one row, and InnerGet writes the date
 * field before the lines shared with recurring payslips.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Payslips
{
    using System;
    using System.Linq;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;

    // A payslip: new (or cloned from a payslip) or edited; its date, then what it shares with a recurring payslip.
    sealed class PayslipForm : PayslipLinesForm<Payslip>
    {
        /// <summary>
        /// Key of a payslip to copy from when creating; ignored when Key is set or when no payslip
        /// in the file has that key.
        /// </summary>
        public Guid? Source;

        protected override string Text
        {
            get { return Strings.Payslip; }
        }

        protected override DateTime? GetTransactionDate(Payslip o)
        {
            return o.Date;
        }

        protected override void PreGet(Payslip o)
        {
            if (!Key.HasValue)
            {
                // SingleOrDefault yields null when no payslip matches, so nothing is copied, and
                // throws if two share the key.
                var source = Source.HasValue ? Objects.Get(FileID.Value).OfType<Payslip>().SingleOrDefault(x => x.Key == Source.Value) : null;
                if (source != null)
                {
                    o.Employee = source.Employee;
                    o.Earnings = source.Earnings;
                    o.Deductions = source.Deductions;
                    o.Contributions = source.Contributions;
                    o.Notes = source.Notes;
                    o.CustomFields = source.CustomFields;
                }

                // Today's date is set on every new payslip, replacing the copied one.
                o.Date = DateTimeWithTimeZone.Today;
            }

            // A null or empty list becomes a one-element array holding null, so the form starts
            // with one blank line in each table.
            o.Earnings = o.Earnings != null && o.Earnings.Length > 0 ? o.Earnings : new Payslip.Earned[1];
            o.Deductions = o.Deductions != null && o.Deductions.Length > 0 ? o.Deductions : new Payslip.Deduction[1];
            o.Contributions = o.Contributions != null && o.Contributions.Length > 0 ? o.Contributions : new Payslip.Contribution[1];
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label())
                    Write(Strings.Date);

                using (Div(@class: "controls"))
                    InputDate("Date");
            }

            WritePayslipLines();
        }
    }
}
