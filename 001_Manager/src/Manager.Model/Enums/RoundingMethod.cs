/*
 * Rounding methods; None is value 0 and the default when unset.
 */
namespace Manager.Model.Enums
{
    public enum RoundingMethod { None, Nearest, RoundDown }
}
