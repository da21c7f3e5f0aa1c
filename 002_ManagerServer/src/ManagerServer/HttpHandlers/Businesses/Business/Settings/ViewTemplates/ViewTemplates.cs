/*
 * Lists the business's view templates, sorted by name, inside the page Template, with links to
 * ViewTemplateForm. The panel heading has a New button that opens the form without a Key. Each row
 * has an Edit button that passes that template's Key. When there are no templates, a large New
 * button takes the place of the table and Get returns early.
 */
using System;
using System.Linq;
using System.Web;
using Manager.Globalization;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.ViewTemplates
{
    internal sealed class ViewTemplates : HtmlResource
    {
        public override void Get()
        {
            using (new Template(this, "View Templates"))
            {
                // FileID.Value throws when FileID is unset. Sorting by Name uses the default
                // string comparison.
                var objects = Objects.Get(FileID.Value).OfType<global::Manager.Model.ViewTemplate>().OrderBy(x => x.Name).ToArray();

                using (Div(@class: "panel panel-default"))
                {
                    using (var container = Div(@class: "panel-heading"))
                    {
                        using (Span(@class: "header"))
                            Write("View Templates");

                        // No Key is set, so the form opens a new template, and ToReferrer passes
                        // this page along with it.
                        var url = new ViewTemplateForm { FileID = FileID, Referrer = ToReferrer() }.ToUrl();

                        using (var a = A(href: url, @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px"))
                            Write("New View Template");
                    }

                    if (!objects.Any())
                    {
                        using (var container = Div(@class: "well", style: "text-align: center; padding: 50px"))
                        {
                            var url = new ViewTemplateForm { FileID = FileID, Referrer = ToReferrer() }.ToUrl();

                            using (var a = A(href: url, @class: "btn btn-primary btn-lg", style: "font-weight: bold"))
                                Write("New View Template");

                            // Returning inside the using blocks still disposes the well, panel and
                            // Template wrappers, innermost first, before Get exits.
                            return;
                        }
                    }

                    using (Table(@class: "table table-striped"))
                    {
                        using (THead())
                        {
                            // These header cells are placed directly in THead. The edit icon heads
                            // the narrow button column.
                            using (var header = Th(style: "text-align: center"))
                                Img("resources/webalys/_16px/edition-35.png");

                            using (var header = Th())
                                Write(Strings.Name);
                        }

                        foreach (var o in objects)
                        {
                            using (Tr())
                            {
                                // A width of 1px shrinks the column to the Edit button.
                                using (var cell = Td(style: "width: 1px"))
                                {
                                    // Setting Key opens the form on this template, and PreGet then
                                    // leaves its stored markup as it is.
                                    var url = new ViewTemplateForm { FileID = FileID, Referrer = ToReferrer(), Key = o.Key }.ToUrl();

                                    using (var a = A(href: url, @class: "btn-xs btn-default btn"))
                                        Write(Strings.Edit);
                                }

                                using (var cell = Td())
                                {
                                    Write(o.Name);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
