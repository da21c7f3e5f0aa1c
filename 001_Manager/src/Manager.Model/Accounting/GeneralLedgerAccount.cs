/*
 * Protobuf-serialized general ledger account holding a name, an optional code, a category, tax
 * code and currency, a starting balance, report group keys and custom field values keyed by Guid.
 */
namespace Manager.Model
{
    using System;
    using System.Collections.Generic;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class GeneralLedgerAccount : Object
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public int? Code;

        [ProtoMember(3)]
        public ChartOfAccountsCategory Category;

        [ProtoMember(4)]
        public Guid? TaxCode;

        [ProtoMember(5)]
        public Guid? Currency;

        [ProtoMember(6)]
        public bool HasStartingBalance;

        [ProtoMember(7)]
        public StartingBalanceType StartingBalanceType;

        [ProtoMember(8)]
        public decimal StartingBalance;

        [ProtoMember(9)]
        public int? Position;

        [ProtoMember(10)]
        public Guid? MultiStepIncomeStatementGroup;

        [ProtoMember(11)]
        public Guid? ClassifiedBalanceSheetAssetGroup;

        [ProtoMember(12)]
        public Guid? ClassifiedBalanceSheetLiabilityGroup;

        [ProtoMember(13)]
        public Dictionary<Guid, string> CustomFields;

        public string NameWithCode
        {
            // Code 4000 with Name Sales gives "4000 - Sales"; with no Code only Name is returned,
            // and a null Name after a code gives "4000 - ".
            get { return this.Code.HasValue ? this.Code.Value + " - " + this.Name : this.Name; }
        }
    }
}
