/*
 * Describes a capital account: its name, whether it has a starting balance, that balance's type
 * and its decimal amount.
 */
namespace Manager.Model
{
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class CapitalAccount : Object
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public bool HasStartingBalance;

        [ProtoMember(3)]
        public StartingBalanceType StartingBalanceType;

        [ProtoMember(4)]
        public decimal StartingBalance;
    }
}
