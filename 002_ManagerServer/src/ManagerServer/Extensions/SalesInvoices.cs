/*
 * Lists a business's sales invoices, filtered by customer and by a due-date window. Figures come
 * from accrual-basis ledger transactions on accounts receivable that point at each invoice. Each
 * invoice's total is the sum of its sales-invoice entries, and its balance due is the sum of all
 * its entries.
 */
namespace ManagerServer.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Manager.Model;
    using Manager.Model.Enums;
    using Manager.Query;

    // The sales invoices of a business with their totals and balances due (accounts receivable), as the Sales
    // invoices list and custom reports show them; the sales side of PurchaseInvoices.
    public static class SalesInvoices
    {
        public static Item[] GetSalesInvoices(this HttpHandler httpHandler, Guid? customer = null, DateTime? from = null, DateTime? to = null)
        {
            var objects = httpHandler.GetEntityObjects();
            var salesInvoices = objects.OfType<SalesInvoice>().Where(x => customer == null || x.To == customer).ToArray();
            if (from != null)
                salesInvoices = salesInvoices.Where(x => (x.GetDueDate() ?? Manager.DateTimeWithTimeZone.Today) >= from.Value).ToArray();
            if (to != null)
                salesInvoices = salesInvoices.Where(x => (x.GetDueDate() ?? Manager.DateTimeWithTimeZone.Today) <= to.Value).ToArray();

            var customers = objects.OfType<Customer>().ToDictionary(x => x.Key);
            var keys = new HashSet<Guid>(salesInvoices.Select(x => x.Key));
            // Transactions are grouped per invoice. An invoice with none gets an empty group, so
            // its total and balance are zero.
            var transactions = Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(httpHandler.Objects, httpHandler.FileID.Value, AccountingBasis.Accrual)
                .Where(x => x.Account == ChartOfAccounts.AccountsReceivable && x.SalesInvoice != null && keys.Contains(x.SalesInvoice.Value))
                .ToLookup(x => x.SalesInvoice.Value);
            var baseCurrency = httpHandler.GetBaseCurrencyGuid();

            // Currency is the customer's, or the base currency when the customer has none or is
            // unknown. It is null when there is no base currency. Invoices with a balance come
            // first, then the newest issue date, then the reference left-padded with zeros to ten
            // characters. So "10" (0000000010) sorts above "9" (0000000009).
            return salesInvoices.Select(x => new Item
            {
                Key = x.Key,
                IssueDate = x.IssueDate,
                DueDate = x.GetDueDate(),
                Reference = x.Reference,
                PurchaseOrderNumber = x.PurchaseOrderNumber,
                CustomerID = x.To,
                CustomerName = x.To != null && customers.ContainsKey(x.To.Value) ? customers[x.To.Value].Name : null,
                Currency = baseCurrency != null && x.To != null && customers.ContainsKey(x.To.Value) ? customers[x.To.Value].Currency ?? baseCurrency : baseCurrency,
                Description = x.InvoiceSummary,
                CustomFields = x.CustomFields,
                TotalAmount = transactions[x.Key].Where(y => y.Type == TransactionType.SalesInvoice).Sum(y => y.AccountAmount),
                BalanceDue = transactions[x.Key].Sum(y => y.AccountAmount),
            }).OrderByDescending(x => x.BalanceDue != 0).ThenByDescending(x => x.IssueDate).ThenByDescending(x => (x.Reference ?? "").PadLeft(10, '0')).ToArray();
        }

        public sealed class Item
        {
            public Guid Key;
            public DateTime IssueDate;
            public DateTime? DueDate;
            public string Reference;
            public string PurchaseOrderNumber;
            public Guid? CustomerID;
            public string CustomerName;
            public Guid? Currency;
            public string Description;
            public Dictionary<Guid, string> CustomFields;
            public decimal TotalAmount;
            public decimal BalanceDue;
        }
    }
}
