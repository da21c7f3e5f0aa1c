/*
 * Field sizes; Small is value 0 and the default of an unset field.
 */
namespace Manager.Model
{
    public enum CustomFieldSize { Small, Medium, Large }
}
