/*
 * Three strings under protobuf tags 1 to 3: a title, a reference prefix and payment text.
 */
namespace Manager.Model
{
    using ProtoBuf;

    [ProtoContract]
    public sealed class SalesInvoiceTemplate : Object
    {
        [ProtoMember(1)]
        public string Title;

        [ProtoMember(2)]
        public string ReferenceNumberPrefix;

        [ProtoMember(3)]
        public string TermsAndPaymentAdvice;
    }
}
