/*
 * Holds one business name string under protobuf tag 1.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class Business : Object
    {
        [ProtoMember(1)]
        public string Name;
    }
}
