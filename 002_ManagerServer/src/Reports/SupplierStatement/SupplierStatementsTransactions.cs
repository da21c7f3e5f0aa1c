/*
 * Builds a per-supplier table of payables activity from accrual-basis ledger postings dated up to
 * To on the accounts payable and supplier credits accounts. For each supplier it sums all of these
 * postings into a balance and counts only those dated from From onward. Purchase invoices are
 * indexed by key so that a payable posting can be traced to its invoice's supplier, while a credit
 * posting carries its supplier directly. Each resulting row links to a SupplierStatement view for
 * the same supplier and date range.
 */
using System;
using System.Linq;
using Manager.Globalization;
using Manager.Model;
using Manager.Model.Enums;
using Manager.Query;
using ManagerServer.Extensions;

namespace ManagerServer.HttpHandlers.Businesses.Business.Reports.SupplierStatement
{
    sealed class SupplierStatementsTransactions : Table2
    {
        public DateTime From;
        public DateTime To;

        protected override string GetTitle()
        {
            return Strings.SupplierStatement;
        }

        protected override Column[] GetColumns()
        {
            return new[] 
            { 
                new Column() { Name = Strings.Supplier, Type = typeof(string) }, 
                new Column() { Name = Strings.Transactions, Type = typeof(int) }, 
                new Column() { Name = Strings.Balance, Type = typeof(decimal), IsBold = true }, 
            };
        }

        protected override Row[] GetRows()
        {
            var baseCurrency = this.GetBaseCurrencyGuid();
            // Currency is null when there is no base currency; otherwise a supplier without its
            // own currency falls back to the base one.
            var items = Objects.Get(FileID.Value).OfType<Supplier>().Select(x => new Item()
            {
                Supplier = x.Key,
                Name = x.Name,
                Currency = baseCurrency.HasValue ? (x.Currency ?? baseCurrency) : null
            }).ToDictionary(x => x.Supplier);

            var purchaseInvoices = Objects.Get(FileID.Value).OfType<PurchaseInvoice>()
                .ToDictionary(x => x.Key);

            var balanceTransactions =
                Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual)
                .Where(x => x.Date <= this.To)
                .Where(x => x.Account == ChartOfAccounts.AccountsPayable || 
                    x.Account == ChartOfAccounts.SupplierCredits)
                .ToArray();

            foreach (var t in balanceTransactions)
            {
                Guid? supplier = null;
                if (t.Account == ChartOfAccounts.SupplierCredits)
                    supplier = t.Supplier.Value;
                else
                    supplier = purchaseInvoices[t.PurchaseInvoice.Value].From;

                // Postings whose invoice has no supplier, or whose supplier is not in the list,
                // are left out of every total.
                if (!supplier.HasValue || !items.ContainsKey(supplier.Value))
                    continue;

                var i = items[supplier.Value];
                // Amount takes every posting up to To and subtracts AccountAmount, so a posting of
                // -100 adds 100. Count takes only postings on or after From, so the balance is the
                // closing figure at To while the count covers the chosen range.
                i.Amount = i.Amount - t.AccountAmount;
                if (t.Date >= From)
                    ++i.Count;
            }

            // Suppliers with no postings in the range are dropped even when they hold a balance,
            // and rows are sorted by name.
            return items.Where(x => x.Value.Count > 0).OrderBy(x => x.Value.Name).Select(x =>
                new Row()
                {
                    View = new SupplierStatement()
                    {
                        FileID = FileID,
                        Supplier = x.Value.Supplier,
                        From = From,
                        To = To
                    },
                    Cells = new[]
                    {
                        new Cell() {Value = x.Value.Name},
                        new Cell() {Value = x.Value.Count},
                        new Cell() {Value = new CurrencyAmount(x.Value.Amount, x.Value.Currency)}
                    }
                }
            ).ToArray();
        }

        public sealed class Item
        {
            public Guid Supplier;
            public string Name;
            public int Count;
            public decimal Amount;
            public Guid? Currency;
        }
    }
}
