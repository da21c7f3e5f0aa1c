/*
 * Named markup template with two strings under protobuf tags 1 and 2.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class ViewTemplate : Object
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public string Markup;
    }
}
