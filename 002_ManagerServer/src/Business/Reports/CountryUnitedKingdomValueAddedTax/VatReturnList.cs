/*
 * Renders the page that lists the UK VAT returns stored in the current file, oldest period first.
 * It loads the file's objects, keeps only CountryUnitedKingdomVatReturn items and sorts them by
 * From. A header button links to a blank VatReturnForm. If no returns exist, a large centred
 * button with the same link replaces the table and the method returns early. Otherwise each return
 * gets one row with an Edit link back into VatReturnForm, a View link to VatReturnView, its dates,
 * its accounting basis and its description.
 */
using HttpFramework.Html;
using Manager;
using Manager.Globalization;
using Manager.Model.Regional.UnitedKingdom;
using ManagerServer.Extensions;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CountryUnitedKingdomValueAddedTax
{
    sealed class VatReturnList : HtmlResource
    {
        public override void Get()
        {
            using (new Template(this, "VAT Return"))
            {
                // ToArray runs the filter and sort once. Without it, the Any check and the foreach
                // below would each re-run the query over every object in the file. Returns with
                // equal From dates keep their load order, because OrderBy is a stable sort.
                var vatReturns = this.Objects.Get(FileID.Value)
                                     .OfType<CountryUnitedKingdomVatReturn>()
                                     .OrderBy(x => x.From)
                                     .ToArray();

                using (Div(@class: "panel panel-default"))
                {
                    using (Div(@class: "panel-heading"))
                    {
                        using (Span(@class: "header"))
                        {
                            Write("VAT Returns");
                        }

                        // No Key is set, so the form opens in create mode and its PreGet seeds the
                        // period. Referrer is set from ToReferrer() on this list page.
                        var newUrl = new VatReturnForm { FileID = FileID, Referrer = ToReferrer() }.ToUrl();

                        using (A(href: newUrl, @class: "btn btn-default btn-sm", style: "font-weight: bold; margin-left: 10px"))
                        {
                            Write("New VAT Return");
                        }
                    }

                    // In the empty case the table is never built. The early return still disposes
                    // the enclosing Div and Template using blocks.
                    if (!vatReturns.Any())
                    {
                        using (Div(@class: "well", style: "text-align: center; padding: 50px"))
                        {
                            var url = new VatReturnForm { FileID = FileID, Referrer = ToReferrer() }.ToUrl();

                            using (A(href: url, @class: "btn btn-primary btn-lg", style: "font-weight: bold"))
                            {
                                Write("New VAT Return");
                            }
                        }

                        return;
                    }

                    using (Table(@class: "table table-striped"))
                    {
                        // The six header cells must stay in the same order as the six Td cells
                        // written per row: edit, view, From, To, basis and description.
                        using (THead())
                        using (Tr())
                        {
                            using (Th(style: "text-align: center"))
                            {
                                Img("resources/webalys/_16px/edition-35.png");
                            }

                            using (Th(style: "text-align: center"))
                            {
                                Img("resources/webalys/_16px/edition-29.png");
                            }

                            using (Th(style: "width: 1px; text-align: center; white-space: nowrap"))
                            {
                                Write(Strings.From);
                            }

                            using (Th(style: "width: 1px; text-align: center; white-space: nowrap"))
                            {
                                Write(Strings.To);
                            }

                            using (Th(style: "width: 1px; text-align: center; white-space: nowrap"))
                            {
                                Write(Strings.Accounting_Method);
                            }

                            using (Th())
                            {
                                Write(Strings.Description);
                            }
                        }

                        foreach (var vatReturn in vatReturns)
                        {
                            using (Tr())
                            {
                                using (Td(style: "width: 1px"))
                                {
                                    // Unlike the create links, this URL carries the return's Key,
                                    // so the form edits that stored record instead of seeding
                                    // default dates. The View link below is built without a
                                    // Referrer.
                                    var editUrl = new VatReturnForm { Key = vatReturn.Key, FileID = FileID, Referrer = ToReferrer() }.ToUrl();

                                    using (A(href: editUrl, @class: "btn-xs btn-default btn"))
                                    {
                                        Write(Strings.Edit);
                                    }
                                }

                                using (Td(style: "width: 1px"))
                                {
                                    var viewUrl = new VatReturnView { Key = vatReturn.Key, FileID = FileID }.ToUrl();

                                    using (A(href: viewUrl, @class: "btn-xs btn-default btn"))
                                    {
                                        Write(Strings.View);
                                    }
                                }

                                using (Td(style: "text-align: center; white-space: nowrap; width: 100px"))
                                {
                                    Write(vatReturn.From.ToLocalShortDisplayString());
                                }

                                using (Td(style: "text-align: center; white-space: nowrap; width: 100px"))
                                {
                                    // To is nullable. A return without an end date gets an empty
                                    // cell, while From is always written.
                                    if (vatReturn.To != null) Write(vatReturn.To.Value.ToLocalShortDisplayString());
                                }

                                using (Td(style: "text-align: center; width: 1px; white-space: nowrap"))
                                {
                                    // These are two separate checks, so an AccountingBasis value
                                    // other than Accrual or Cash leaves the cell blank.
                                    if (vatReturn.AccountingBasis == Manager.Model.Enums.AccountingBasis.Accrual) Write(Strings.Accrual_basis);
                                    if (vatReturn.AccountingBasis == Manager.Model.Enums.AccountingBasis.Cash) Write(Strings.Cash_basis);
                                }

                                using (Td())
                                {
                                    // Description is free text entered through the form and is
                                    // HTML-encoded before it is written. For example, an entry of
                                    // "<b>" appears as literal characters rather than markup.
                                    Write(System.Net.WebUtility.HtmlEncode(vatReturn.Description));
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
