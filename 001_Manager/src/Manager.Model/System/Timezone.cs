/*
 * Holds one time zone string under protobuf tag 1, null until set.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class Timezone : Object
    {
        [ProtoMember(1)]
        public string Value;
    }
}
