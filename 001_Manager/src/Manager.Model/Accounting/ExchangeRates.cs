/*
 * Protobuf-serialized set of rates for one Date, with one Rates element per currency; a nested
 * Rate may be null for a currency that has no value.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class ExchangeRates : Object
    {
        [ProtoMember(1)]
        public DateTime Date;

        [ProtoMember(2)]
        public ExchangeRate[] Rates;

        [ProtoContract]
        public sealed class ExchangeRate
        {
            [ProtoMember(1)]
            public Guid Currency;

            [ProtoMember(2)]
            public decimal? Rate;
        }
    }
}
