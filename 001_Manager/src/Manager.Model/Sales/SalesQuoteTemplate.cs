/*
 * Holds a title and a reference prefix string under protobuf tags 1 and 2.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class SalesQuoteTemplate : Object
    {
        [ProtoMember(1)]
        public string Title;

        [ProtoMember(2)]
        public string ReferenceNumberPrefix;
    }
}
