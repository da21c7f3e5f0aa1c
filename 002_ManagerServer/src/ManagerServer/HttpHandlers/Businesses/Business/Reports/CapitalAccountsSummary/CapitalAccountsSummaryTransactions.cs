namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CapitalAccountsSummary
{
    using System;
    using System.Linq;
    using Manager.Model;
    using Manager.Model.Enums;
    using Manager.Query;

    // The movements of one member's capital subaccount in the period, behind a figure of the capital accounts summary.
    sealed class CapitalAccountsSummaryTransactions : TransactionViewer
    {
        public DateTime From;
        public DateTime To;
        public Guid Member;
        public Guid MemberAccount;

        /// <summary>
        /// Cash basis is used and opening balances are excluded. Both ends of the period are
        /// inclusive, and the newest entries come first.
        /// </summary>
        protected override Transaction[] GetTransactions()
        {
            var transactions = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Cash)
                .Where(x => x.Account == ChartOfAccounts.CapitalAccounts && !x.IsOpeningBalance && x.Member == Member && x.MemberAccount == MemberAccount && x.Date >= From && x.Date <= To)
                .OrderByDescending(x => x.Date)
                .ToArray();

            // the sign the summary gives its figures: turned unless the capital accounts are an expense account
            var capitalAccounts = Objects.Get(FileID.Value).OfType<ControlAccount>().SingleOrDefault(x => x.Key == ChartOfAccounts.CapitalAccounts);
            // A missing control account is treated like a non-expense one, so the signs are
            // turned. Both amounts are turned together so they stay consistent.
            if (capitalAccounts == null || capitalAccounts.Category != ChartOfAccountsCategory.Expense)
                foreach (var transaction in transactions)
                {
                    transaction.BaseAmount *= -1;
                    transaction.TransactionAmount *= -1;
                }

            return transactions;
        }
    }
}
