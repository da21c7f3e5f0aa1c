/*
 * Lists a file's inventory write-offs, newest first, reading each amount from the accrual-basis
 * general ledger rather than from the write-off itself. GetRows collects the write-off
 * transactions on the inventory on hand account once, grouped by the write-off's key, and each row
 * sums its group.
 */
namespace ManagerServer.HttpHandlers.Businesses.Business.InventoryWriteOffs
{
    using System;
    using System.Linq;
    using Manager.Globalization;
    using Manager.Model;
    using Manager.Model.Enums;
    using ManagerServer.Extensions;

    // The Inventory write-offs tab: each write-off with its date, description and the cost of the items it takes off
    // hand, as the ledger posts it.
    sealed class InventoryWriteOffs : Table2
    {
        protected override string GetTitle()
        {
            return Strings.InventoryWriteOffs;
        }

        protected override TitleButton[] GetPrimaryButtons()
        {
            return new[] { new TitleButton { Name = Strings.InventoryWriteOff, HttpHandler = new InventoryWriteOffForm { FileID = FileID, Referrer = ToReferrer() } } };
        }

        protected override Column[] GetColumns()
        {
            return new[]
            {
                new Column { Name = Strings.Date, Type = typeof(DateTime) },
                new Column { Name = Strings.Description },
                new Column { Name = Strings.Amount, Type = typeof(decimal), IsBold = true, Sum = true },
            };
        }

        protected override Row[] GetRows()
        {
            var referrer = ToReferrer();
            var baseCurrency = this.GetBaseCurrencyGuid();
            // Lines without a Key can't be matched to a write-off, so they are left out; a
            // write-off with no matching lines sums to 0.
            var costs = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual)
                .Where(x => x.Type == Manager.Query.TransactionType.InventoryWriteOff && x.Account == ChartOfAccounts.InventoryOnHand && x.Key.HasValue)
                .ToLookup(x => x.Key.Value);

            // Each row's inventory sum is negated, so a sum of -300 shows as 300 and adds that way
            // into the column total.
            return Objects.Get(FileID.Value).OfType<InventoryWriteOff>()
                .OrderByDescending(x => x.Date)
                .Select(x => new Row
                {
                    Edit = new InventoryWriteOffForm { FileID = FileID, Key = x.Key, Referrer = referrer },
                    Cells = new[]
                    {
                        new Cell { Value = x.Date },
                        new Cell { Value = x.Description },
                        new Cell { Value = new CurrencyAmount(-costs[x.Key].Sum(y => y.BaseAmount), baseCurrency) },
                    }
                })
                .ToArray();
        }
    }
}
