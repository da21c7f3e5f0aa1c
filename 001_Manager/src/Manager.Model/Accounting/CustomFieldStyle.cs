/*
 * Field styles; SingleText is value 0, which is the default when a field is unset.
 */
namespace Manager.Model
{
    public enum CustomFieldStyle { SingleText, MultiText, DropdownList }
}
