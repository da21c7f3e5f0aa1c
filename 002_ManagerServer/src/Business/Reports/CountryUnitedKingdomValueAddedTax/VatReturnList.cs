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
                var vatReturns = this.Objects.Get(FileID.Value)
                                     .OfType<CountryUnitedKingdomVatReturn>()
                                     .OrderBy(x => x.From)
                                     .ToArray();

                using (Div(CssClass: "panel panel-default"))
                {
                    using (Div(CssClass: "panel-heading"))
                    {
                        using (Span(CssClass: "header"))
                        {
                            Write("VAT Returns");
                        }

                        var newUrl = new VatReturnForm { FileID = FileID, Referrer = ToReferrer() }.ToUrl();

                        using (A(href: newUrl, CssClass: "btn btn-default btn-sm", Style: "font-weight: bold; margin-left: 10px"))
                        {
                            Write("New VAT Return");
                        }
                    }

                    if (!vatReturns.Any())
                    {
                        using (Div(CssClass: "well", Style: "text-align: center; padding: 50px"))
                        {
                            var url = new VatReturnForm { FileID = FileID, Referrer = ToReferrer() }.ToUrl();

                            using (A(href: url, CssClass: "btn btn-primary btn-lg", Style: "font-weight: bold"))
                            {
                                Write("New VAT Return");
                            }
                        }

                        return;
                    }

                    using (Table(CssClass: "table table-striped"))
                    {
                        using (THead())
                        using (Tr())
                        {
                            using (Th(Style: "text-align: center"))
                            {
                                Img("resources/webalys/_16px/edition-35.png");
                            }

                            using (Th(Style: "text-align: center"))
                            {
                                Img("resources/webalys/_16px/edition-29.png");
                            }

                            using (Th(Style: "width: 1px; text-align: center; white-space: nowrap"))
                            {
                                Write(Strings.From);
                            }

                            using (Th(Style: "width: 1px; text-align: center; white-space: nowrap"))
                            {
                                Write(Strings.To);
                            }

                            using (Th(Style: "width: 1px; text-align: center; white-space: nowrap"))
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
                                using (Td(Style: "width: 1px"))
                                {
                                    var editUrl = new VatReturnForm { Key = vatReturn.Key, FileID = FileID, Referrer = ToReferrer() }.ToUrl();

                                    using (A(href: editUrl, CssClass: "btn-xs btn-default btn"))
                                    {
                                        Write(Strings.Edit);
                                    }
                                }

                                using (Td(Style: "width: 1px"))
                                {
                                    var viewUrl = new VatReturnView { Key = vatReturn.Key, FileID = FileID }.ToUrl();

                                    using (A(href: viewUrl, CssClass: "btn-xs btn-default btn"))
                                    {
                                        Write(Strings.View);
                                    }
                                }

                                using (Td(Style: "text-align: center; white-space: nowrap; width: 100px"))
                                {
                                    Write(vatReturn.From.ToLocalShortDisplayString());
                                }

                                using (Td(Style: "text-align: center; white-space: nowrap; width: 100px"))
                                {
                                    if (vatReturn.To != null) Write(vatReturn.To.Value.ToLocalShortDisplayString());
                                }

                                using (Td(Style: "text-align: center; width: 1px; white-space: nowrap"))
                                {
                                    if (vatReturn.AccountingBasis == Manager.Model.Enums.AccountingBasis.Accrual) Write(Strings.Accrual_basis);
                                    if (vatReturn.AccountingBasis == Manager.Model.Enums.AccountingBasis.Cash) Write(Strings.Cash_basis);
                                }

                                using (Td())
                                {
                                    Write(vatReturn.Description);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
