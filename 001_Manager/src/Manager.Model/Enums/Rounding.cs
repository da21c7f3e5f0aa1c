/*
 * Rounding switch; Off is value 0 and the default when unset.
 */
namespace Manager.Model.Enums
{
    public enum Rounding { Off, On }
}
