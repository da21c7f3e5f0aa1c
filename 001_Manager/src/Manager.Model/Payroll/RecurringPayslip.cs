/*
 * Holds a payslip template: the next payslip date, a period number and type, the employee, notes,
 * and earnings, deduction and contribution lines.
 */
namespace Manager.Model
{
    using System;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class RecurringPayslip : Object
    {
        [ProtoMember(1)]
        public DateTime NextPayslip;

        [ProtoMember(2)]
        public int? PeriodNumber;

        [ProtoMember(3)]
        public Period PeriodType;

        [ProtoMember(4)]
        public Guid? Employee;

        /// <summary>
        /// Uses Payslip's nested line types, so changing those classes changes this one too.
        /// </summary>
        [ProtoMember(5)]
        public Payslip.Earned[] Earnings;

        [ProtoMember(6)]
        public Payslip.Deduction[] Deductions;

        [ProtoMember(7)]
        public Payslip.Contribution[] Contributions;

        [ProtoMember(8)]
        public string Notes;
    }
}
