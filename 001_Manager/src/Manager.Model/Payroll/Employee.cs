/*
 * Stores an employee's contact details, notes, inactive flag, custom fields and optional starting
 * balance as protobuf fields one to twelve.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class Employee : Object
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public string Address;

        [ProtoMember(3)]
        public string Email;

        [ProtoMember(4)]
        public string Telephone;

        [ProtoMember(5)]
        public string Mobile;

        /// <summary>
        /// Payslip.GetTransactions passes this currency key to context.Round and
        /// DocumentLines.Complete; when it is null, no currency is passed.
        /// </summary>
        [ProtoMember(6)]
        public Guid? Currency;

        [ProtoMember(7)]
        public string Notes;

        [ProtoMember(8)]
        public bool HasStartingBalance;

        [ProtoMember(9)]
        public StartingBalanceType StartingBalanceType;

        [ProtoMember(10)]
        public decimal StartingBalance;

        [ProtoMember(11)]
        public bool Inactive;

        [ProtoMember(12)]
        public Dictionary<Guid, string> CustomFields;
    }
}
