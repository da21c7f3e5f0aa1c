/*
 * Withholding tax kinds; Rate is value 0 and the default when unset.
 */
namespace Manager.Model.Enums
{
    public enum WithholdingTaxType { Rate, Amount }
}
