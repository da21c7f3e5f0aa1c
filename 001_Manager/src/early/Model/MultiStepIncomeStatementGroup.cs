namespace Manager.Model
{
    using Manager.Model.Enums;
    using ProtoBuf;

    /// <summary>
    /// Fields are matched by ProtoMember number, not by declaration order.
    /// </summary>
    [ProtoContract]
    public sealed class MultiStepIncomeStatementGroup : Object
    {
        #region Serialized
        [ProtoMember(1)]
        public string Name;

        // Append new members at the end in increasing order, and use the next number
        // Mark previously-used but removed members as Obsolete, but do not delete or re-use them
        // Changing order or deleting or re-using will cause forward/backward compliance problems
        [ProtoMember(2)]
        public int? Position;

        /// <summary>
        /// Field number 4 follows 2 because 3 stays reserved for Obsolete_Total below; never give 3
        /// to a new member.
        /// </summary>
        [ProtoMember(4)]
        public System.Guid? MultiStepIncomeStatementTotal;

        [ProtoMember(5)]
        public bool IsExpense;

        // Obsolete properties must keep setter as tail-end of deserialisation overwrites earlier settings
        [ProtoMember(3)]
        public string Obsolete_Total;
        #endregion
    }
}
