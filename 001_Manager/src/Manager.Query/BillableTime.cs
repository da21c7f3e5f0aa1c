namespace Manager.Query
{
    using System;
    using System.Linq;
    using Manager.Model;

    public static class BillableTime
    {
        // Each billable time entry with its customer and amount (time spent at the hourly rate, in the customer's
        // currency). An entry is invoiced when it names a sales invoice that exists: as the ledger reads it, that
        // invoice clears it from billable time; otherwise it stays uninvoiced.
        public static Item[] GetBillableTime(ApplicationData objects, Guid fileId)
        {
            var entityObjects = objects.Get(fileId);
            var salesInvoices = entityObjects.OfType<SalesInvoice>().Select(x => x.Key).ToHashSet();
            var customers = entityObjects.OfType<Customer>().ToDictionary(x => x.Key);
            var baseCurrency = BaseCurrency.GetBaseCurrency(objects, fileId);

            return entityObjects.OfType<BillableTimeEntry>()
                .Select(x =>
                {
                    var currency = x.Customer.HasValue && customers.ContainsKey(x.Customer.Value) ? customers[x.Customer.Value].Currency ?? baseCurrency : baseCurrency;
                    return new Item
                    {
                        Key = x.Key,
                        CustomerKey = x.Customer,
                        Amount = Math.Round(x.GetAmount(), Manager.Model.Master.Currencies.GetDecimalDigits(currency), MidpointRounding.AwayFromZero),
                        Status = x.SalesInvoice.HasValue && salesInvoices.Contains(x.SalesInvoice.Value) ? ItemStatus.Invoiced : ItemStatus.Uninvoiced
                    };
                })
                .ToArray();
        }

        public sealed class Item
        {
            public Guid Key;
            public Guid? CustomerKey;
            public ItemStatus Status;
            public decimal Amount;
        }

        public enum ItemStatus
        {
            Uninvoiced,
            Invoiced
        }
    }
}
