/*
 * Builds the summary from accrual-basis ledger transactions. Each account's balance is the sum of
 * its transactions' base amounts; zero balances are dropped, and the rest are sorted by code, then
 * name. Balances are split by category into a balance sheet and a profit and loss statement.
 * Credit-side categories are negated so they read as positive, and Section writes each group with
 * its total. Net profit is the negated sum of the revenue and expense balances.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Summary
{
    using System;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using ManagerServer.Extensions;
    using ManagerServer.HttpHandlers.Businesses.Business.Settings.ChartOfAccounts;

    // The first tab of a business, where opening a business lands: the balance of every account from the ledger,
    // as a balance sheet and a profit and loss statement, each account linking to its transactions.
    internal sealed class Summary : HtmlResource
    {
        public override void Get()
        {
            // Everything is written inside the template, which frames the page under the Summary
            // title.
            using (new Template(this, Strings.Summary))
            {
                // Accounts without a code sort after coded ones because a null Code becomes
                // int.MaxValue.
                var accounts = this.GetAccountsWithTransactions(AccountingBasis.Accrual)
                    .Select(x => new { Account = x, Balance = x.Transactions.Sum(y => y.BaseAmount) })
                    .Where(x => x.Balance != 0)
                    .OrderBy(x => x.Account.Code ?? int.MaxValue).ThenBy(x => x.Account.Name)
                    .ToArray();
                // Revenue balances are negative and expenses positive, so negating their sum gives
                // profit. For example, revenue -1000 and expenses 600 sum to -400, giving a profit
                // of 400.
                var profit = -accounts.Where(x => x.Account.Category == ChartOfAccountsCategory.Revenue || x.Account.Category == ChartOfAccountsCategory.Expense).Sum(x => x.Balance);

                using (Table(style: "width: 100%"))
                using (Tr())
                {
                    using (Td(style: "width: 50%; vertical-align: top; padding-right: 10px"))
                    using (Table(@class: "table"))
                    {
                        Heading(Strings.Balance_sheet);
                        Section(Strings.Assets, accounts.Where(x => x.Account.Category == ChartOfAccountsCategory.Assets).Select(x => Tuple.Create(x.Account, x.Balance)));
                        // Liability and equity balances are credits held as negative numbers, so
                        // they are negated to print as positive amounts.
                        Section(Strings.Liabilities, accounts.Where(x => x.Account.Category == ChartOfAccountsCategory.Liability).Select(x => Tuple.Create(x.Account, -x.Balance)));
                        Section(Strings.Equity, accounts.Where(x => x.Account.Category == ChartOfAccountsCategory.Equity).Select(x => Tuple.Create(x.Account, -x.Balance)));
                    }

                    using (Td(style: "width: 50%; vertical-align: top; padding-left: 10px"))
                    using (Table(@class: "table"))
                    {
                        Heading(Strings.Profit_and_loss_statement);
                        // Income is negated like the balance sheet's credit categories; expenses
                        // keep their sign.
                        Section(Strings.Income, accounts.Where(x => x.Account.Category == ChartOfAccountsCategory.Revenue).Select(x => Tuple.Create(x.Account, -x.Balance)));
                        Section(Strings.Expenses, accounts.Where(x => x.Account.Category == ChartOfAccountsCategory.Expense).Select(x => Tuple.Create(x.Account, x.Balance)));
                        using (Tr())
                        {
                            using (Td(style: "font-weight: bold"))
                                Write(Strings.Net_profit_loss);
                            using (Td(style: "text-align: right; font-weight: bold"))
                                Write(profit.ToCurrencyString(null));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes a header row spanning both the name and amount columns.
        /// </summary>
        void Heading(string name)
        {
            using (Tr())
            using (Th(colspan: 2, style: "font-size: 16px"))
                Write(name);
        }

        // the accounts of a category with their balances (retained earnings holds the profit to date)
        void Section(string name, System.Collections.Generic.IEnumerable<Tuple<Accounts.Account, decimal>> balances)
        {
            using (Tr())
            using (Td(colspan: 2, style: "font-weight: bold"))
                Write(name);
            // Totals the already sign-adjusted amounts, so an empty category still prints a total
            // row of zero.
            var total = 0M;
            foreach (var balance in balances)
            {
                total += balance.Item2;
                using (Tr())
                {
                    using (Td(style: "padding-left: 20px"))
                    using (A(new AccountTransactions { FileID = FileID, Account = balance.Item1.Key }.ToUrl()))
                        Write(balance.Item1.Name);
                    using (Td(style: "text-align: right"))
                        Write(balance.Item2.ToCurrencyString(null));
                }
            }
            using (Tr())
            {
                using (Td(style: "font-weight: bold"))
                    Write(Strings.Total + " " + name);
                using (Td(style: "text-align: right; font-weight: bold"))
                    Write(total.ToCurrencyString(null));
            }
        }
    }
}
