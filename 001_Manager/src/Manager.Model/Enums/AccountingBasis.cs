/*
 * Accounting bases; Accrual is value 0 and the default when unset.
 */
namespace Manager.Model.Enums
{
    public enum AccountingBasis { Accrual, Cash, None }
}
