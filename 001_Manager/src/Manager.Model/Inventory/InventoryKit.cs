/*
 * Protobuf-serialized kit with a name, description, optional sale price and tax code, and a bill
 * of materials.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class InventoryKit : Object
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public string Description;

        [ProtoMember(3)]
        public decimal? SalePrice;

        [ProtoMember(4)]
        public Guid? TaxCode;

        [ProtoMember(5)]
        public Item[] BillOfMaterials;

        /// <summary>
        /// Each bill of materials entry pairs an optional quantity with an optional inventory item
        /// key.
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
