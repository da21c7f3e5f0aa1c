/*
 * Renders a page that lists every TaxReportDefinition held in the Guid.Empty object collection as
 * a table row with an Edit link and its title. A Create link follows the table. Both kinds of link
 * are URLs built from a TaxReportDefinitionForm that carries the current referrer; only the Edit
 * links also set a Key.
 */
using System;
using System.Linq;
using Manager.Model;
using HttpFramework;

namespace ManagerServer.HttpHandlers.Misc
{
    sealed class TaxReportDefinitions : HtmlResource
    {
        public override void Get()
        {
            using (new Template(this, null))
            {
                using (Div(null, "print-reset", "width: 600px; margin-left: auto; margin-right: auto; padding: 50px; background-color: #fff; box-shadow: 0 1px 4px rgba(0, 0, 0, 0.067); border: 1px solid #ccc"))
                {
                    using (Div(null, "page-header", "margin: 0px; margin-bottom: 20px; padding-bottom: 20px;"))
                        using (H3(null, null, "margin: 0px")) Write("Tax Report Definitions");
                    using (P(null, null, "font-size: 12px")) Write("Use this tool to create country-specific tax reports based on in-built tax codes for Manager.");
                    using (Table(null, "table table-bordered", "border-right: 1px solid #ccc"))
                    {
                        // Definitions come from the Guid.Empty collection, filtered by type. When
                        // there are none, the table has no rows and only the Create button is
                        // useful.
                        foreach (var item in Objects.Get(Guid.Empty).OfType<TaxReportDefinition>())
                            using (Tr())
                            {
                                using (Td(null, null, "width: 1px"))
                                {
                                    // The Key tells the form which existing definition to load,
                                    // and the referrer from ToReferrer() travels in the URL along
                                    // with it.
                                    var form = new TaxReportDefinitionForm { Key = item.Key, Referrer = ToReferrer() };
                                    using (A(form.ToUrl(), null, "btn btn-default btn-xs")) Write("Edit");
                                }
                                using (Td()) Write(item.Title);
                            }
                    }

                    // This is the same form as the Edit links but with no Key set, so its URL
                    // names no existing definition.
                    var form2 = new TaxReportDefinitionForm { Referrer = ToReferrer() };
                    using (A(form2.ToUrl(), null, "btn btn-primary", "font-weight: bold")) Write("Create");
                }
            }
        }
    }
}
