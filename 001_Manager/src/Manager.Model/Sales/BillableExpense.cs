/*
 * Protobuf record with a status enum, an optional sales invoice key and an optional write-off
 * date, where null means unset.
 */
namespace Manager.Model
{
    using System;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class BillableExpense : Object
    {
        [ProtoMember(1)]
        public DisbursementStatus Status;

        [ProtoMember(2)]
        public Guid? SalesInvoice;

        [ProtoMember(3)]
        public DateTime? WriteOffDate;
    }
}
