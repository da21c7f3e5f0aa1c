/*
 * Builds the capital accounts summary report, with one row per capital account member, one column
 * per capital subaccount that has activity in the period, and opening and closing balance columns.
 * It reads cash-basis general ledger transactions posted to the capital accounts control account
 * up to the report end date. The sign of each amount depends on the control account's category.
 * Each movement cell gets a drill-down handler for that member and subaccount. ParentHandler and
 * EditHandler link back to the list and to the form for the same report key.
 */
using System.Collections.Generic;
using System.Linq;
using ManagerServer.Extensions;
using Manager;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Model.Master;
using Manager.Query;
using Manager.Globalization;
using ManagerServer.HttpHandlers.Businesses.Business.Reports.Report;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CapitalAccountsSummary
{
    internal sealed class CapitalAccountsSummaryView : Report<Manager.Model.CapitalAccountsSummary>
    {
        public override string Name
        {
            get { return Strings.CapitalAccountsSummary; }
        }

        public override HttpHandler ParentHandler
        {
            get { return new CapitalAccountsSummaryList() { FileID = this.FileID }; }
        }

        public override HttpHandler EditHandler
        {
            get { return new CapitalAccountsSummaryForm() { FileID = this.FileID, Key = this.Key, Referrer = this.ToReferrer() }; }
        }

        public override ViewModel GetViewModel(Manager.Model.CapitalAccountsSummary report)
        {
            var viewModel = new ViewModel();
            viewModel.Title = report.Title;
            if (report.Rounding == Rounding.On)
                viewModel.WholeNumbers = true;
            // When To is null the period runs to today, and the same fallback is used for
            // filtering transactions and for drill-down links.
            viewModel.Subtitle = string.Format(Strings.For_the_period_from_XXX_to_XXX, report.From.ToLocalShortDisplayString(), (report.To ?? DateTimeWithTimeZone.Today).ToLocalShortDisplayString());
            viewModel.Footer = report.Footer;

            // Equity is the default; only an Expense or Revenue category on the control account
            // overrides it, so any other category is treated as Equity.
            var capitalAccountsCategory = ChartOfAccountsCategory.Equity;
            var capitalAccounts = this.Objects.Get(this.FileID.Value).OfType<ControlAccount>().SingleOrDefault(x => x.Key == ChartOfAccounts.CapitalAccounts);
            if (capitalAccounts != null)
            {
                if (capitalAccounts.Category == ChartOfAccountsCategory.Expense)
                    capitalAccountsCategory = ChartOfAccountsCategory.Expense;
                if (capitalAccounts.Category == ChartOfAccountsCategory.Revenue)
                    capitalAccountsCategory = ChartOfAccountsCategory.Revenue;
            }

            // For Equity and Revenue, ledger amounts are negated so credit balances show as
            // positive, e.g. a base amount of -500 becomes 500; Expense keeps sign 1.
            var sign = 1;
            if (capitalAccountsCategory == ChartOfAccountsCategory.Equity)
                sign = -1;
            if (capitalAccountsCategory == ChartOfAccountsCategory.Revenue)
                sign = -1;

            // This is a deferred query, so each later Where, Any or Sum re-evaluates it against
            // the general ledger.
            var generalLedgerTransactions = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(this.Objects, this.FileID.Value, AccountingBasis.Cash).Where(x => x.Account == ChartOfAccounts.CapitalAccounts && x.Date <= (report.To ?? DateTimeWithTimeZone.Today));
            // A subaccount becomes a column only if some transaction dated within the period
            // references it, opening-balance entries included.
            var activeMemberAccounts = new HashSet<System.Guid>(generalLedgerTransactions.Where(x => x.Date >= report.From && x.MemberAccount.HasValue).Select(x => x.MemberAccount.Value).Distinct().ToArray());
            var members = this.Objects.Get(this.FileID.Value).OfType<CapitalAccount>().OrderBy(x => x.Name).ToArray();
            var accounts = this.Objects.Get(this.FileID.Value).OfType<CapitalSubaccount>().Where(x => activeMemberAccounts.Contains(x.Key)).ToList();
            // Expense claims has no stored subaccount, so a synthetic column is added when any
            // in-period transaction uses its key.
            if (activeMemberAccounts.Contains(Manager.Model.CapitalAccounts.ExpenseClaims))
                accounts.Add(new CapitalSubaccount() { Key = Manager.Model.CapitalAccounts.ExpenseClaims, Name = Strings.ExpenseClaims });
            accounts = accounts.OrderBy(x => x.Name).ToList();

            viewModel.Columns.Add(new Report.Column()
            {
                Name = Strings.Opening_balance,
                Total = true,
                NumberStyle = NumberStyle.CurrencyParentheses,
            });

            foreach (var account in accounts)
                viewModel.Columns.Add(new Report.Column()
                {
                    Name = account.Name,
                    Total = true,
                    NumberStyle = NumberStyle.CurrencyParentheses,
                });

            viewModel.Columns.Add(new Report.Column()
            {
                Name = Strings.Closing_balance,
                Total = true,
                NumberStyle = NumberStyle.CurrencyParentheses,
                IsBold = true,
            });

            foreach (var member in members)
            {
                var closingBalance = default(decimal);

                // The opening balance is everything dated before From, plus opening-balance
                // entries dated inside the period, which count as a starting position rather than
                // as movement.
                var openingBalance = generalLedgerTransactions.Where(x => x.Date < report.From && x.Member == member.Key).Sum(x => x.BaseAmount) * sign;
                openingBalance += generalLedgerTransactions.Where(x => x.IsOpeningBalance && x.Date >= report.From && x.Member == member.Key).Sum(x => x.BaseAmount) * sign;

                closingBalance += openingBalance;

                // A member is skipped only when the opening balance is zero and there is no
                // movement; movements that net to zero still produce a row.
                var hasMovement = generalLedgerTransactions.Any(x => !x.IsOpeningBalance && x.Date >= report.From && x.Member == member.Key);
                if (openingBalance == decimal.Zero && !hasMovement)
                    continue;

                var row = new Report.Row()
                {
                    Name = member.Name,
                };
                row.Cells.Add(new Report.Cell()
                {
                    Value = openingBalance,
                });

                foreach (var account in accounts)
                {
                    // Opening-balance entries are excluded here because they are already in the
                    // opening column. The closing balance is the opening balance plus these
                    // subaccount cells.
                    var amount = generalLedgerTransactions.Where(x => !x.IsOpeningBalance && x.Date >= report.From && x.Member == member.Key && x.MemberAccount == account.Key).Sum(x => x.BaseAmount) * sign;
                    closingBalance += amount;

                    // The cell links to the transactions for this member and subaccount over the
                    // same From and To as the report.
                    row.Cells.Add(new Report.Cell()
                    {
                        HttpHandler = new CapitalAccountsSummaryTransactions()
                        {
                            FileID = this.FileID,
                            From = report.From,
                            To = report.To ?? DateTimeWithTimeZone.Today,
                            Member = member.Key,
                            MemberAccount = account.Key,
                            Parentheses = true,
                        },
                        Value = amount,
                    });
                }

                row.Cells.Add(new Report.Cell()
                {
                    Value = closingBalance,
                });

                viewModel.Rows.Add(row);
            }

            return viewModel;
        }
    }
}
