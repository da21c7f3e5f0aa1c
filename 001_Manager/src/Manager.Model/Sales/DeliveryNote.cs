/*
 * Delivery note serialized with protobuf-net, in which only Customer is a Guid, while OrderNumber
 * and InvoiceNumber are plain strings.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public sealed class DeliveryNote : Object
    {
        [ProtoMember(1)]
        public DateTime DeliveryDate;

        [ProtoMember(2)]
        public string DeliveryNoteNumber;

        [ProtoMember(3)]
        public Guid? Customer;

        [ProtoMember(4)]
        public string DeliveryAddress;

        [ProtoMember(5)]
        public string OrderNumber;

        /// <summary>
        /// This is a string rather than a key, so References.Contain never links the note to an
        /// invoice through it.
        /// </summary>
        [ProtoMember(6)]
        public string InvoiceNumber;

        [ProtoMember(7)]
        public string DeliveryNoteSummary;

        [ProtoMember(8)]
        public TransactionLine[] Lines;

        [ProtoMember(9)]
        public string Notes;

        [ProtoMember(10)]
        public Dictionary<Guid, string> CustomFields;
    }
}
