/*
 * Bank clear states; Cleared is value 0, so an unset field reads Cleared.
 */
namespace Manager.Model.Enums
{
    public enum BankClearStatus { Cleared, Uncleared }
}
