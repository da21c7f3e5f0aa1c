/*
 * Protobuf-serialized tracking code holding only a Name at tag 1.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class TrackingCode : Object
    {
        [ProtoMember(1)]
        public string Name;
    }
}
