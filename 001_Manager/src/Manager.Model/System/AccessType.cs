/*
 * Three access levels stored by numeric value, with None as the zero default.
 */
namespace Manager.Model
{
    public enum AccessType { None, FullAccess, CustomAccess }
}
