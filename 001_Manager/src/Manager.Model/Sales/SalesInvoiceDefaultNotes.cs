/*
 * Holds one notes string under protobuf tag 1, null until set.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class SalesInvoiceDefaultNotes : Object
    {
        [ProtoMember(1)]
        public string Value;
    }
}
