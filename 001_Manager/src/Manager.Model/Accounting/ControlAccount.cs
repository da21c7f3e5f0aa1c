/*
 * Protobuf-serialized account definition with name, code, category, tax code, starting balance,
 * position and report group keys. Unlike GeneralLedgerAccount, Category is nullable here and there
 * is no Currency or CustomFields field. Tags 1 to 11 must keep their numbers, or stored data will
 * not read back into the same fields.
 */
namespace Manager.Model
{
    using System;
    using Manager.Model.Enums;
    using ProtoBuf;

    [ProtoContract]
    public sealed class ControlAccount : Object
    {
        [ProtoMember(1)]
        public string Name;

        [ProtoMember(2)]
        public int? Code;

        [ProtoMember(3)]
        public ChartOfAccountsCategory? Category;

        [ProtoMember(4)]
        public Guid? TaxCode;

        [ProtoMember(5)]
        public bool HasStartingBalance;

        [ProtoMember(6)]
        public StartingBalanceType StartingBalanceType;

        [ProtoMember(7)]
        public decimal StartingBalance;

        [ProtoMember(8)]
        public int? Position;

        [ProtoMember(9)]
        public Guid? MultiStepIncomeStatementGroup;

        [ProtoMember(10)]
        public Guid? ClassifiedBalanceSheetAssetGroup;

        [ProtoMember(11)]
        public Guid? ClassifiedBalanceSheetLiabilityGroup;
    }
}
