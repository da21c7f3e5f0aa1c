/*
 * Two-state switch; Enabled is value 0, so an unset field reads Enabled.
 */
namespace Manager.Model.Enums
{
    public enum EnabledDisabled { Enabled, Disabled }
}
