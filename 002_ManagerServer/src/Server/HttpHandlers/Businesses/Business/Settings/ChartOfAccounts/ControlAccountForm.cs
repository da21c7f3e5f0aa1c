using ManagerServer.Extensions;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.ChartOfAccounts
{
    sealed class ControlAccountForm : Form<Manager.Model.ControlAccount>
    {
        public string Placeholder;

        protected override string Text => Manager.Globalization.Strings.Account;

        protected override bool IsUpdateOnly => true;

        protected override void PreGet(Manager.Model.ControlAccount o)
        {
            if (o.Category == null) o.Category = ChartOfAccountsCategory.Equity;
        }

        protected override void InnerGet()
        {
            using (Div(css: "form-group pull-right"))
            {
                using (Label())
                {
                    Write(Manager.Globalization.Strings.Code);
                }

                InputText(css: "form-control input-sm", style: "width: 100px; text-align: center", placeholder: Manager.Globalization.Strings.Optional, valueUpdate: "value: Code");
            }

            using (Div(css: "form-group"))
            {
                using (Label())
                {
                    Write(Manager.Globalization.Strings.Name);
                }

                InputText(css: "form-control input-sm", style: "width: 400px", placeholder: Placeholder, valueUpdate: "value: Name, valueUpdate: 'afterkeydown'");
            }

            if (this.Key.Value == Manager.Model.ChartOfAccounts.CapitalAccounts)
            {
                using (Div(css: "form-group"))
                {
                    using (Label())
                    {
                        Write(Manager.Globalization.Strings.Category);
                    }

                    using (Div(css: "controls"))
                    {
                        using (Select(style: "width: 200px", data: "select2value: Category"))
                        {
                            Option(text: Manager.Globalization.Strings.Assets, value: ChartOfAccountsCategory.Assets.ToString());
                            Option(text: Manager.Globalization.Strings.Liabilities, value: ChartOfAccountsCategory.Liabilities.ToString());
                            Option(text: Manager.Globalization.Strings.Equity, value: ChartOfAccountsCategory.Equity.ToString());
                        }
                    }
                }
            }

            if (new System.Guid[] { Manager.Model.ChartOfAccounts.InventorySales, Manager.Model.ChartOfAccounts.BillableTimeInvoiced, Manager.Model.ChartOfAccounts.BillableExpensesAssetAccount }.Contains(this.Key.Value) && TaxCodes.HasTaxCodes(this.Objects, FileID.Value))
            {
                using (Div(css: "form-group"))
                {
                    using (Label())
                    {
                        Write(Manager.Globalization.Strings.TaxCode);
                    }

                    using (Div(css: "controls"))
                    {
                        using (Select(style: "width: 200px", data: "select2data: TaxCode", placeholder: Manager.Globalization.Strings.NoTax))
                        {
                            Option();

                            foreach (TaxCodes.Item i in TaxCodes.GetTaxCodes(this.Objects, FileID.Value).OrderByDescending(x => x.GetEffectiveRate()))
                            {
                                Option(value: i.Key.ToString(), text: i.Name);
                            }
                        }
                    }
                }
            }

            if (this.Key == Manager.Model.ChartOfAccounts.RetainedEarnings || this.Key == Manager.Model.ChartOfAccounts.TaxLiability || this.Key == Manager.Model.ChartOfAccounts.PayrollLiabilities)
            {
                DateTime? startDate = StartDate.GetStartDate(this.Objects, this.FileID.Value);

                using (Div(css: "form-group"))
                {
                    using (Label(css: "checkbox", style: "margin-bottom: 5px"))
                    {
                        InputCheckbox(style: "margin-top: 3px", @checked: "checked: HasStartingBalance");

                        if (startDate == null) Write(Manager.Globalization.Strings.StartingBalance);
                        else Write(string.Format(Manager.Globalization.Strings.StartingBalanceAsAt, startDate.Value.ToLocalShortDisplayString()));
                    }

                    using (Div(data: "visible: HasStartingBalance"))
                    {
                        if (startDate == null)
                        {
                            using (Span(style: "padding: 5px; border: 1px solid #ccc; background-color: #ffffdb; font-size: 12px; color: #555; line-height: 150%; border-radius: 3px"))
                            {
                                Write("You will be able to enter starting balance once you set <b>Start date</b> under <b>Settings</b> tab.");
                            }
                        }
                        else
                        {
                            using (Table())
                            {
                                using (Tr())
                                {
                                    using (Td())
                                    {
                                        using (Select(data: "select2value: StartingBalanceType"))
                                        {
                                            Option(text: Manager.Globalization.Strings.Debit, value: StartingBalanceType.Debit.ToString());
                                            Option(text: Manager.Globalization.Strings.Credit, value: StartingBalanceType.Credit.ToString());
                                        }
                                    }
                                    using (Td()) InputText(css: "form-control input-sm", style: "width: 100px; text-align: right", placeholder: "0", valueUpdate: "value: StartingBalance");
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
