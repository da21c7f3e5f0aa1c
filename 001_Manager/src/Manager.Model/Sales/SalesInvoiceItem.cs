/*
 * Item record serialized with protobuf-net; References.Contain can match any of its four Guid?
 * fields when set, but it does not search CustomFields.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public sealed class SalesInvoiceItem : Object
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public Guid? AccountID;

        [ProtoMember(3)]
        public Guid? InventoryItem;

        [ProtoMember(4)]
        public string Description;

        [ProtoMember(5)]
        public decimal? UnitPrice;

        /// <summary>
        /// Discount is non-nullable and starts at 0, unlike UnitPrice, which stays null until set.
        /// </summary>
        [ProtoMember(6)]
        public decimal Discount;

        [ProtoMember(7)]
        public Guid? TaxCode;

        [ProtoMember(8)]
        public Guid? TrackingCode;

        [ProtoMember(9)]
        public bool Inactive;

        [ProtoMember(10)]
        public Dictionary<Guid, string> CustomFields;
    }
}
