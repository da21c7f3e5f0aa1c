/*
 * Names a deduction item and the account that Payslip posts its deductions to, when it is set.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class PayslipDeductionItem : Object
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public Guid? Account;
    }
}
