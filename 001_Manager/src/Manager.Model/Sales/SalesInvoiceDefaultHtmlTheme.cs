/*
 * Holds one optional theme key under protobuf tag 1, null until set.
 */
namespace Manager.Model
{
    using System;
    using ProtoBuf;

    [ProtoContract]
    public sealed class SalesInvoiceDefaultHtmlTheme : Object
    {
        [ProtoMember(1)]
        public Guid? HtmlTheme;
    }
}
