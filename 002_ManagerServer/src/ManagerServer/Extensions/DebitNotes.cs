/*
 * Builds the rows of the debit note list, newest issue date first and then by reference
 * descending. Each row gets its supplier's display name, a currency, and a total taken from
 * general ledger postings. Totals come from accrual-basis transactions on the accounts payable and
 * supplier credits accounts, summed per debit note key.
 */
using System;
using System.Linq;
using Manager;
using Manager.Model;
using ManagerServer;
using HttpFramework;
using Manager.Query;
using Manager.Model.Enums;

namespace ManagerServer.Extensions
{
    public static class DebitNotes
    {
        public static Item[] GetDebitNotes(this HttpHandler httpHandler)
        {
            var objects = httpHandler.GetEntityObjects();
            
            var debitNotes =objects.OfType<DebitNote>().OrderByDescending(x => x.IssueDate).ThenByDescending(x => x.Reference).ToArray();

            // The display name is "Code - Name" when a code is set, otherwise just the name.
            var suppliers = objects.OfType<Supplier>().ToDictionary(x => x.Key, x => (!string.IsNullOrWhiteSpace(x.Code) ? x.Code + " - " : "") + x.Name);
            var supplierCurrencies = objects.OfType<Supplier>().ToDictionary(x => x.Key, x => x.Currency);

            var transactions =
                Manager.Query.GeneralLedgerTransactions.GetAllGeneralLedgerTransactions(httpHandler.Objects, httpHandler.FileID.Value, AccountingBasis.Accrual)
                    .Where(x => x.Account == ChartOfAccounts.AccountsPayable || x.Account == ChartOfAccounts.SupplierCredits)
                    .Where(x => x.AccountAmount != 0)
                    .ToArray();

            
            // Only debit-note transactions count here, and they are summed per key. A note with no
            // nonzero posting on these two accounts gets no entry, so its total falls back to 0.
            var debitNoteAmounts = transactions.Where (x => x.Type == TransactionType.DebitNote).GroupBy (x => x.Key).ToDictionary (x => x.Key, x => x.Sum (y => y.AccountAmount));

         
            var baseCurrency =httpHandler.GetBaseCurrencyGuid();

            // The currency is the supplier's own currency only when a base currency exists and the
            // supplier is known; otherwise it is the base currency, which may be null.
            return debitNotes.Select(x => new { debitNote = x, order=x, amount = debitNoteAmounts.ContainsKey(x.Key) ? debitNoteAmounts[x.Key] : 0 }).Select(o => new Item
            {
                Key = o.order.Key,
                SupplierID = o.order.Supplier,
                TotalAmount =o.amount,
                SupplierName = o.order.Supplier.HasValue && suppliers.ContainsKey (o.order.Supplier.Value) ? suppliers[o.order.Supplier.Value] : null,
                Currency= baseCurrency.HasValue && o.order.Supplier.HasValue && supplierCurrencies.ContainsKey(o.order.Supplier.Value)? supplierCurrencies[o.order.Supplier.Value]:baseCurrency,
                Reference = o.order.Reference,
                IssueDate= o.order.IssueDate
            }).ToArray();
        }
        
        public sealed class Item
        {
            public Guid? Key;
            
            public DateTime? IssueDate;

            public string Reference;

            public Guid? SupplierID;
            public string SupplierName;

            public decimal TotalAmount;
            public Guid? Currency;
        }
    }
}
