/*
 * Period units; Months is value 0 and the default when unset.
 */
namespace Manager.Model.Enums
{
    public enum Period { Months, Weeks }
}
