namespace Manager.Model
{
    using System;
    using System.Collections;
    using System.Linq;
    using System.Reflection;

    // Whether an object refers to a key in one of its Guid fields, its lines or items included (custom field
    // values and its own key aside).
    static class References
    {
        public static bool Contain(object o, Guid key)
        {
            foreach (var field in o.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance).Where(x => x.Name != "Key" || !(o is Object)))
            {
                var value = field.GetValue(o);
                if (value is Guid && (Guid)value == key)
                    return true;
                if (value is IEnumerable && !(value is string) && !(value is IDictionary))
                    foreach (var item in (IEnumerable)value)
                        if ((item is Guid && (Guid)item == key) || (item != null && !(item is Guid) && item.GetType().IsClass && Contain(item, key)))
                            return true;
            }
            return false;
        }
    }
}
