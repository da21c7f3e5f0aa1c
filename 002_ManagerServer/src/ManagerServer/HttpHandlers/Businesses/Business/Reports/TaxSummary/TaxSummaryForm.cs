/*
 * Renders a tax summary's edit form: a date range and an accounting method, with no description
 * field. PreGet gives a new summary today's date as both From and To, while a saved one keeps its
 * dates.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.TaxSummary
{
    using Manager;
    using Manager.Globalization;
    using Manager.Model.Enums;

    // A tax summary report: its period and accounting method.
    sealed class TaxSummaryForm : Form<Manager.Model.TaxSummary>
    {
        protected override string Text => Strings.Tax_summary;

        protected override void PreGet(Manager.Model.TaxSummary o)
        {
            // Key has no value for a new definition, as TaxSummaryList's Form(null) creates it.
            if (!Key.HasValue)
            {
                o.From = DateTimeWithTimeZone.Today;
                o.To = DateTimeWithTimeZone.Today;
            }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.From);
                using (Div(@class: "controls")) InputDate("From");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.To);
                using (Div(@class: "controls")) InputDate("To");
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Accounting_Method);
                using (Div(@class: "controls"))
                using (Select(style: "width: 200px", dataBindValue: "select2value: AccountingBasis"))
                {
                    Option(value: AccountingBasis.Accrual.ToString(), name: Strings.Accrual_basis);
                    Option(value: AccountingBasis.Cash.ToString(), name: Strings.Cash_basis);
                }
            }
        }
    }
}
