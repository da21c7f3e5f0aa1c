/*
 * Disbursement states; Uninvoiced is value 0 and the default when unset.
 */
namespace Manager.Model.Enums
{
    public enum DisbursementStatus { Uninvoiced, Invoiced, WrittenOff }
}
