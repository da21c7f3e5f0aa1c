/*
 * Stores only an expense claims payer's name, as protobuf field one.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class ExpenseClaimsPayer : Object
    {
        [ProtoMember(1)]
        public string Name;
    }
}
