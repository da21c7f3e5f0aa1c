/*
 * Describes a reusable purchase line: its name, description, account, tax code, tracking code,
 * inventory item, optional unit price, inactive flag and custom fields.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public sealed class PurchaseInvoiceItem : Object
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public string Description;

        [ProtoMember(3)]
        public Guid? AccountID;

        [ProtoMember(4)]
        public Guid? TaxCode;

        [ProtoMember(5)]
        public Guid? TrackingCode;

        [ProtoMember(6)]
        public Guid? InventoryItem;

        [ProtoMember(7)]
        public decimal? UnitPrice;

        [ProtoMember(8)]
        public bool Inactive;

        [ProtoMember(9)]
        public Dictionary<Guid, string> CustomFields;
    }
}
