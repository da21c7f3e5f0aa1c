/*
 * Protobuf-serialized record holding a group Name and an optional Position, tags 1 and 2.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class ClassifiedBalanceSheetAssetGroup : Object
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public int? Position;
    }
}
