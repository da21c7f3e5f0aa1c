/*
 * Holds a culture string and an ISO8601 flag under protobuf tags 1 and 2.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class DateNumberFormat : Object
    {
        [ProtoMember(1)]
        public string Culture;

        [ProtoMember(2)]
        public bool ISO8601;
    }
}
