/*
 * Holds one language string under protobuf tag 1, null until set.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class Language : Object
    {
        [ProtoMember(1)]
        public string Value;
    }
}
