/*
 * Finds the earliest date to treat as the start of the books for the handler's file. A configured
 * start date wins. Otherwise it takes the earliest date among sales and purchase invoices, journal
 * entries, payments, receipts and expense claims. It falls back to today when none of these exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Manager.Model;

namespace ManagerServer.Extensions
{
    internal static class MinTransactionDate
    {
        public static DateTime GetMinTransactionDate(this HttpHandler httpHandler)
        {
            Manager.Model.Object[] o = httpHandler.GetEntityObjects();
            var date = Manager.Query.StartDate.GetStartDate(httpHandler.Objects, httpHandler.FileID.Value);
            if (date.HasValue)
                return date.Value;

            var dates = new List<DateTime>();
            if (o.OfType<SalesInvoice>().Any())
                dates.Add(o.OfType<SalesInvoice>().Min(x => x.IssueDate));
            if (o.OfType<PurchaseInvoice>().Any())
                dates.Add(o.OfType<PurchaseInvoice>().Min(x => x.IssueDate));
            if (o.OfType<JournalEntry>().Any())
                dates.Add(o.OfType<JournalEntry>().Min(x => x.Date) ?? DateTime.MinValue);
            if (o.OfType<Payment>().Any())
                dates.Add(o.OfType<Payment>().Min(x => x.Date));
            if (o.OfType<Receipt>().Any())
                dates.Add(o.OfType<Receipt>().Min(x => x.Date));
            if (o.OfType<ExpenseClaim>().Any())
                dates.Add(o.OfType<ExpenseClaim>().Min(x => x.Date));

            // Covers both having no documents at all and having only undated journal entries.
            if (!dates.Any(x => x != DateTime.MinValue))
                return Manager.DateTimeWithTimeZone.Today;
            return dates.Where(x => x != DateTime.MinValue).Min();
        }
    }
}
