/*
 * Holds one boolean under protobuf tag 1, false until set.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class SalesInvoiceAmountsTaxInclusiveDefault : Object
    {
        [ProtoMember(1)]
        public bool Value;
    }
}
