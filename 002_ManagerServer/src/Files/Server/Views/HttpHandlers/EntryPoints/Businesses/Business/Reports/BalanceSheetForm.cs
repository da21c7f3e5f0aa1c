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
            if (!Key.HasValue) {
                o.Periods = new Manager.Model.BalanceSheet.Period[] { new Manager.Model.BalanceSheet.Period() { Date = Manager.DateTimeWithTimeZone.Today } };
            }
        }

        protected override void InnerGet() {
            using (Div(css_class: "pull-right"))
            {
                if (Objects.Get(FileID.Value).OfType<SalesInvoice>().Any() || Objects.Get(FileID.Value).OfType<PurchaseInvoice>().Any())
                {
                    using (Div(css_class: "form-group"))
                    {
                        using (Label())
                        {
                            Write(Strings.Accounting_Method);
                        }

                        using (Div(css_class: "controls"))
                        {
                            using (Select(data_bind: "select2value: AccountingBasis"))
                            {
                                Option(value: Manager.Model.Enums.AccountingBasis.AccrualBasis.ToString(), text: Strings.Accrual_basis);
                                Option(value: Manager.Model.Enums.AccountingBasis.CashBasis.ToString(), text: Strings.Cash_basis);
                            }
                        }
                    }
                }

                using (Div(css_class: "form-group"))
                {
                    using (Label())
                    {
                        Write(Strings.Type);
                    }

                    using (Div(css_class: "controls"))
                    {
                        using (Select(data_bind: "select2value: Type"))
                        {
                            Option(value: Manager.Model.Enums.BalanceSheetType.Unclassified.ToString(), text: "Unclassified");
                            Option(value: Manager.Model.Enums.BalanceSheetType.Classified.ToString(), text: "Classified");
                        }
                    }
                }

                using (Div(css_class: "form-group"))
                {
                    using (Label())
                    {
                        Write(Strings.Rounding);
                    }

                    using (Div(css_class: "controls"))
                    {
                        using (Select(data_bind: "select2value: Rounding"))
                        {
                            Option(value: Manager.Model.Enums.Rounding.Off.ToString(), text: Strings.Off);
                            Option(value: Manager.Model.Enums.Rounding.On.ToString(), text: Strings.On);
                        }
                    }
                }
            }

            using (Div(css_class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Title);
                }

                InputText(css_class: "form-control input-sm", style: "width: 300px", placeholder: Strings.Balance_sheet, data_bind: "value: Title");
            }

            using (Div(css_class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Description);
                }

                InputText(css_class: "form-control input-sm", style: "width: 300px", placeholder: Strings.Optional, data_bind: "value: Description");
            }

            using (Div(css_class: "form-group", style: "margin-left: -20px"))
            {
                using (Table())
                {
                    using (THead())
                    {
                        using (Tr())
                        {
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

                    using (TBody(data_bind: "sortable: { data: Periods, options: { handle: '.sortableHandle', cursor: 'move' } }"))
                    {
                        using (Tr())
                        {
                            using (Td(css_class: "sortableHandle", style: "cursor: move"))
                            {
                                this.Img("resources/webalys/_16px/interface-30.png", style: "margin-right: 4px", data_bind: "style: { opacity: ($root.Periods().length > 1) ? '0.25' : '0' }");
                            }

                            using (Td())
                            {
                                InputDate("Date");
                            }

                            using (Td(style: "vertical-align: top; padding-left: 5px; padding-top: 5px"))
                            {
                                using (A("#", css_class: "close", style: "font-size: 24px; float: none", data_bind: "click: $root.RemovePeriods, visible: $root.Periods().length > 1"))
                                {
                                    Write("&times;");
                                }
                            }
                        }
                    }
                }

                using (Button(css_class: "btn btn-default btn-sm", style: "margin-top: 10px; margin-left: 20px", data_bind: "click: AddPeriods"))
                {
                    Write(Strings.AddComparativeColumn);
                }
            }

            using (Div(css_class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Footer);
                }

                Textarea(css_class: "form-control input-sm", style: "width: 500px; height: 100px", data_bind: "value: Footer", indent: true);
            }

            if (AccountCodes.AccountCodesInUse(this))
            {
                using (Div(css_class: "checkbox"))
                {
                    using (Label())
                    {
                        InputCheckbox(data_bind: "checked: AccountCodes");
                        Write(Strings.ShowAccountCodes);
                    }
                }
            }
        }
    }
}
