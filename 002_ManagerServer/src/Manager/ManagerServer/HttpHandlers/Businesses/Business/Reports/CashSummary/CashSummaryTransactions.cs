/*
 * Lists the cash-basis general ledger transactions of one Account dated From to To inclusive,
 * newest first; CashSummaryView uses this as the drill-down behind each account cell. If their
 * base amounts sum below zero, all three amounts on every transaction are negated. The list then
 * reads as positive, matching the unsigned figure shown in the cell, so a sum of -150 is listed as
 * 150.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.CashSummary
{
    using Manager.Model.Enums;
    using Manager.Query;
    using System;
    using System.Linq;

    sealed class CashSummaryTransactions : TransactionViewer
    {
        public DateTime From;
        public DateTime To;
        public Guid Account;

        protected override Transaction[] GetTransactions()
        {
            var transactions = GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Cash).Where(x => x.IsCashTransaction && x.Account == Account && x.Date >= From && x.Date <= To).ToArray();

            if (transactions.Sum(x => x.BaseAmount) < 0)
            {
                foreach (var transaction in transactions)
                {
                    transaction.BaseAmount *= -1;
                    transaction.TransactionAmount *= -1;
                    transaction.AccountAmount *= -1;
                }
            }

            return transactions.OrderByDescending(x => x.Date).ToArray();
        }
    }
}
