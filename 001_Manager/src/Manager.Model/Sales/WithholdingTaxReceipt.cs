/*
 * Holds only a CustomFields dictionary, which References.Contain does not search.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public sealed class WithholdingTaxReceipt : Object
    {
        [ProtoMember(1)]
        public Dictionary<Guid, string> CustomFields;
    }
}
