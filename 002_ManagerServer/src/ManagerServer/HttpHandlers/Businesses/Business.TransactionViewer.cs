/*
 * Builds the rows for transaction listings on top of the running-total table. GetRows2 orders the
 * transactions from the subclass and looks up tax code and inventory item names. It chooses base
 * or account currency and returns one row per transaction, newest first. The base class then adds
 * the Date, Amount and Balance cells around these eight cells.
 */
using Manager.Globalization;
using Manager.Model;
using Manager.Persistence;
using Manager.Query;
using ManagerServer.Extensions;
using System;
using System.Linq;

namespace ManagerServer.HttpHandlers.Businesses.Business
{
    abstract class TransactionViewer : TableWithRunningTotal
    {
        public bool? Parentheses;
        public bool? DebitCredit;
        /// <summary>
        /// When set, Amount and Balance use each transaction's account amount and currency instead
        /// of the base currency.
        /// </summary>
        public bool AccountCurrency;

        protected override string GetTitle()
        {
            return Strings.Transactions;
        }

        protected override Column[] GetColumns2()
        {
            return new Column[]
            {
                new Column() { Name = Strings.Transaction, Type = typeof(int), IsOptional = true },
                new Column() { Name = "#", Type = typeof(int), IsOptional = true },
                new Column() { Name = Strings.Description },
                new Column() { Name = Strings.Contact, IsOptional = true },
                new Column() { Name = Strings.InventoryItem, IsOptional = true },
                new Column() { Name = Strings.Tax, Type = typeof(int), IsOptional = true },
                new Column() { Name = Strings.Qty, Type = typeof(int), IsOptional = true },
                new Column() { Name = Strings.Amount, Type = typeof(decimal), IsOptional = true, Sum = true }
            };
        }

        protected override Row2[] GetRows2()
        {
            Guid referrer = ToReferrer();
            var baseCurrency = this.GetBaseCurrencyGuid();

            // Ordering by a bool puts false first, so within a date regular entries come before
            // opening balances, and those before automatic entries. The later Reverse flips this
            // order. The base class's date sort keeps equal dates in this reversed order.
            var transactions = GetTransactions()
                .OrderBy(x => x.Date)
                .ThenBy(x => x.IsOpeningBalance)
                .ThenBy(x => x.IsAutomaticEntry)
                .ToArray();

            var taxCodes = Manager.Query.TaxCodes.GetTaxCodes(Objects, FileID.Value).ToDictionary(x => x.Key, x => x.Name);
            var inventoryItems = Objects.Get(FileID.Value).OfType<InventoryItem>().ToDictionary(x => x.Key);

            if (AccountCurrency)
            {
                // In account-currency mode, exchange gain/loss adjustments with a zero account
                // amount are dropped, since they would show as zero rows.
                transactions = transactions.Where(T => T.AccountAmount != 0 || T.Type != TransactionType.ExchangeGainLossAccountAdjustment).ToArray();
            }

            foreach (Transaction t in transactions)
            {
                // Quantities are cleared on the transaction objects themselves, except on the
                // three inventory accounts.
                if (t.Account != ChartOfAccounts.InventoryOnHand && t.Account != ChartOfAccounts.InventorySales && t.Account != ChartOfAccounts.InventoryPurchases)
                {
                    t.Qty = null;
                }
            }

            var list = new Row2[transactions.Length];

            for (var i = 0; i < list.Length; i++)
            {
                var t = transactions[i];

                var amount = AccountCurrency ? t.AccountAmount : t.BaseAmount;
                var currency = AccountCurrency ? t.AccountCurrency : baseCurrency;
                CurrencyAmount amount2 = null;

                // The extra amount cell shows the original transaction amount only when its
                // currency differs from the displayed one. For example, with base USD, a EUR
                // transaction also shows its EUR amount. It stays null when there is no base
                // currency.
                if (baseCurrency != null && t.TransactionCurrency.Value != currency.Value)
                {
                    amount2 = new CurrencyAmount(t.TransactionAmount, t.TransactionCurrency.Value);
                }

                // The eight cells must stay in the same order as the columns from GetColumns2.
                list[i] = new Row2
                {
                    Edit = t.GetUrl(FileID.Value, referrer),
                    View = t.GetViewUrl(FileID.Value),
                    Cells = new Cell[]
                    {
                        new Cell { Value = t.GetTypeDisplayName() },
                        new Cell { Value = t.Reference },
                        new Cell { Value = t.Description },
                        new Cell { Value = t.Contact },
                        new Cell { Value = t.InventoryItem != null && inventoryItems.ContainsKey(t.InventoryItem.Value) ? inventoryItems[t.InventoryItem.Value].Name : null },
                        new Cell { Value = t.Tax != null && taxCodes.ContainsKey(t.Tax.Value) ? taxCodes[t.Tax.Value] : null },
                        new Cell { Value = t.Qty },
                        new Cell { Value = amount2 }
                    },
                    Date = t.Date,
                    Amount = new CurrencyAmount(amount, currency)
                };
            }

            // Reversing the ascending list gives newest first, which is the order the running
            // balance in the base class walks.
            return list.Reverse().ToArray();
        }
    }
}
