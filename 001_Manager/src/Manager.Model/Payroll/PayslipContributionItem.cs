/*
 * Names a contribution item and the expense and liability accounts that Payslip uses for its two
 * postings.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class PayslipContributionItem : Object
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public Guid? ExpenseAccount;

        [ProtoMember(3)]
        public Guid? LiabilityAccount;
    }
}
