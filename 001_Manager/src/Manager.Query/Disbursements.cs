namespace Manager.Query
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Model;
    using Manager.Model.Enums;

    public static class Disbursements
    {
        // A disbursement is a billable expense: a ledger line on the billable expenses account, for a customer, tagged
        // with a Disbursement key by its document (purchase invoice, payment, receipt, journal entry). The BillableExpense
        // object of that key says whether it was invoiced or written off; as the ledger and BillableExpenseForm read it,
        // it counts as invoiced only while its sales invoice exists and as written off only with a write-off date.
        public static Item[] GetDisbursements(ApplicationData objects, Guid fileId)
        {
            var entityObjects = objects.Get(fileId);
            var salesInvoices = entityObjects.OfType<SalesInvoice>().Select(x => x.Key).ToHashSet();
            var billableExpenses = entityObjects.OfType<BillableExpense>().ToDictionary(x => x.Key);

            return GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(objects, fileId, AccountingBasis.Accrual)
                .Where(x => x.Account == ChartOfAccounts.BillableExpensesAssetAccount && x.Disbursement.HasValue)
                .GroupBy(x => x.Disbursement.Value)
                .Select(x => new Item
                {
                    CustomerKey = x.First().Customer,
                    Amount = x.Sum(y => y.AccountAmount),
                    Status = GetStatus(billableExpenses.ContainsKey(x.Key) ? billableExpenses[x.Key] : null, salesInvoices)
                })
                .ToArray();
        }

        private static ItemStatus GetStatus(BillableExpense billableExpense, HashSet<Guid> salesInvoices)
        {
            if (billableExpense == null)
            {
                return ItemStatus.Uninvoiced;
            }

            if (billableExpense.Status == DisbursementStatus.Invoiced && billableExpense.SalesInvoice.HasValue && salesInvoices.Contains(billableExpense.SalesInvoice.Value))
            {
                return ItemStatus.Invoiced;
            }

            if (billableExpense.Status == DisbursementStatus.WrittenOff && billableExpense.WriteOffDate.HasValue)
            {
                return ItemStatus.WrittenOff;
            }

            return ItemStatus.Uninvoiced;
        }

        public sealed class Item
        {
            public Guid? CustomerKey;
            public ItemStatus Status;
            public decimal Amount;
        }

        public enum ItemStatus
        {
            Uninvoiced,
            Invoiced,
            WrittenOff
        }
    }
}
