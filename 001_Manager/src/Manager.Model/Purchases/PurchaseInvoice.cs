namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public sealed class PurchaseInvoice : Object
    {
        [ProtoMember(1)]
        public DateTime IssueDate;

        [ProtoMember(2)]
        public DateTime? DueDate;

        [ProtoMember(3)]
        public Guid? From;

        [ProtoMember(4)]
        public string Reference;

        [ProtoMember(5)]
        public string PurchaseOrderNumber;

        [ProtoMember(6)]
        public string Description;

        [ProtoMember(7)]
        public bool AmountsIncludeTax;

        [ProtoMember(8)]
        public TransactionLine[] Lines;

        [ProtoMember(9)]
        public string Notes;

        [ProtoMember(10)]
        public decimal ConversionBalance;

        [ProtoMember(11)]
        public Dictionary<Guid, string> CustomFields;

        public DateTime? GetDueDate()
        {
            return this.DueDate;
        }
    }
}
