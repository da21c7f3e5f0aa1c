/*
 * Lists a file's saved tax reconciliation reports, with links to create, edit and view them. Get
 * collects every TaxReconciliation object in the file that has at least one period and sorts them
 * by the start of the first period. It then renders either a large new-report prompt when none
 * qualify, or a table with one row per report. Edit and new-report links carry a referrer back to
 * this page, while view links carry only FileID and Key. All links are built from handler objects
 * through ToUrl.
 */
using System;
using System.Linq;
using HttpFramework;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.TaxReconciliation
{
    internal sealed class TaxReconciliationList : HtmlResource
    {
        public override void Get()
        {
            using (new Template(this, Strings.TaxReconciliation))
            {
                // Reports with a null or empty Periods array are dropped because the sort and
                // every row below read Periods[0]. The order follows Periods[0].From only, so a
                // report whose main period starts 1 Jan is listed before one starting 1 Apr,
                // whatever its comparative columns hold.
                var reports = Objects.Get(FileID.Value).OfType<Manager.Model.TaxReconciliation>()
                    .Where(x => x.Periods != null && x.Periods.Length > 0)
                    .OrderBy(x => x.Periods[0].From)
                    .ToArray();
                using (Div(@class: "panel panel-default"))
                {
                    using (var div = Div(@class: "panel-heading"))
                    {
                        using (Span(@class: "header"))
                            Write(Strings.TaxReconciliation);
                        // The header link opens the form with no Key, which makes the form seed a
                        // new report with a single period for today.
                        var handler = new TaxReconciliationForm
                        {
                            FileID = FileID,
                            Referrer = ToReferrer()
                        };
                        using (A(handler.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px"))
                            Write(Strings.NewReport);
                    }
                    // When no report qualifies, a centred prompt replaces the table and the method
                    // returns early. Disposal of the enclosing using blocks still runs, which ends
                    // the panel and template output.
                    if (!reports.Any())
                    {
                        using (var div = Div(@class: "well", style: "text-align: center; padding: 50px"))
                        {
                            var handler = new TaxReconciliationForm
                            {
                                FileID = FileID,
                                Referrer = ToReferrer()
                            };
                            using (A(handler.ToUrl(), @class: "btn btn-primary btn-lg", style: "font-weight: bold"))
                                Write(Strings.NewReport);
                        }
                        return;
                    }
                    using (var table = Table(@class: "table table-striped"))
                    {
                        using (THead())
                        using (var tr = Tr())
                        {
                            // These two icon headers sit above the Edit and View button columns.
                            using (Th(style: "text-align: center"))
                                Img("resources/webalys/_16px/edition-35.png");
                            using (Th(style: "text-align: center"))
                                Img("resources/webalys/_16px/edition-29.png");
                            using (Th(style: "width: 1px; text-align: center; white-space: nowrap"))
                                Write(Strings.From);
                            using (Th(style: "width: 1px; text-align: center; white-space: nowrap"))
                                Write(Strings.To);
                            using (Th(style: "width: 1px; text-align: center; white-space: nowrap"))
                                Write(Strings.Accounting_Method);
                            using (Th())
                                Write(Strings.Description);
                        }
                        foreach (var report in reports)
                        {
                            using (var tr = Tr())
                            {
                                using (var td = Td(style: "width: 1px"))
                                {
                                    // Passing the report's Key makes the form load that report
                                    // instead of creating one, and Referrer is set so the form can
                                    // return to this list.
                                    var handler = new TaxReconciliationForm
                                    {
                                        FileID = FileID,
                                        Key = report.Key,
                                        Referrer = ToReferrer()
                                    };
                                    using (A(handler.ToUrl(), @class: "btn-xs btn-default btn"))
                                        Write(Strings.Edit);
                                }
                                using (var td = Td(style: "width: 1px"))
                                {
                                    // The view gets no Referrer here, and its ParentHandler leads
                                    // back to this list.
                                    var handler = new TaxReconciliationView
                                    {
                                        FileID = FileID,
                                        Key = report.Key
                                    };
                                    using (A(handler.ToUrl(), @class: "btn-xs btn-default btn"))
                                        Write(Strings.View);
                                }
                                // Only the first period's dates are listed; comparative periods
                                // appear only in the view.
                                using (Td(style: "text-align: center; white-space: nowrap; width: 100px"))
                                    Write(report.Periods[0].From.ToLocalShortDisplayString());
                                using (Td(style: "text-align: center; white-space: nowrap; width: 100px"))
                                    Write(report.Periods[0].To.ToLocalShortDisplayString());
                                using (Td(style: "text-align: center; width: 1px; white-space: nowrap"))
                                {
                                    // The two checks are independent, so a basis other than
                                    // Accrual or Cash leaves the cell blank.
                                    if (report.AccountingBasis == AccountingBasis.Accrual)
                                        Write(Strings.Accrual_basis);
                                    if (report.AccountingBasis == AccountingBasis.Cash)
                                        Write(Strings.Cash_basis);
                                }
                                using (Td())
                                    Write(System.Net.WebUtility.HtmlEncode(report.Description));
                            }
                        }
                    }
                }
            }
        }
    }
}
