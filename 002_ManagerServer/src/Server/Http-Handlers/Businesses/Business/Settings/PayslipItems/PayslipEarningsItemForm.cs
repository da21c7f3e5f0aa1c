/*
 * Renders the form for a payslip earnings item: a bound name field and a select of general ledger
 * accounts, grouped into option groups by chart of accounts category. The accounts come from the
 * objects of the current FileID, with categories in enum order and accounts sorted by name and
 * code within each category.
 */
using Manager.Globalization;
using Manager.Model;
using System;
using System.Linq;
using HttpFramework.Html;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.PayslipItems
{
    internal sealed class PayslipEarningsItemForm : Form<PayslipEarningsItem>
    {
        protected override string Text
        {
            get
            {
                return Strings.PayslipEarningsItem;
            }
        }

        protected override void InnerGet()
        {
            using (Div("form-group"))
            {
                using (Label())
                {
                    Write(Strings.Name);
                }

                // Unlike the account forms, the text is supplied by the "value: Name" binding
                // rather than by a value argument.
                InputText(null, "form-control input-sm", null, "width: 200px", null, null, false, null, "value: Name");
            }
            
            using (Div("form-group"))
            {
                using (Label())
                {
                    Write(Strings.Account);
                }

                using (Div("controls"))
                {
                    // The attribute tuple sets the select's placeholder to the wages and salaries
                    // text, and "select2data: Account" binds the chosen value.
                    using (Select(null, null, "width: 300px", "select2data: Account", null, null, false, new[] { new Tuple<string, string>("placeholder", Strings.WagesAndSalaries) }))
                    {
                        Option();

                        // Categories are ordered by the enum's numeric value, not by name. A
                        // category that has no accounts produces no grouping, so no empty optgroup
                        // is written.
                        foreach (IGrouping<ChartOfAccountsCategory, GeneralLedgerAccount> grouping in (from x in this.Objects.Get(FileID.Value).OfType<GeneralLedgerAccount>()
                                                                                                       group x by x.Category into x
                                                                                                       orderby (int)x.Key
                                                                                                       select x).ToArray())
                        {
                            // The optgroup label is the enum member name from ToString, not a
                            // localized string.
                            using (var optgroup = OptGroup(label: grouping.Key.ToString()))
                            {
                                // Within each category, accounts sort by NameWithCode using the
                                // default string comparer.
                                foreach (GeneralLedgerAccount generalLedgerAccount in from x in grouping
                                                                                      orderby x.NameWithCode
                                                                                      select x)
                                {
                                    // The option value is the account Key as text, and
                                    // NameWithCode is the visible label.
                                    Option(value: generalLedgerAccount.Key.ToString(), name: generalLedgerAccount.NameWithCode);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
