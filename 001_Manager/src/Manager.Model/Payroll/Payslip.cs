namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public sealed class Payslip : Object
    {
        [ProtoMember(1)]
        public DateTime Date;

        [ProtoMember(2)]
        public Guid? Employee;

        [ProtoMember(3)]
        public Earned[] Earnings;

        [ProtoMember(4)]
        public Deduction[] Deductions;

        [ProtoMember(5)]
        public Contribution[] Contributions;

        [ProtoMember(6)]
        public string Notes;

        [ProtoMember(7)]
        public Dictionary<Guid, string> CustomFields;

        [ProtoContract]
        public sealed class Earned
        {
            [ProtoMember(1)]
            public Guid? Item;

            [ProtoMember(2)]
            public string Description;

            [ProtoMember(3)]
            public decimal? Units;

            [ProtoMember(4)]
            public decimal Rate;

            [ProtoMember(5)]
            public Guid? TrackingCode;
        }

        [ProtoContract]
        public sealed class Deduction
        {
            [ProtoMember(1)]
            public Guid? Item;

            [ProtoMember(2)]
            public string Description;

            [ProtoMember(3)]
            public decimal Amount;
        }

        [ProtoContract]
        public sealed class Contribution
        {
            [ProtoMember(1)]
            public Guid? Item;

            [ProtoMember(2)]
            public string Description;

            [ProtoMember(3)]
            public decimal Amount;

            [ProtoMember(4)]
            public Guid? TrackingCode;
        }
    }
}
