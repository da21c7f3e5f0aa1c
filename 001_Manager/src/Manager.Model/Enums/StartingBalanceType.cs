/*
 * Starting balance sides; Debit is value 0 and the default when unset.
 */
namespace Manager.Model.Enums
{
    public enum StartingBalanceType { Debit, Credit }
}
