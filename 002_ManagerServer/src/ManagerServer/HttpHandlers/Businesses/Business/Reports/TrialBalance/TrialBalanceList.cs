/*
 * Lists the trial balance reports stored under the current FileID. Each report links to
 * TrialBalanceForm for editing and to TrialBalanceView for viewing, and the heading offers a link
 * to a new TrialBalanceForm. Reports are read, filtered and sorted once before any markup is
 * written, so the cell code can index Periods[0] without further checks. With no reports, only the
 * heading and a large new-report button are shown.
 */
using ManagerServer.Extensions;
using HttpFramework.Html;
using Manager.Globalization;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.TrialBalance
{
    internal sealed class TrialBalanceList : HtmlResource
    {
        public override void Get()
        {
            using (new Template(this, Strings.Trial_balance))
            {
                // Reports with null or empty Periods are dropped here, which keeps the Periods[0]
                // reads below in range. Sorting is ascending by the end date of each report's
                // first period, so a report ending in March is listed above one ending in June.
                var reports = (Objects.Get(FileID.Value).OfType<Manager.Model.TrialBalance>()).Where(x => x.Periods != null && x.Periods.Length > 0).OrderBy(x => x.Periods[0].To).ToArray();
                using (Div(@class: "panel panel-default"))
                {
                    using (Div(@class: "panel-heading"))
                    {
                        using (Span(@class: "header"))
                            Write(Strings.Trial_balance);
                        // The new-report link carries this page as its Referrer and has no Key, so
                        // the form's PreGet seeds a today-to-today period.
                        var url = new TrialBalanceForm { FileID = FileID, Referrer = ToReferrer() }.ToUrl();
                        using (A(href: url, @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px"))
                            Write(Strings.NewReport);
                    }
                    // Returning here exits the using blocks, which still dispose the panel Div and
                    // the Template on the way out.
                    if (!reports.Any())
                    {
                        using (Div(@class: "well", style: "text-align: center; padding: 50px"))
                        {
                            var url = new TrialBalanceForm { FileID = FileID, Referrer = ToReferrer() }.ToUrl();
                            using (A(url, @class: "btn btn-primary btn-lg", style: "font-weight: bold"))
                                Write(Strings.NewReport);
                        }
                        return;
                    }
                    using (Table(@class: "table table-striped"))
                    {
                        using (THead())
                            using (Tr())
                            {
                                using (Th(style: "text-align: center"))
                                    Img(src: "resources/webalys/_16px/edition-35.png");
                                using (Th(style: "text-align: center"))
                                    Img(src: "resources/webalys/_16px/edition-29.png");
                                using (Th(style: "width: 1px; text-align: center; white-space: nowrap"))
                                    Write(Strings.From);
                                using (Th(style: "width: 1px; text-align: center; white-space: nowrap"))
                                    Write(Strings.To);
                                using (Th())
                                    Write(Strings.Description);
                            }
                        // Each row shows only the first period's From and To, even when a report
                        // also has a comparative second period.
                        foreach (var r in reports)
                            using (Tr())
                            {
                                using (Td(style: "width: 1px"))
                                {
                                    // The edit link passes the report's Key, so the form skips
                                    // seeding a new period. The view link below carries no
                                    // Referrer.
                                    var url = new TrialBalanceForm { FileID = FileID, Key = r.Key, Referrer = ToReferrer() }.ToUrl();
                                    using (A(url, @class: "btn-xs btn-default btn"))
                                        Write(Strings.Edit);
                                }
                                using (Td(style: "width: 1px"))
                                {
                                    var url = new TrialBalanceView { FileID = FileID, Key = r.Key }.ToUrl();
                                    using (A(url, @class: "btn-xs btn-default btn"))
                                        Write(Strings.View);
                                }
                                using (Td(style: "text-align: center; white-space: nowrap; width: 100px"))
                                    Write(r.Periods[0].From.ToLocalShortDisplayString());
                                using (Td(style: "text-align: center; white-space: nowrap; width: 100px"))
                                    Write(r.Periods[0].To.ToLocalShortDisplayString());
                                // Description is HTML-encoded before it is written, while the
                                // dates are written through ToLocalShortDisplayString.
                                using (Td())
                                    Write(System.Net.WebUtility.HtmlEncode(r.Description));
                            }
                    }
                }
            }
        }
    }
}
