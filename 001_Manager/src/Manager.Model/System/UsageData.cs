/*
 * Holds one boolean under protobuf tag 1, false until set.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class UsageData : Object
    {
        [ProtoMember(1)]
        public bool NotShared;
    }
}
