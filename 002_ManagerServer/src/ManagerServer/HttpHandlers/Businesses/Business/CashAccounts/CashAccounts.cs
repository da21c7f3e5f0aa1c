/*
 * Lists each cash account by name with its balance, which is the sum of the amounts of all its
 * cash bank transactions. The balance is stated in the account's currency, or in the base currency
 * when the account has none. Transactions are fetched once and filtered per account. Each balance
 * cell links to CashAccountTransactions for that account.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.CashAccounts
{
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Query;
    using ManagerServer.Extensions;

    // The Cash accounts tab: each cash account with its balance.
    sealed class CashAccounts : Table2
    {
        protected override string GetTitle()
        {
            return Strings.CashAccounts;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[] { new TitleButton { Name = Strings.NewCashAccount, HttpHandler = new CashAccountForm { FileID = FileID, Referrer = ToReferrer() } } };
        }

        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column { Name = Strings.Name },
                new Column { Name = Strings.Balance, Type = typeof(decimal), Sum = true, IsBold = true },
            };
        }

        protected override Row[] GetRows()
        {
            // One referrer shared by every row's edit link, so editing returns to this table.
            var referrer = ToReferrer();
            var baseCurrency = this.GetBaseCurrencyGuid();
            // Fetched once outside the per-row projection. Each row then scans the whole list with
            // Where, so cost grows with accounts times transactions.
            var transactions = BankTransactions.GetCashBankTransactions(Objects, FileID.Value);
            // The per-row sum uses Amount, not a base amount, and pairs it with x.Currency ??
            // baseCurrency. An account with no transactions shows 0.
            return Objects.Get(FileID.Value).OfType<CashAccount>().OrderBy(x => x.Name).Select(x => new Row
            {
                Edit = new CashAccountForm { FileID = FileID, Key = x.Key, Referrer = referrer },
                View = new CashAccountView { FileID = FileID, Key = x.Key },
                Cells = new[]
                {
                    new Cell { Value = x.Name },
                    new Cell { Value = new CurrencyAmount(transactions.Where(y => y.Account == x.Key).Sum(y => y.Amount), x.Currency ?? baseCurrency), HttpHandler = new CashAccountTransactions { FileID = FileID, CashAccount = x.Key } },
                }
            }).ToArray();
        }
    }
}
