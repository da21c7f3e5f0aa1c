/*
 * Late fee choices; DoNotCharge is value 0 and the default when unset.
 */
namespace Manager.Model.Enums
{
    public enum LatePaymentFees { DoNotCharge, ChargePercentageMonthly }
}
