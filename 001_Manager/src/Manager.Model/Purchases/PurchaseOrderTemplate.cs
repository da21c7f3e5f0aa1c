/*
 * Holds one prefix string under protobuf tag 1, null until set.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class PurchaseOrderTemplate : Object
    {
        [ProtoMember(1)]
        public string ReferenceNumberPrefix;
    }
}
