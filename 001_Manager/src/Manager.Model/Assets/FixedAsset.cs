/*
 * Protobuf-serialized fixed asset record with a code, name and description, a starting cost and
 * accumulated depreciation, its disposal state and custom field values.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using ProtoBuf;

    [ProtoContract]
    public sealed class FixedAsset : Object
    {
        [ProtoMember(1)]
        public string Code;

        [ProtoMember(2)]
        public string Name;

        [ProtoMember(3)]
        public string Description;

        [ProtoMember(4)]
        public bool HasStartingBalance;

        [ProtoMember(5)]
        public decimal StartingBalanceCost;

        [ProtoMember(6)]
        public decimal StartingBalanceAccumulatedDepreciation;

        [ProtoMember(7)]
        public bool IsDisposed;

        /// <summary>
        /// DisposalDate is nullable and is stored separately from the IsDisposed flag.
        /// </summary>
        [ProtoMember(8)]
        public DateTime? DisposalDate;

        [ProtoMember(9)]
        public Dictionary<Guid, string> CustomFields;
    }
}
