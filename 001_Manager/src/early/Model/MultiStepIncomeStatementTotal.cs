namespace Manager.Model
{
    using ProtoBuf;

    /// <summary>
    /// Stored data is matched by these ProtoMember numbers, so keep 1 for Name and 2 for Position.
    /// </summary>
    [ProtoContract]
    public sealed class MultiStepIncomeStatementTotal : Object
    {
        #region Serialized
        [ProtoMember(1)]
        public string Name;

        // Append new members at the end in increasing order, and use the next number
        // Mark previously-used but removed members as Obsolete, but do not delete or re-use them
        // Changing order or deleting or re-using will cause forward/backward compliance problems
        [ProtoMember(2)]
        public int? Position;
        #endregion
    }
}
