/*
 * Two user kinds; Restricted is value zero, the default.
 */
namespace Manager.Model
{
    public enum UserType { Restricted, Administrator }
}
