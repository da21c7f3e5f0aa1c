/*
 * Protobuf-serialized inventory item with a code, name and unit name, optional purchase and sale
 * prices, a tax code, starting quantity and cost, an Inactive flag and custom field values.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public sealed class InventoryItem : Object
    {
        [ProtoMember(1)]
        public string Code;

        [ProtoMember(2)]
        public string Name;

        [ProtoMember(3)]
        public string UnitName;

        [ProtoMember(4)]
        public decimal? PurchasePrice;

        [ProtoMember(5)]
        public decimal? SalePrice;

        [ProtoMember(6)]
        public string Description;

        [ProtoMember(7)]
        public Guid? TaxCode;

        [ProtoMember(8)]
        public bool HasStartingBalance;

        /// <summary>
        /// StartingBalanceQty and StartingBalanceCost are plain decimals that read 0 unless set,
        /// stored beside the HasStartingBalance flag.
        /// </summary>
        [ProtoMember(9)]
        public decimal StartingBalanceQty;

        [ProtoMember(10)]
        public decimal StartingBalanceCost;

        [ProtoMember(11)]
        public bool Inactive;

        [ProtoMember(12)]
        public Dictionary<Guid, string> CustomFields;
    }
}
