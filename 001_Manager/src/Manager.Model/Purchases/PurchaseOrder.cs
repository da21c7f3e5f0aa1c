/*
 * Holds a purchase order: dates, supplier, reference, description, lines, delivery details and who
 * authorized it. Unlike PurchaseInvoice and DebitNote, it has no GetTransactions method.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public sealed class PurchaseOrder : Object
    {
        [ProtoMember(1)]
        public DateTime Date;

        [ProtoMember(2)]
        public DateTime? DeliveryDate;

        [ProtoMember(3)]
        public Guid? Supplier;

        [ProtoMember(4)]
        public string Reference;

        [ProtoMember(5)]
        public string Description;

        [ProtoMember(6)]
        public bool AmountsIncludeTax;

        /// <summary>
        /// Uses the same TransactionLine type as invoices and debit notes.
        /// </summary>
        [ProtoMember(7)]
        public TransactionLine[] Lines;

        [ProtoMember(8)]
        public string DeliveryAddress;

        [ProtoMember(9)]
        public string DeliveryInstructions;

        [ProtoMember(10)]
        public string AuthorizedBy;

        [ProtoMember(11)]
        public Dictionary<Guid, string> CustomFields;
    }
}
