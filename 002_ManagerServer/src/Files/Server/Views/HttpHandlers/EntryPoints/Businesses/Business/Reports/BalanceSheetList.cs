/*
 * Lists the business's saved balance sheet reports as a table with edit and view links. When none
 * qualify, it shows only a large button for creating one. Reports are read from the file's
 * objects; those without any period are dropped, and the rest are sorted by the date of their
 * first period, oldest first. New-report links open BalanceSheetForm with the view page as
 * referrer, and an accounting-method column is added under the same invoice test the form uses.
 */
using Manager;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using HttpFramework;
using HttpFramework.Html;
using ManagerServer.Extensions;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.BalanceSheet {
    sealed class BalanceSheetList : HtmlResource {
        public override void Get() {
            using (new Template(this, Strings.Balance_sheet))
            {
                // Requiring a non-empty Periods array both excludes reports with no date and makes
                // Periods[0] available for the orderby and for the date cell below.
                var balanceSheets = (from x in Objects.Get(FileID.Value).OfType<Manager.Model.BalanceSheet>()
                                 where x.Periods != null && x.Periods.Length > 0
                                 orderby x.Periods[0].Date
                                 select x).ToArray();

                // True when the file holds at least one sales or purchase invoice. It adds the
                // accounting-method header and the matching cells together, so the columns stay
                // aligned.
                var accountingMethods = Objects.Get(FileID.Value).OfType<SalesInvoice>().Any() || Objects.Get(FileID.Value).OfType<PurchaseInvoice>().Any();

                using (Div(@class: "panel panel-default"))
                {
                    using (Div(@class: "panel-heading"))
                    {
                        using (Span(@class: "header"))
                        {
                            Write(Strings.Balance_sheet);
                        }

                        // A new report has no Key yet, so the form gets BalanceSheetView as
                        // referrer with AppendKeyToReferrer set. The empty-state button below
                        // builds the same URL.
                        var href = new BalanceSheetForm() { FileID = FileID, Referrer = new BalanceSheetView() { FileID = FileID }.ToReferrer(), AppendKeyToReferrer = true }.ToUrl();
                        using (A(href, @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px"))
                        {
                            Write(Strings.NewReport);
                        }
                    }

                    // An empty list here means no report has a period, not necessarily that no
                    // reports exist.
                    if (!balanceSheets.Any() )
                    {
                        using (Div(style: "text-align: center; padding: 50px", @class: "well"))
                        {
                            var href = new BalanceSheetForm() { FileID = FileID, Referrer = new BalanceSheetView() { FileID = FileID }.ToReferrer(), AppendKeyToReferrer = true }.ToUrl();
                            using (A(href, @class: "btn btn-primary btn-lg", style: "font-weight: bold"))
                            {
                                Write(Strings.NewReport);
                            }
                        }

                        // Returning here skips the table, while the enclosing using blocks still
                        // dispose on the way out, so the panel and template are closed.
                        return;
                    }

                    using (Table(@class: "table table-striped"))
                    {
                        using (THead())
                        {
                            using (Tr())
                            {
                                using (Th(style: "text-align: center"))
                                {
                                    // The two icon-only headers sit above the Edit and View button
                                    // columns.
                                    Img("resources/webalys/_16px/edition-35.png");
                                }

                                using (Th(style: "text-align: center"))
                                {
                                    Img("resources/webalys/_16px/edition-29.png");
                                }

                                using (Th(style: "width: 1px; text-align: center; white-space: nowrap"))
                                {
                                    Write(Strings.Date);
                                }

                                if (accountingMethods)
                                {
                                    using (Th(style: "width: 1px; text-align: center; white-space: nowrap"))
                                    {
                                        Write(Strings.Accounting_Method);
                                    }
                                }

                                using (Th())
                                {
                                    Write(Strings.Description);
                                }
                            }
                        }

                        foreach (var i in balanceSheets)
                        {
                            using (Tr())
                            {
                                using (Td(style: "width: 1px"))
                                {
                                    // Editing passes this list page as referrer, unlike new
                                    // reports, which go to the view page.
                                    var href = new BalanceSheetForm() { FileID = FileID, Key = i.Key, Referrer = ToReferrer() }.ToUrl();
                                    using (A(href, @class: "btn-xs btn-default btn"))
                                    {
                                        Write(Strings.Edit);
                                    }
                                }

                                using (Td(style: "width: 1px"))
                                {
                                    var href = new BalanceSheetView() { FileID = FileID, Key = i.Key }.ToUrl();
                                    using (A(href, @class: "btn-xs btn-default btn"))
                                    {
                                        Write(Strings.View);
                                    }
                                }

                                using (Td(style: "text-align: center; width: 100px; white-space: nowrap"))
                                {
                                    // The date shown is the first period's, the same one the rows
                                    // are sorted by.
                                    Write(i.Periods[0].Date.ToLocalShortDisplayString());
                                }

                                if (accountingMethods)
                                {
                                    using (Td(style: "text-align: center; width: 1px; white-space: nowrap"))
                                    {
                                        // These are two independent checks, so a basis other than
                                        // Accrual or Cash leaves the cell empty.
                                        if (i.AccountingBasis == AccountingBasis.Accrual)
                                        {
                                            Write(Strings.Accrual_basis);
                                        }

                                        if (i.AccountingBasis == AccountingBasis.Cash)
                                        {
                                            Write(Strings.Cash_basis);
                                        }
                                    }
                                }

                                using (Td())
                                {
                                    // The description is user-entered text, so it is HTML-encoded
                                    // before being written into the cell.
                                    Write(System.Net.WebUtility.HtmlEncode(i.Description));
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
