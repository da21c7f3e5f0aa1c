namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class SalesInvoice : Object
    {
        [ProtoMember(1)]
        public DateTime IssueDate;

        [ProtoMember(2)]
        public DateTime? DueDate;

        [ProtoMember(3)]
        public string Reference;

        [ProtoMember(4)]
        public Guid? To;

        [ProtoMember(5)]
        public string BillingAddress;

        [ProtoMember(6)]
        public string PurchaseOrderNumber;

        [ProtoMember(7)]
        public string SalesQuoteNumber;

        [ProtoMember(8)]
        public string InvoiceSummary;

        [ProtoMember(9)]
        public TransactionLine[] Lines;

        [ProtoMember(10)]
        public bool AmountsIncludeTax;

        [ProtoMember(11)]
        public RoundingMethod RoundingMethod;

        [ProtoMember(12)]
        public string Notes;

        [ProtoMember(13)]
        public Guid? HtmlTheme;

        [ProtoMember(14)]
        public LatePaymentFees LatePaymentFees;

        [ProtoMember(15)]
        public decimal? LatePaymentFeesPercentage;

        [ProtoMember(16)]
        public WithholdingTaxType WithholdingTaxType;

        [ProtoMember(17)]
        public decimal? TdsRate;

        [ProtoMember(18)]
        public decimal? WithholdingTaxAmount;

        [ProtoMember(19)]
        public decimal ConversionBalance;

        [ProtoMember(20)]
        public Dictionary<Guid, string> CustomFields;

        public DateTime? GetDueDate()
        {
            return DueDate;
        }
    }
}
