/*
 * Report settings in which From always holds a date, To may be null, and an AccountingBasis enum
 * is stored alongside.
 */
namespace Manager.Model
{
    using System;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class TaxSummary : Object
    {
        [ProtoMember(1)]
        public DateTime From;

        [ProtoMember(2)]
        public DateTime? To;

        [ProtoMember(3)]
        public AccountingBasis AccountingBasis;
    }
}
