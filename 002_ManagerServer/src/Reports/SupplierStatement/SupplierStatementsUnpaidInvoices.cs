/*
 * Lists, per supplier, the purchase invoices still open at To and their unpaid total.
 * Accrual-basis accounts payable postings up to To are grouped by invoice and netted into a
 * balance. Invoices issued after To, or with a zero balance, drop out. Each remaining balance is
 * added to its invoice's supplier, and suppliers with a nonzero total become rows that link to a
 * SupplierStatement view up to To.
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
    sealed class SupplierStatementsUnpaidInvoices : Table2
    {
        public DateTime To;

        protected override string GetTitle()
        {
            return Strings.SupplierStatement;
        }

        protected override Column[] GetColumns()
        {
            // Code is marked optional, and the count and total columns are flagged for summing
            // across rows.
            return new[] 
            { 
                new Column() { Name = Strings.Code, IsOptional = true, Type = typeof(int) }, 
                new Column() { Name = Strings.Supplier, Type = typeof(string) }, 
                new Column() { Name = Strings.UnpaidInvoices, Type = typeof(int), Sum = true },
                new Column() { Name = Strings.Total, Type = typeof(decimal), IsBold = true, Sum = true },
            };
        }

        protected override Row[] GetRows()
        {
            var baseCurrency = this.GetBaseCurrencyGuid();
            var items = Objects.Get(FileID.Value).OfType<Supplier>().Select(x => new Item()
            {
                Supplier = x.Key,
                Name = x.Name,
                Code = x.Code,
                Currency = baseCurrency.HasValue ? (x.Currency ?? baseCurrency) : null
            }).ToDictionary(x => x.Supplier);

            // Only invoices issued by To are indexed, so the loop below skips balances belonging
            // to later invoices.
            var purchaseInvoices = Objects.Get(FileID.Value).OfType<PurchaseInvoice>().Where(x => x.IssueDate <= To)
                .ToDictionary(x => x.Key);

            var balanceTransactions =
                Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(Objects, FileID.Value, AccountingBasis.Accrual)
                .Where(x => x.Date <= this.To)
                .Where(x => x.Account == ChartOfAccounts.AccountsPayable)
                .GroupBy(x => x.PurchaseInvoice.Value)
                .Select(x => new { PurchaseInvoice = x.Key, Balance = x.Sum(y => y.AccountAmount) * -1 })
                .Where(x => x.Balance != 0)
                .ToArray();

            foreach (var bt in balanceTransactions)
            {
                if (!purchaseInvoices.ContainsKey(bt.PurchaseInvoice))
                    continue;

                var pi = purchaseInvoices[bt.PurchaseInvoice];
                if (!pi.From.HasValue || !items.ContainsKey(pi.From.Value))
                    continue;

                var i = items[pi.From.Value];
                // Count counts open invoices, not postings. A supplier with invoices of 300 and
                // -300 gets Count 2 but a zero total, so the filter below removes it.
                ++i.Count;
                i.UnpaidInvoices += bt.Balance;
            }

            return items.Where(x => x.Value.UnpaidInvoices != 0).OrderBy(x => x.Value.Name).Select(x =>
                new Row()
                {
                    View = new SupplierStatement()
                    {
                        FileID = FileID,
                        Supplier = x.Value.Supplier,
                        To = To
                    },
                    Cells = new[]
                    {
                        new Cell() {Value = x.Value.Code},
                        new Cell() {Value = x.Value.Name},
                        new Cell() {Value = x.Value.Count},
                        new Cell() {Value = new CurrencyAmount(x.Value.UnpaidInvoices, x.Value.Currency)}
                    }
                }
            ).ToArray();
        }

        public sealed class Item
        {
            public Guid Supplier;
            public string Code;
            public string Name;
            public int Count;
            public decimal UnpaidInvoices;
            public Guid? Currency;
        }
    }
}
