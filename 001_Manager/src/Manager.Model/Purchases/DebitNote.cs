namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public sealed class DebitNote : Object
    {
        [ProtoMember(1)]
        public DateTime IssueDate;

        [ProtoMember(2)]
        public string Reference;

        [ProtoMember(3)]
        public Guid? Supplier;

        [ProtoMember(4)]
        public string Description;

        [ProtoMember(5)]
        public bool AmountsIncludeTax;

        [ProtoMember(6)]
        public TransactionLine[] Lines;

        [ProtoMember(7)]
        public Guid? PurchaseInvoice;

        [ProtoMember(8)]
        public Dictionary<Guid, string> CustomFields;
    }
}
