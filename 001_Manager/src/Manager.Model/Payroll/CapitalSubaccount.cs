/*
 * Stores only a capital subaccount's name, as protobuf field one.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class CapitalSubaccount : Object
    {
        [ProtoMember(1)]
        public string Name;
    }
}
