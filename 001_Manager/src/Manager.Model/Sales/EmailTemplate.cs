/*
 * Subject and body strings stored under protobuf tags 1 and 2.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class EmailTemplate : Object
    {
        [ProtoMember(1)]
        public string Subject;

        [ProtoMember(2)]
        public string Body;
    }
}
