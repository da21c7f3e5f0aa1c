/*
 * Renders the edit form for a balance sheet report. PreGet seeds a new report with one period
 * dated today, then InnerGet writes the HTML controls, each tied through a data-bind attribute to
 * a view-model property (AccountingBasis, Type, Rounding, Title, Description, Periods, Footer,
 * AccountCodes). Some controls appear only when the business data calls for them: the
 * accounting-method selector needs at least one sales or purchase invoice, and the account-codes
 * checkbox needs account codes in use. The period table is a reorderable list whose add and remove
 * actions are bound to AddPeriods and RemovePeriods on the view-model root.
 */
using System;
using System.Linq;
using Manager;
using Manager.Globalization;
using Manager.Model;
using HttpFramework.Html;
using ManagerServer.Extensions;
using Manager.Model.Enums;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.BalanceSheet {
    sealed class BalanceSheetForm : Form<Manager.Model.BalanceSheet> {
        protected override string Text {
            get {
                return Strings.Balance_sheet;
            }
        }

        protected override void PreGet(Manager.Model.BalanceSheet o) {
            // Only a report without a Key gets the default single period dated today; an edited
            // report keeps its saved periods untouched.
            if (!Key.HasValue) {
                o.Periods = new Manager.Model.BalanceSheet.Period[] { new Manager.Model.BalanceSheet.Period() { Date = Manager.DateTimeWithTimeZone.Today } };
            }
        }

        protected override void InnerGet() {
            using (Div(@class: "pull-right"))
            {
                // The accounting-method selector is written only when the file holds at least one
                // sales or purchase invoice. The list page uses the same test to decide whether to
                // show its accounting-method column.
                if (Objects.Get(FileID.Value).OfType<SalesInvoice>().Any() || Objects.Get(FileID.Value).OfType<PurchaseInvoice>().Any())
                {
                    using (Div(@class: "form-group"))
                    {
                        using (Label())
                        {
                            Write(Strings.Accounting_Method);
                        }

                        using (Div(@class: "controls"))
                        {
                            using (Select(dataBindValue: "select2value: AccountingBasis"))
                            {
                                // Option values are the enum member names from ToString, so the
                                // bound AccountingBasis value is the text Accrual or Cash.
                                Option(value: Manager.Model.Enums.AccountingBasis.Accrual.ToString(), name: Strings.Accrual_basis);
                                Option(value: Manager.Model.Enums.AccountingBasis.Cash.ToString(), name: Strings.Cash_basis);
                            }
                        }
                    }
                }

                using (Div(@class: "form-group"))
                {
                    using (Label())
                    {
                        Write(Strings.Type);
                    }

                    using (Div(@class: "controls"))
                    {
                        using (Select(dataBindValue: "select2value: Type"))
                        {
                            Option(value: Manager.Model.Enums.BalanceSheetType.Unclassified.ToString(), name: "Unclassified");
                            Option(value: Manager.Model.Enums.BalanceSheetType.Classified.ToString(), name: "Classified");
                        }
                    }
                }

                using (Div(@class: "form-group"))
                {
                    using (Label())
                    {
                        Write(Strings.Rounding);
                    }

                    using (Div(@class: "controls"))
                    {
                        using (Select(dataBindValue: "select2value: Rounding"))
                        {
                            Option(value: Manager.Model.Enums.Rounding.Off.ToString(), name: Strings.Off);
                            Option(value: Manager.Model.Enums.Rounding.On.ToString(), name: Strings.On);
                        }
                    }
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Title);
                }

                InputText(@class: "form-control input-sm", style: "width: 300px", placeholder: Strings.Balance_sheet, dataBindValue: "value: Title");
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Description);
                }

                InputText(@class: "form-control input-sm", style: "width: 300px", placeholder: Strings.Optional, dataBindValue: "value: Description");
            }

            using (Div(@class: "form-group", style: "margin-left: -20px"))
            {
                using (Table())
                {
                    using (THead())
                    {
                        using (Tr())
                        {
                            // The empty first and last header cells sit above the drag-handle and
                            // remove columns of each row.
                            using (Th())
                            {
                            }

                            using (Th())
                            {
                                using (Label())
                                {
                                    Write(Strings.Date);
                                }
                            }

                            using (Th())
                            {
                            }
                        }
                    }

                    // The sortable binding repeats this single row template for every entry in
                    // Periods, and rows can be dragged only by cells with the sortableHandle
                    // class. The first period is the one the list page shows as the report date.
                    using (TBody(dataBindValue: "sortable: { data: Periods, options: { handle: '.sortableHandle', cursor: 'move' } }"))
                    {
                        using (Tr())
                        {
                            using (Td(@class: "sortableHandle", style: "cursor: move"))
                            {
                                // The handle icon is faded to 0.25 opacity when there are two or
                                // more periods and made fully transparent when there is just one,
                                // as a single row has nothing to reorder.
                                this.Img("resources/webalys/_16px/interface-30.png", style: "margin-right: 4px", dataBindValue: "style: { opacity: ($root.Periods().length > 1) ? '0.25' : '0' }");
                            }

                            using (Td())
                            {
                                InputDate("Date");
                            }

                            using (Td(style: "vertical-align: top; padding-left: 5px; padding-top: 5px"))
                            {
                                // The remove link is hidden while only one period remains, so the
                                // form cannot remove the last period and a saved report keeps a
                                // first date.
                                using (A("#", @class: "close", style: "font-size: 24px; float: none", dataBindValue: "click: $root.RemovePeriods, visible: $root.Periods().length > 1"))
                                {
                                    Write("&times;");
                                }
                            }
                        }
                    }
                }

                // Each click calls AddPeriods on the view model to add another date column for
                // comparison.
                using (Button(@class: "btn btn-default btn-sm", style: "margin-top: 10px; margin-left: 20px", dataBindValue: "click: AddPeriods"))
                {
                    Write(Strings.AddComparativeColumn);
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Footer);
                }

                Textarea(@class: "form-control input-sm", style: "width: 500px; height: 100px", dataBindValue: "value: Footer", spellcheck: true);
            }

            // The checkbox is offered only when AccountCodes.AccountCodesInUse reports codes in
            // use for this file.
            if (AccountCodes.AccountCodesInUse(this))
            {
                using (Div(@class: "checkbox"))
                {
                    using (Label())
                    {
                        InputCheckbox(dataBindValue: "checked: AccountCodes");
                        Write(Strings.ShowAccountCodes);
                    }
                }
            }
        }
    }
}
