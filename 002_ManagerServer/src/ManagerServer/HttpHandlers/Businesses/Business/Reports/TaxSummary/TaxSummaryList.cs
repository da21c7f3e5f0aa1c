namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.TaxSummary
{
    using Extensions;
    using HttpFramework;
    using Manager.Globalization;
    using Manager.Model;
    using System;
    using System.Linq;

    // The Reports tab's tax summary: its report definitions, each to edit or view, as the cash summary lists its own.
    sealed class TaxSummaryList : HtmlResource
    {
        public override void Get()
        {
            using (new Template(this, Strings.Tax_summary))
            {
                var reports = Objects.Get(FileID.Value).OfType<Manager.Model.TaxSummary>().OrderBy(x => x.From);

                using (Div(@class: "panel panel-default"))
                {
                    using (Div(@class: "panel-heading"))
                    {
                        using (Span(@class: "header")) Write(Strings.Tax_summary);

                        var reportForm = new TaxSummaryForm
                        {
                            FileID = FileID,
                            Referrer = ToReferrer()
                        };

                        using (A(href: reportForm.ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px")) Write(Strings.NewReport);
                    }

                    if (!reports.Any())
                    {
                        using (Div(@class: "well", style: "text-align: center; padding: 50px"))
                        {
                            var reportForm = new TaxSummaryForm
                            {
                                FileID = FileID,
                                Referrer = ToReferrer()
                            };

                            using (A(href: reportForm.ToUrl(), @class: "btn btn-primary btn-lg", style: "font-weight: bold")) Write(Strings.NewReport);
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
                        }

                        foreach (var report in reports)
                        {
                            using (Tr())
                            {
                                var reportForm = new TaxSummaryForm
                                {
                                    FileID = FileID,
                                    Key = report.Key,
                                    Referrer = ToReferrer()
                                };

                                using (Td(style: "width: 1px")) using (A(href: reportForm.ToUrl(), @class: "btn-xs btn-default btn")) Write(Strings.Edit);

                                var reportView = new TaxSummaryView
                                {
                                    FileID = FileID,
                                    Key = report.Key
                                };

                                using (Td(style: "width: 1px")) using (A(href: reportView.ToUrl(), @class: "btn-xs btn-default btn")) Write(Strings.View);
                                using (Td(style: "text-align: center; white-space: nowrap; width: 100px")) Write(report.From.ToLocalShortDisplayString());
                                using (Td(style: "text-align: center; white-space: nowrap; width: 100px")) Write(report.To.ToLocalShortDisplayString());
                            }
                        }
                    }
                }
            }
        }
    }
}
