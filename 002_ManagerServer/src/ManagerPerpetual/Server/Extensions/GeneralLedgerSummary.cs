/*
 * Holds per-account ledger totals and derives net profit from the revenue and expense accounts
 * only.
 */
using System.Collections.Generic;
using System.Linq;
using Manager.Model;

namespace ManagerServer.Extensions
{
    public sealed class GeneralLedgerSummary
    {
        public List<GeneralLedgerSummaryAccount> Accounts = new List<GeneralLedgerSummaryAccount>();

        public decimal CalculateNetProfit()
        {
            // Debits are positive, so revenue net -100 plus expense net 40 sums to -60, and
            // negating gives a profit of 60.
            return this.Accounts.Where(x => x.Category == ChartOfAccountsCategory.Revenue || x.Category == ChartOfAccountsCategory.Expense).Sum(x => x.NetMovement) * -1;
        }

    }
}
