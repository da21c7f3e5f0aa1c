/*
 * Protobuf-serialized write-off on one date of a list of inventory items and quantities, with an
 * optional account, tax code and tracking code and custom field values.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public sealed class InventoryWriteOff : Object
    {
        [ProtoMember(1)]
        public DateTime Date;

        [ProtoMember(2)]
        public string Description;

        [ProtoMember(3)]
        public Item[] Items;

        [ProtoMember(4)]
        public Guid? Account;

        [ProtoMember(5)]
        public Guid? TaxCode;

        [ProtoMember(6)]
        public Guid? TrackingCode;

        [ProtoMember(7)]
        public Dictionary<Guid, string> CustomFields;

        /// <summary>
        /// Both fields of an item are nullable, so an entry may lack either one.
        /// </summary>
        [ProtoContract]
        public sealed class Item
        {
            [ProtoMember(1)]
            public Guid? InventoryItem;

            [ProtoMember(2)]
            public decimal? Qty;
        }
    }
}
