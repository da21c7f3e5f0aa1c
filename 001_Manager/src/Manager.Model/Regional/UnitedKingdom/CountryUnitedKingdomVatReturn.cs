/*
 * Return settings under protobuf tags 1 to 4: From always holds a date (DateTime.MinValue if never
 * set), To may be null, and AccountingBasis is stored by its enum value.
 */
namespace Manager.Model.Regional.UnitedKingdom
{
    using System;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class CountryUnitedKingdomVatReturn : Manager.Model.Object
    {
        [ProtoMember(1)]
        public DateTime From;

        [ProtoMember(2)]
        public DateTime? To;

        [ProtoMember(3)]
        public AccountingBasis AccountingBasis;

        [ProtoMember(4)]
        public string Description;
    }
}
