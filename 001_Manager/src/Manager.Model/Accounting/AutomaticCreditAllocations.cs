/*
 * Protobuf-serialized setting; Enabled stays null until set, which is distinct from false.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class AutomaticCreditAllocations : Object
    {
        [ProtoMember(1)]
        public bool? Enabled;
    }
}
