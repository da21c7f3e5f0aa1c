/*
 * Lists every capital account in the file, sorted by name, with a balance taken from the
 * accrual-basis general ledger. GetRows reads all ledger transactions once and keeps those posted
 * to the capital accounts control account that name a member. It groups them by member key and
 * sums one group per account. The title button and each row's edit link open CapitalAccountForm
 * with a referrer that points back to this table.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.CapitalAccounts
{
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using ManagerServer.Extensions;

    // The Capital accounts tab: each member with the balance of their capital account (credit positive).
    sealed class CapitalAccounts : Table2
    {
        protected override string GetTitle()
        {
            return Strings.CapitalAccounts;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[] { new TitleButton { Name = Strings.NewCapitalAccount, HttpHandler = new CapitalAccountForm { FileID = FileID, Referrer = ToReferrer() } } };
        }

        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column { Name = Strings.Name },
                new Column { Name = Strings.Balance, Type = typeof(decimal), IsBold = true, Sum = true },
            };
        }

        protected override Row[] GetRows()
        {
            // Computed once and shared by every row's edit link.
            var referrer = ToReferrer();
            var baseCurrency = this.GetBaseCurrencyGuid();
            // A lookup gives an empty sequence for a missing key, so an account with no postings
            // sums to 0 rather than failing.
            var balances = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual)
                .Where(x => x.Account == ChartOfAccounts.CapitalAccounts && x.Member.HasValue)
                .ToLookup(x => x.Member.Value);

            // The summed base amounts are negated so that a credit balance shows as positive. For
            // example, postings of -500 and +200 sum to -300 and display as 300 in the base
            // currency.
            return Objects.Get(FileID.Value).OfType<CapitalAccount>()
                .OrderBy(x => x.Name)
                .Select(x => new Row
                {
                    Edit = new CapitalAccountForm { FileID = FileID, Key = x.Key, Referrer = referrer },
                    Cells = new[]
                    {
                        new Cell { Value = x.Name },
                        new Cell { Value = new CurrencyAmount(-balances[x.Key].Sum(y => y.BaseAmount), baseCurrency) },
                    }
                })
                .ToArray();
        }
    }
}
