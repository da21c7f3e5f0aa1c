namespace Manager.Model
{
    using ProtoBuf;

    // Key = Key of the master tax code (Manager.Model.TaxCodes.MasterTaxCodes) that the business uses.
    [ProtoContract]
    public sealed class InBuiltTaxCode : Object
    {
    }
}
