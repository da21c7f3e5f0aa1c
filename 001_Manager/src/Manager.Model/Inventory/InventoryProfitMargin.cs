/*
 * Protobuf-serialized record of a From date, a To date and a Description.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class InventoryProfitMargin : Object
    {
        [ProtoMember(1)]
        public DateTime From;

        [ProtoMember(2)]
        public DateTime To;

        [ProtoMember(3)]
        public string Description;
    }
}
