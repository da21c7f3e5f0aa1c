/*
 * Lists the business's saved cash summary reports and links to creating, editing and viewing them.
 * Objects for the current FileID are filtered to CashSummary items that have at least one period,
 * then ordered by the From date of their first period. With no such reports, a large New report
 * button is shown and the method returns before any table is written. Otherwise each report gets a
 * row with Edit and View links, its first period's dates and its description. Every
 * CashSummaryForm link carries ToReferrer() so the form can return to this list.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CashSummary
{
    using Extensions;
    using HttpFramework;
    using Manager.Globalization;
    using Manager.Model;
    using System;
    using System.Linq;

    sealed class CashSummaryList : HtmlResource
    {
        public override void Get()
        {
            using (new Template(this, Strings.CashSummary))
            {
                // Reports with null or empty Periods are dropped here, which keeps the Periods[0]
                // reads below from failing on an empty array. The LINQ query is deferred, so both
                // Any() and the foreach evaluate it again.
                var cashSummaries = (from c in Objects.Get(FileID.Value).OfType<Manager.Model.CashSummary>() where c.Periods != null && c.Periods.Length > 0 orderby c.Periods[0].From ascending select c);

                using (Div(@class: "panel panel-default"))
                {
                    using (Div(@class: "panel-heading"))
                    {
                        using (Span(@class: "header")) Write(Strings.CashSummary);

                        // A form with no Key opens as a blank new report.
                        var cashSummaryForm = new CashSummaryForm
                        {
                            FileID = FileID,
                            Referrer = ToReferrer()
                        };

                        using (A(href: cashSummaryForm.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px")) Write(Strings.NewReport);
                    }

                    // With nothing to list, only the centred button is written and no table header
                    // is rendered.
                    if (!cashSummaries.Any())
                    {
                        using (Div(@class: "well", style: "text-align: center; padding: 50px"))
                        {
                            var cashSummaryForm = new CashSummaryForm
                            {
                                FileID = FileID,
                                Referrer = ToReferrer()
                            };

                            using (A(href: cashSummaryForm.ToUrl(), @class: "btn btn-primary btn-lg", style: "font-weight: bold")) Write(Strings.NewReport);
                        }
                        return;
                    }

                    using (Table(@class: "table table-striped"))
                    {
                        using (THead())
                        using (Tr())
                        {
                            using (Th(style: "text-align: center")) Img("resources/webalys/_16px/edition-35.png");
                            using (Th(style: "text-align: center")) Img("resources/webalys/_16px/edition-29.png");
                            using (Th(style: "width: 1px; text-align: center; white-space: nowrap")) Write(Strings.From);
                            using (Th(style: "width: 1px; text-align: center; white-space: nowrap")) Write(Strings.To);
                            using (Th()) Write(Strings.Description);
                        }

                        foreach (var cashSummary in cashSummaries)
                        {
                            using (Tr())
                            {
                                // Setting Key makes the form load and edit this existing report.
                                var cashSummaryForm = new CashSummaryForm
                                {
                                    FileID = FileID,
                                    Key = cashSummary.Key,
                                    Referrer = ToReferrer()
                                };

                                using (Td(style: "width: 1px")) using (A(href: cashSummaryForm.ToUrl(), @class: "btn-xs btn-default btn")) Write(Strings.Edit);

                                // The view link carries no Referrer; CashSummaryView names this
                                // list as its parent handler instead.
                                var cashSummaryView = new CashSummaryView
                                {
                                    FileID = FileID,
                                    Key = cashSummary.Key
                                };

                                using (Td(style: "width: 1px")) using (A(href: cashSummaryView.ToUrl(), @class: "btn-xs btn-default btn")) Write(Strings.View);
                                // The From and To columns show only the first period; comparative
                                // periods are not listed here.
                                using (Td(style: "text-align: center; white-space: nowrap; width: 100px")) Write(cashSummary.Periods[0].From.ToLocalShortDisplayString());
                                using (Td(style: "text-align: center; white-space: nowrap; width: 100px")) Write(cashSummary.Periods[0].To.ToLocalShortDisplayString());
                                // The description is HTML-encoded before being written into the
                                // cell.
                                using (Td()) Write(System.Net.WebUtility.HtmlEncode(cashSummary.Description));
                            }
                        }
                    }
                }
            }
        }
    }
}
