/*
 * Renders the administrator form for an employer contribution payslip item: a name box and two
 * account pickers, one for the expense side and one for the liability side. Both pickers list
 * every general ledger account in the file, grouped into one option group per chart-of-accounts
 * category, and bind the chosen account's key to ExpenseAccount or LiabilityAccount.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.PayslipItems
{
    using HttpFramework.Html;
    using Manager;
    using Manager.Globalization;
    using Manager.Model;
    using System.Linq;

    [Secured]
    [Roled(RoleNames.Administrator)]
    internal sealed class PayslipEmployerContributionItemForm : Form<PayslipContributionItem>
    {
        protected override string Text
        {
            get { return Strings.PayslipContributionItem; }
        }

        protected override void InnerGet()
        {
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.Name);
                }

                InputText("form-control input-sm", style: "width: 200px", dataBindValue: "value: Name");
            }
            
            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.ExpenseAccount);
                }
                using (Div(@class: "controls"))
                {
                    // The placeholder shows the suggested account kind while nothing is chosen,
                    // and the leading empty option lets the select hold no value.
                    using (Select(style: "width: 300px", dataBindValue: "select2data: ExpenseAccount", placeholder: Strings.WagesAndSalaries))
                    {
                        Option();
                        // Groups are ordered by the category's numeric value rather than its name,
                        // and accounts inside a group by NameWithCode; e.g. categories with values
                        // 2 and 1 render group 1 first.
                        foreach (var category in Objects
                            .Get(FileID.Value)
                            .OfType<GeneralLedgerAccount>()
                            .GroupBy(x => x.Category)
                            .OrderBy(x => (int)x.Key)
                            .ToArray())
                        {
                            var chartOfAccountsCategory = category.Key;
                            using (OptGroup(label: chartOfAccountsCategory.ToString()))
                            {
                                foreach (var gla in category.OrderBy(x => x.NameWithCode))
                                {
                                    // The option value is the account's Guid key as text, so the
                                    // bound field receives a key while the user sees NameWithCode.
                                    Option(value: gla.Key.ToString(), name: gla.NameWithCode);
                                }
                            }
                        }
                    }
                }
            }

            using (Div(@class: "form-group"))
            {
                using (Label())
                {
                    Write(Strings.LiabilityAccount);
                }
                using (Div(@class: "controls"))
                {
                    using (Select(style: "width: 300px", dataBindValue: "select2data: LiabilityAccount", placeholder: Strings.PayrollLiabilities))
                    {
                        Option();
                        // Same listing as the expense picker, queried again from Objects; a change
                        // to grouping or ordering must be made in both places to keep the two
                        // lists alike.
                        foreach (var category in Objects
                            .Get(FileID.Value)
                            .OfType<GeneralLedgerAccount>()
                            .GroupBy(x => x.Category)
                            .OrderBy(x => (int)x.Key)
                            .ToArray())
                        {
                            var chartOfAccountsCategory = category.Key;
                            using (OptGroup(label: chartOfAccountsCategory.ToString()))
                            {
                                foreach (var gla in category.OrderBy(x => x.NameWithCode))
                                {
                                    Option(value: gla.Key.ToString(), name: gla.NameWithCode);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
