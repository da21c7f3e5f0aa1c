/*
 * Lists one account's transactions, newest first, using accrual-basis figures. The account is
 * picked by the Account field, and an unknown key gives an empty list.
 */
using Manager.Query;
using static ManagerServer.Extensions.Accounts;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Settings.ChartOfAccounts
{
    sealed class AccountTransactions : TransactionViewer
    {
        public Guid Account;

        protected override Transaction[] GetTransactions()
        {
            // SingleOrDefault returns null when no account has this key, and throws if more than
            // one does.
            Account account = this.GetAccountsWithTransactions(Manager.Model.Enums.AccountingBasis.Accrual).SingleOrDefault(x => x.Key == this.Account);
            if (account != null) return account.Transactions.OrderByDescending(x => x.Date).ToArray();
            return new Transaction[0];
        }
    }
}
