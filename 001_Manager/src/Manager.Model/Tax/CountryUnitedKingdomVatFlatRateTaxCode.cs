namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class CountryUnitedKingdomVatFlatRateTaxCode : Object
    {
        [ProtoMember(1)]
        public string Name;

        // Rate charged to customers.
        [ProtoMember(2)]
        public decimal VatRate;

        // Rate of the VAT-inclusive turnover payable to HMRC (flat rate scheme).
        [ProtoMember(3)]
        public decimal FlatRate;
    }
}
