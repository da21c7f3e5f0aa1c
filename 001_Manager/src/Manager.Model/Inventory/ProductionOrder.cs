/*
 * Protobuf-serialized production order holding a date, a description, an output item with its
 * quantity, and a list of input items.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class ProductionOrder : Object
    {
        [ProtoMember(1)]
        public DateTime Date;

        [ProtoMember(2)]
        public string Description;

        [ProtoMember(3)]
        public decimal? Qty;

        [ProtoMember(4)]
        public Guid? OutputInventoryItem;

        [ProtoMember(5)]
        public Item[] InputItems;

        /// <summary>
        /// Input items are serialized with Qty at tag 1 and InventoryItem at tag 2.
        /// </summary>
        [ProtoContract]
        public sealed class Item
        {
            [ProtoMember(1)]
            public decimal? Qty;

            [ProtoMember(2)]
            public Guid? InventoryItem;
        }
    }
}
