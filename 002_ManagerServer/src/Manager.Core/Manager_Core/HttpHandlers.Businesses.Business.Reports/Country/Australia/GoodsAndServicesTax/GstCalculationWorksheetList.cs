/*
 * Renders an HTML page listing the GST calculation worksheets stored in the current file, oldest
 * start date first. A panel heading always offers a link to create a new worksheet. When none
 * exist, a large create button is shown instead of a table. Otherwise each worksheet gets one
 * table row with edit and view links, its period dates, its accounting basis and its description.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CountryAustraliaGoodsAndServicesTax
{
    using HttpFramework;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Regional.Australia;
    using System;
    using System.Linq;

    using Extensions;
    internal sealed class GstCalculationWorksheetList : HtmlResource
    {
        public override void Get()
        {
            using (new Template(this, "GST Calculation Worksheet Reports"))
            {
                // Materialising the sorted worksheets into an array lets the emptiness check and
                // the row loop share one enumeration instead of querying the objects twice.
                var gstCalculationWorksheets = this.Objects.Get(FileID.Value).OfType<CountryAustraliaGstCalculationWorksheet>().OrderBy(x => x.From).ToArray();

                using (this.Div(@class: "panel panel-default"))
                {
                    using (this.Div(@class: "panel-heading"))
                    {
                        using (this.Span(@class: "header"))
                            this.Write("GST Calculations for BAS");

                        // The form URL carries this page as referrer, so the form can return here
                        // after saving or cancelling.
                        using (this.A(@class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px", href: new GstCalculationWorksheetForm { FileID = this.FileID, Referrer = this.ToReferrer() }.ToUrl()))
                            this.Write("New GST Calculation for BAS");
                    }

                    if (!gstCalculationWorksheets.Any())
                    {
                        using (this.Div(@class: "well", style: "text-align: center; padding: 50px"))
                        using (this.A(@class: "btn btn-primary btn-lg", style: "font-weight: bold", href: new GstCalculationWorksheetForm { FileID = this.FileID, Referrer = this.ToReferrer() }.ToUrl()))
                            this.Write("New GST Calculation for BAS");

                        // Returning here still disposes every enclosing using block as the method
                        // unwinds, so the panel and the template are ended even though no table is
                        // written.
                        return;
                    }

                    using (this.Table(@class: "table table-striped"))
                    {
                        using (this.THead())
                            using (this.Tr())
                            {
                                // These two image headers sit above the edit and view button
                                // columns, which have no text headings.
                                using (this.Th(style: "text-align: center"))
                                    this.Img(src: "resources/webalys/_16px/edition-35.png");

                                using (this.Th(style: "text-align: center"))
                                    this.Img(src: "resources/webalys/_16px/edition-29.png");

                                // A width of 1px combined with nowrap shrinks the column to the
                                // width of its content.
                                using (this.Th(style: "width: 1px; text-align: center; white-space: nowrap"))
                                    this.Write(Strings.From);

                                using (this.Th(style: "width: 1px; text-align: center; white-space: nowrap"))
                                    this.Write(Strings.To);

                                using (this.Th(style: "width: 1px; text-align: center; white-space: nowrap"))
                                    this.Write(Strings.Accounting_Method);

                                using (this.Th())
                                    this.Write(Strings.Description);
                            }

                        foreach (var csgc in gstCalculationWorksheets)
                            using (this.Tr())
                            {
                                // The edit link passes the worksheet key, so the same form that
                                // creates worksheets opens this one, again with this page as
                                // referrer.
                                using (this.Td(style: "width: 1px"))
                                using (this.A(@class: "btn-xs btn-default btn", href: new GstCalculationWorksheetForm { FileID = this.FileID, Key = csgc.Key, Referrer = this.ToReferrer() }.ToUrl()))
                                    this.Write(Strings.Edit);

                                // The view link carries no referrer, unlike the form links.
                                using (this.Td(style: "width: 1px"))
                                using (this.A(@class: "btn-xs btn-default btn", href: new GstCalculationWorksheetView { FileID = this.FileID, Key = csgc.Key }.ToUrl()))
                                    this.Write(Strings.View);

                                using (this.Td(style: "text-align: center; white-space: nowrap; width: 100px"))
                                    this.Write(csgc.From.ToLocalShortDisplayString());

                                using (this.Td(style: "text-align: center; white-space: nowrap; width: 100px"))
                                {
                                    // The end date is nullable; a worksheet with no end date
                                    // leaves this cell empty.
                                    if (csgc.To.HasValue) this.Write(csgc.To.Value.ToLocalShortDisplayString());
                                }

                                using (this.Td(style: "text-align: center; width: 1px; white-space: nowrap"))
                                {
                                    // Only the Accrual and Cash values write text, so any other
                                    // accounting basis leaves the cell blank.
                                    if (csgc.AccountingBasis == Manager.Model.Enums.AccountingBasis.Accrual) this.Write(Strings.Accrual_basis);
                                    if (csgc.AccountingBasis == Manager.Model.Enums.AccountingBasis.Cash) this.Write(Strings.Cash_basis);
                                }

                                using (this.Td())
                                    this.Write(System.Net.WebUtility.HtmlEncode(csgc.Description));
                            }
                    }
                }
            }
        }
    }
}
