/*
 * Balance sheet layouts; Unclassified is value 0 and the default when unset.
 */
namespace Manager.Model.Enums
{
    public enum BalanceSheetType { Unclassified, Classified }
}
