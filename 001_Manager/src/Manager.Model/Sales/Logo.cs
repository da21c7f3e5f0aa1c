/*
 * Image stored as raw bytes in Content, with a content type string kept beside it.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class Logo : Object
    {
        [ProtoMember(1)]
        public string ContentType;

        [ProtoMember(2)]
        public byte[] Content;
    }
}
