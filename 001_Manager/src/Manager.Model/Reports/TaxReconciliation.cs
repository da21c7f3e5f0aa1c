/*
 * Report settings made of a description, an AccountingBasis enum and Periods, where each nested
 * Period stores both From and To as non-nullable dates under tags 1 and 2.
 */
namespace Manager.Model
{
    using System;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class TaxReconciliation : Object
    {
        [ProtoMember(1)]
        public string Description;

        [ProtoMember(2)]
        public Period[] Periods;

        [ProtoMember(3)]
        public AccountingBasis AccountingBasis;

        [ProtoContract]
        public sealed class Period
        {
            [ProtoMember(1)]
            public DateTime From;

            [ProtoMember(2)]
            public DateTime To;
        }
    }
}
