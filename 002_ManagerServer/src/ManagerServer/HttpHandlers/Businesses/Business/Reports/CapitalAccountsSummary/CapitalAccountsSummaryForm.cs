/*
 * A form for a capital accounts summary definition with title, From and To dates, rounding and
 * footer fields bound by knockout to the model's properties; PreGet dates a new definition to
 * today.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CapitalAccountsSummary
{
    using Manager;
    using Manager.Globalization;
    using Manager.Model.Enums;

    // A capital accounts summary report: its title, period, rounding and footer, as the cash summary's form asks for its own.
    sealed class CapitalAccountsSummaryForm : Form<Manager.Model.CapitalAccountsSummary>
    {
        protected override string Text => Strings.CapitalAccountsSummary;

        protected override void PreGet(Manager.Model.CapitalAccountsSummary o)
        {
            // With no Key the definition is new, so both ends of its period start at today; an
            // existing definition keeps its stored dates.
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
                using (Label()) Write(Strings.Title);
                // The report's own name shows as a placeholder while Title is empty.
                InputText(@class: "form-control input-sm", style: "width: 300px", placeholder: Strings.CapitalAccountsSummary, dataBindValue: "value: Title");
            }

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
                using (Label()) Write(Strings.Rounding);
                using (Div(@class: "controls"))
                using (Select(style: "width: 150px", dataBindValue: "select2value: Rounding"))
                {
                    // The option values are the enum names, so the select2value binding stores
                    // Rounding as Off or On.
                    Option(value: Rounding.Off.ToString(), name: Strings.Off);
                    Option(value: Rounding.On.ToString(), name: Strings.On);
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label()) Write(Strings.Footer);
                // The footer is a free multi-line text with spellcheck on the browser side.
                Textarea(@class: "form-control input-sm", style: "width: 500px; height: 100px", spellcheck: true, dataBindValue: "value: Footer");
            }
        }
    }
}
