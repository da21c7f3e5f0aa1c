/*
 * Renders the page listing every saved definition of one report type in the current file, sorted
 * by the From the subclass gives. Subclasses supply only the title, the form and view handlers,
 * and how to read a definition's dates and description. Get builds the whole page from those. With
 * no definitions, the page shows only a large button for a new one, and the table is skipped.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports
{
    using System;
    using System.Linq;
    using Manager.Globalization;
    using ManagerServer.Extensions;

    // The Reports tab's saved definitions of one report, each to edit or view, with its period and description, as the
    // cash summary lists its own.
    abstract class ReportList<T> : HtmlResource where T : Manager.Model.Object
    {
        protected abstract string Title { get; }

        // the report's form (for a new definition when key is null) and view
        protected abstract HttpHandler Form(Guid? key);

        protected abstract HttpHandler View(Guid key);

        protected abstract DateTime From(T report);

        protected abstract DateTime? To(T report);

        protected abstract string Description(T report);

        public override void Get()
        {
            using (new Template(this, Title))
            {
                // Enumerable.OrderBy is stable, so definitions with the same From keep the order
                // Objects.Get returns them in.
                var reports = Objects.Get(FileID.Value).OfType<T>().OrderBy(From).ToArray();

                using (Div(@class: "panel panel-default"))
                {
                    using (Div(@class: "panel-heading"))
                    {
                        using (Span(@class: "header")) Write(Title);
                        // Form(null) is the link for a new definition; the empty-page button below
                        // builds the same link.
                        using (A(href: Form(null).ToUrl(), @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px")) Write(Strings.NewReport);
                    }

                    if (!reports.Any())
                    {
                        using (Div(@class: "well", style: "text-align: center; padding: 50px"))
                        using (A(href: Form(null).ToUrl(), @class: "btn btn-primary btn-lg", style: "font-weight: bold")) Write(Strings.NewReport);
                        // Returning here still leaves through every enclosing using, so each is
                        // disposed.
                        return;
                    }

                    using (Table(@class: "table table-striped"))
                    {
                        using (THead())
                        using (Tr())
                        {
                            // The two icon headings sit over the Edit and View button columns.
                            using (Th(style: "text-align: center")) Img("resources/webalys/_16px/edition-35.png");
                            using (Th(style: "text-align: center")) Img("resources/webalys/_16px/edition-29.png");
                            using (Th(style: "width: 1px; text-align: center; white-space: nowrap")) Write(Strings.From);
                            using (Th(style: "width: 1px; text-align: center; white-space: nowrap")) Write(Strings.To);
                            using (Th()) Write(Strings.Description);
                        }

                        // Each row's Edit and View links pass the definition's Key, so Form gets a
                        // key here and opens that saved definition.
                        foreach (var report in reports)
                            using (Tr())
                            {
                                using (Td(style: "width: 1px")) using (A(href: Form(report.Key).ToUrl(), @class: "btn-xs btn-default btn")) Write(Strings.Edit);
                                using (Td(style: "width: 1px")) using (A(href: View(report.Key).ToUrl(), @class: "btn-xs btn-default btn")) Write(Strings.View);
                                using (Td(style: "text-align: center; white-space: nowrap; width: 100px")) Write(From(report).ToLocalShortDisplayString());
                                using (Td(style: "text-align: center; white-space: nowrap; width: 100px")) Write(To(report).ToLocalShortDisplayString());
                                // Description is HTML-encoded before writing because it is free
                                // text, and null becomes an empty cell.
                                using (Td()) Write(System.Net.WebUtility.HtmlEncode(Description(report) ?? ""));
                            }
                    }
                }
            }
        }
    }
}
