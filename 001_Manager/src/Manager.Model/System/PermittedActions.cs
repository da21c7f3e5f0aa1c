/*
 * Four action levels stored by numeric value, with All as the zero default.
 */
namespace Manager.Model
{
    public enum PermittedActions { All, ViewCreateUpdate, ViewCreate, View }
}
