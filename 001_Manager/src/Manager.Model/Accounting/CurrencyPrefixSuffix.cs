/*
 * Protobuf-serialized pair of strings, Prefix and Suffix, and either may be null.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class CurrencyPrefixSuffix : Object
    {
        [ProtoMember(1)]
        public string Prefix;

        [ProtoMember(2)]
        public string Suffix;
    }
}
