/*
 * Recurring invoice settings serialized with protobuf-net; NextInvoice always holds a date, while
 * the nullable int and decimal fields read as null when unset.
 */
namespace Manager.Model
{
    using System;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class RecurringSalesInvoice : Object
    {
        [ProtoMember(1)]
        public DateTime NextInvoice;

        /// <summary>
        /// PeriodNumber and PeriodType are stored separately, so a null number can sit beside a
        /// PeriodType that still holds its enum default.
        /// </summary>
        [ProtoMember(2)]
        public int? PeriodNumber;

        [ProtoMember(3)]
        public Period PeriodType;

        [ProtoMember(4)]
        public int? DueDateDays;

        [ProtoMember(5)]
        public Guid? To;

        [ProtoMember(6)]
        public string BillingAddress;

        [ProtoMember(7)]
        public string InvoiceSummary;

        [ProtoMember(8)]
        public TransactionLine[] Lines;

        [ProtoMember(9)]
        public bool AmountsIncludeTax;

        [ProtoMember(10)]
        public RoundingMethod RoundingMethod;

        [ProtoMember(11)]
        public string Notes;

        [ProtoMember(12)]
        public Guid? HtmlTheme;

        /// <summary>
        /// LatePaymentFees is an enum and the percentage is a separate nullable decimal, so either
        /// can be stored without the other.
        /// </summary>
        [ProtoMember(13)]
        public LatePaymentFees LatePaymentFees;

        [ProtoMember(14)]
        public decimal? LatePaymentFeesPercentage;
    }
}
