/*
 * Lists one account's transactions within an inclusive date range that carry a given description.
 * The account keyed by Account is picked from the accrual-basis accounts with transactions. Its
 * entries are filtered by From and To and by description, sign-reversed and returned newest first.
 * An unknown account yields an empty array.
 */
using ManagerServer.Extensions;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.StatementOfChangesInEquity
{
    internal sealed class StatementOfChangesInEquityTransactions : TransactionViewer
    {
        public System.DateTime From;
        public System.DateTime To;
        public System.Guid Account;
        public string Description;

        protected override Manager.Query.Transaction[] GetTransactions()
        {
            var accounts = ManagerServer.Extensions.Accounts.GetAccountsWithTransactions(this, Manager.Model.Enums.AccountingBasis.Accrual);

            var account = accounts.SingleOrDefault(x => x.Key == this.Account);

            var transactions = new Manager.Query.Transaction[] { };

            if (account != null)
            {
                // Both ends are inclusive: entries dated exactly From or To are kept.
                transactions = account.Transactions.Where(x => x.Date >= this.From && x.Date <= this.To).ToArray();

                if (string.IsNullOrWhiteSpace(this.Description))
                {
                    // A blank Description selects only entries whose EquityDescription and
                    // Description are both null, empty or whitespace.
                    transactions = transactions.Where(x => string.IsNullOrWhiteSpace(x.EquityDescription) && string.IsNullOrWhiteSpace(x.Description)).ToArray();
                }
                else
                {
                    // EquityDescription is used unless it is null; an empty EquityDescription is
                    // compared as it is, without falling back to Description.
                    transactions = transactions.Where(x => (x.EquityDescription ?? x.Description) == this.Description).ToArray();
                }

                foreach (var transaction in transactions)
                {
                    // Amounts are negated here as in the opening balance list, so -40 is shown as
                    // 40.
                    transaction.BaseAmount = transaction.BaseAmount * -1;
                    transaction.TransactionAmount = transaction.TransactionAmount * -1;
                    transaction.AccountAmount = transaction.AccountAmount * -1;
                }
            }

            return transactions.OrderByDescending(x => x.Date).ToArray();
        }
    }
}
