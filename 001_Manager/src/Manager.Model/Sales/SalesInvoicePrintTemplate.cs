/*
 * Named print template holding HTML and CSS strings under protobuf tags 1 to 3.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class SalesInvoicePrintTemplate : Object
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public string HTML;

        [ProtoMember(3)]
        public string CSS;
    }
}
