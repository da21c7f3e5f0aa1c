/*
 * Renders the update-only edit form for a built-in control account, with fields that depend on
 * which account key is open. Every account gets code and name inputs. The capital accounts entry
 * also gets a category choice. Inventory sales, billable time invoiced and the billable expenses
 * asset account get a tax code choice, but only when the file has tax codes. Retained earnings,
 * tax liability and payroll liabilities get a starting balance section that depends on the file's
 * start date. PreGet fills in a missing category before the form is shown.
 */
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
        /// <summary>
        /// Text shown inside the empty name input.
        /// </summary>
        public string Placeholder;

        protected override string Text => Manager.Globalization.Strings.Account;

        protected override bool IsUpdateOnly => true;

        protected override void PreGet(Manager.Model.ControlAccount o)
        {
            // Only a null category is replaced, so an existing choice is kept and the category
            // dropdown always has a value to show.
            if (o.Category == null) o.Category = ChartOfAccountsCategory.Equity;
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group pull-right"))
            {
                using (Label())
                {
                    Write(Manager.Globalization.Strings.Code);
                }

                // The code is optional and is placed to the right of the name.
                InputText(@class: "form-control input-sm", style: "width: 100px; text-align: center", placeholder: Manager.Globalization.Strings.Optional, dataBindValue: "value: Code");
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Manager.Globalization.Strings.Name);
                }

                // The Knockout valueUpdate 'afterkeydown' setting pushes each keystroke into the
                // model instead of waiting for the input to lose focus.
                InputText(@class: "form-control input-sm", style: "width: 400px", placeholder: Placeholder, dataBindValue: "value: Name, valueUpdate: 'afterkeydown'");
            }

            // Only the capital accounts entry may change category, and only between assets,
            // liabilities and equity.
            if (this.Key.Value == Manager.Model.ChartOfAccounts.CapitalAccounts)
            {
                using (Div(@class: "form-group"))
                {
                    using (Label())
                    {
                        Write(Manager.Globalization.Strings.Category);
                    }

                    using (Div(@class: "controls"))
                    {
                        using (Select(style: "width: 200px", dataBindValue: "select2value: Category"))
                        {
                            // Option values are enum member names, so they must match
                            // ChartOfAccountsCategory for the select2value binding to round-trip.
                            Option(name: Manager.Globalization.Strings.Assets, value: ChartOfAccountsCategory.Assets.ToString());
                            Option(name: Manager.Globalization.Strings.Liabilities, value: ChartOfAccountsCategory.Liability.ToString());
                            Option(name: Manager.Globalization.Strings.Equity, value: ChartOfAccountsCategory.Equity.ToString());
                        }
                    }
                }
            }

            // Both conditions must hold: the key is one of these three accounts, and the file
            // reports having tax codes. Otherwise no tax code field is shown.
            if (new System.Guid[] { Manager.Model.ChartOfAccounts.InventorySales, Manager.Model.ChartOfAccounts.BillableTimeInvoiced, Manager.Model.ChartOfAccounts.BillableExpensesAssetAccount }.Contains(this.Key.Value) && Manager.Query.TaxCodes.HasTaxCodes(this.Objects, FileID.Value))
            {
                using (Div(@class: "form-group"))
                {
                    using (Label())
                    {
                        Write(Manager.Globalization.Strings.TaxCode);
                    }

                    using (Div(@class: "controls"))
                    {
                        using (Select(style: "width: 200px", dataBindValue: "select2data: TaxCode", placeholder: Manager.Globalization.Strings.NoTax))
                        {
                            // The empty option lets the "No tax" placeholder show and keeps "no
                            // tax code" selectable.
                            Option();

                            // Tax codes are listed highest effective rate first.
                            foreach (Manager.Query.TaxCodes.Item i in Manager.Query.TaxCodes.GetTaxCodes(this.Objects, FileID.Value).OrderByDescending(x => x.GetEffectiveRate()))
                            {
                                Option(value: i.Key.ToString(), name: i.Name);
                            }
                        }
                    }
                }
            }

            if (this.Key == Manager.Model.ChartOfAccounts.RetainedEarnings || this.Key == Manager.Model.ChartOfAccounts.TaxLiability || this.Key == Manager.Model.ChartOfAccounts.PayrollLiabilities)
            {
                // The start date is read once and decides both the checkbox label and whether the
                // amount inputs appear.
                DateTime? startDate = Manager.Query.StartDate.GetStartDate(this.Objects, this.FileID.Value);

                using (Div(@class: "form-group"))
                {
                    using (Label(@class: "checkbox", style: "margin-bottom: 5px"))
                    {
                        InputCheckbox(style: "margin-top: 3px", dataBindValue: "checked: HasStartingBalance");

                        if (startDate == null) Write(Manager.Globalization.Strings.StartingBalance);
                        else Write(string.Format(Manager.Globalization.Strings.StartingBalanceAsAt, startDate.Value.ToLocalShortDisplayString()));
                    }

                    // The Knockout visible binding hides everything below until the checkbox is
                    // ticked.
                    using (Div(dataBindValue: "visible: HasStartingBalance"))
                    {
                        // Without a start date, only a hint is shown and no amount can be entered.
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
                                        // The balance is entered as an amount plus a debit or
                                        // credit side, the same shape the merge page writes back.
                                        using (Select(dataBindValue: "select2value: StartingBalanceType"))
                                        {
                                            Option(name: Manager.Globalization.Strings.Debit, value: StartingBalanceType.Debit.ToString());
                                            Option(name: Manager.Globalization.Strings.Credit, value: StartingBalanceType.Credit.ToString());
                                        }
                                    }
                                    using (Td()) InputText(@class: "form-control input-sm", style: "width: 100px; text-align: right", placeholder: "0", dataBindValue: "value: StartingBalance");
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
