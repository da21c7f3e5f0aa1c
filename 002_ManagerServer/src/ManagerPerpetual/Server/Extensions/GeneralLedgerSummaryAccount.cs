/*
 * Carries one account's identity, category, transactions and opening balance, and recomputes
 * debit, credit, net movement and closing totals from Transactions on every read.
 */
using System;
using System.Linq;
using Manager.Query;
using Manager.Model;

namespace ManagerServer.Extensions
{
    public sealed class GeneralLedgerSummaryAccount
    {
        internal Guid Key;
        internal int? Code;
        internal string Name;
        internal ChartOfAccountsCategory Category;
        internal Transaction[] Transactions;
        internal Transaction[] OpeningBalanceTransactions;
        internal decimal OpeningBalance;
        internal decimal TotalDebits { get { return Transactions.Where(x => x.BaseAmount > 0).Sum(x => x.BaseAmount); } }
        /// <summary>
        /// Credits are the negative amounts, negated so the total reads positive; zero amounts
        /// count as neither debit nor credit.
        /// </summary>
        internal decimal TotalCredits { get { return Transactions.Where(x => x.BaseAmount < 0).Sum(x => x.BaseAmount) * -1; } }
        internal decimal NetMovement { get { return this.TotalDebits - this.TotalCredits; } }
        internal decimal ClosingBalance { get { return this.OpeningBalance + this.NetMovement; } }

        /// <summary>
        /// With Code 4000 and Name Sales this yields "4000 - Sales"; without a code only the name
        /// is shown.
        /// </summary>
        public string NameWithCode { get { return this.Code.HasValue ? this.Code.Value.ToString() + " - " + this.Name : this.Name; } }
    }
}
