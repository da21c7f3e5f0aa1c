namespace Manager.Model
{
    using System;
    using Manager.Query;
    using ProtoBuf;

    // Time spent for a customer at an hourly rate. Until billed it is work in progress: the ledger carries its amount on
    // the billable time account of the customer (against billable time - movement); the sales invoice that bills it
    // clears it from there (GeneralLedgerTransactions, by the SalesInvoice of these transactions).
    [ProtoContract]
    public sealed class BillableTimeEntry : Object, ITransaction
    {
        [ProtoMember(1)]
        public int? Hours;

        [ProtoMember(2)]
        public int? Minutes;

        [ProtoMember(3)]
        public DateTime Date;

        [ProtoMember(4)]
        public Guid? Customer;

        [ProtoMember(5)]
        public string Description;

        [ProtoMember(6)]
        public decimal? HourlyRate;

        [ProtoMember(7)]
        public Guid? SalesInvoice;

        // the time spent at the hourly rate, not rounded
        public decimal GetAmount()
        {
            return ((Hours ?? 0) + (Minutes ?? 0) / 60m) * (HourlyRate ?? 0);
        }

        Transaction[] ITransaction.GetTransactions(GeneralLedgerContext.Context context)
        {
            var customer = Customer.HasValue && context.Customers.ContainsKey(Customer.Value) ? context.Customers[Customer.Value] : null;
            var currency = customer == null ? null : customer.Currency;
            var amount = context.Round(GetAmount(), currency);
            if (amount == 0)
                return new Transaction[0];

            var transactions = new[]
            {
                new Transaction { Account = ChartOfAccounts.BillableTimeUnbilled, Customer = Customer, SalesInvoice = SalesInvoice, Description = Description, TransactionAmount = amount },
                new Transaction { Account = ChartOfAccounts.BillableTimeMovement, Customer = Customer, Description = Description, TransactionAmount = -amount }
            };
            return DocumentLines.Complete(transactions, Key, Date, TransactionType.BillableTimeEntry, null, customer == null ? null : customer.Name, currency);
        }
    }
}
