/*
 * Protobuf-serialized bank account with a name, number and institution, an optional currency and
 * credit limit, a starting balance and reconciliation settings.
 */
namespace Manager.Model
{
    using System;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class BankAccount : Object
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public string AccountNumber;

        [ProtoMember(3)]
        public string FinancialInstitution;

        [ProtoMember(4)]
        public Guid? Currency;

        [ProtoMember(5)]
        public decimal? CreditLimit;

        [ProtoMember(6)]
        public bool HasStartingBalance;

        [ProtoMember(7)]
        public decimal StartingBalance;

        /// <summary>
        /// Null until a reconciliation date is set.
        /// </summary>
        [ProtoMember(8)]
        public DateTime? BankReconciliationDate;

        /// <summary>
        /// An unset value reads as Enabled, which is value 0 of EnabledDisabled.
        /// </summary>
        [ProtoMember(9)]
        public EnabledDisabled BankReconciliationAssistant;
    }
}
