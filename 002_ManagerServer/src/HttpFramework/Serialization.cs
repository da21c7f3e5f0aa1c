/*
 * Fills an object's public fields and settable properties from a string dictionary by member name.
 * Elements of object arrays use prefixes such as "Lines[0].", and Bind recurses through them.
 * Parse wraps Bind for a new object. ToString writes values in a form Convert reads back, which
 * HttpHandler.ToUrl uses to put a page's state in its address.
 */
namespace HttpFramework
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Reflection;

    // Binds posted fields (and query strings) to the public fields of an object: "Name", "Lines[0].Account"...
    public static class Serialization
    {
        public static T Parse<T>(this IDictionary<string, string> form) where T : new()
        {
            // Members with no matching key keep their initial values.
            var o = new T();
            Bind(o, form, "");
            return o;
        }

        internal static void Bind(object o, IDictionary<string, string> values, string prefix)
        {
            foreach (var member in Members(o.GetType()))
            {
                var type = member is FieldInfo ? ((FieldInfo)member).FieldType : ((PropertyInfo)member).PropertyType;
                var key = prefix + member.Name;
                object value;
                if (IsSimple(type))
                {
                    string text;
                    // A missing key leaves the member untouched. A key that is present but empty
                    // sets the member to its default or to null.
                    if (!values.TryGetValue(key, out text))
                        continue;
                    value = Convert(text, type);
                }
                else if (type.IsArray && IsSimple(type.GetElementType()))
                {
                    // Indexes are sorted and compacted, so "Ids[2]" and "Ids[5]" give a
                    // two-element array.
                    var items = Indexes(values, key).Select(i => Convert(values[key + "[" + i + "]"], type.GetElementType())).ToArray();
                    if (items.Length == 0)
                        continue;
                    var array = Array.CreateInstance(type.GetElementType(), items.Length);
                    Array.Copy(items, array, items.Length);
                    value = array;
                }
                else if (type == typeof(Dictionary<Guid, string>))
                {
                    // "CustomFields.<guid>"
                    var entries = values.Where(x => x.Key.StartsWith(key + ".", StringComparison.Ordinal)).ToArray();
                    if (entries.Length == 0)
                        continue;
                    value = entries.ToDictionary(x => Guid.Parse(x.Key.Substring(key.Length + 1)), x => x.Value);
                }
                else if (type.IsArray && type.GetElementType().GetConstructor(Type.EmptyTypes) != null)
                {
                    // For example, "Lines[0].Account" and "Lines[3].Account" make two elements,
                    // bound with the prefixes "Lines[0]." and "Lines[3].". Elements need a public
                    // parameterless constructor.
                    var indexes = Indexes(values, key).ToArray();
                    if (indexes.Length == 0)
                        continue;
                    var array = Array.CreateInstance(type.GetElementType(), indexes.Length);
                    for (var i = 0; i < indexes.Length; i++)
                    {
                        var item = Activator.CreateInstance(type.GetElementType());
                        Bind(item, values, key + "[" + indexes[i] + "].");
                        array.SetValue(item, i);
                    }
                    value = array;
                }
                else
                    continue;
                if (member is FieldInfo)
                    ((FieldInfo)member).SetValue(o, value);
                else
                    ((PropertyInfo)member).SetValue(o, value);
            }
        }

        // the public fields and settable properties of a type, base class first
        internal static IEnumerable<MemberInfo> Members(Type type)
        {
            var members = type.GetMembers(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => (x is FieldInfo && !((FieldInfo)x).IsInitOnly) || (x is PropertyInfo && ((PropertyInfo)x).CanWrite && ((PropertyInfo)x).GetIndexParameters().Length == 0));
            // Base-class members come first, then members are ordered by metadata token, which
            // puts a type's fields before its properties. This fixed order keeps ToUrl's query
            // string, and so ToReferrer's hash, the same for the same values.
            return members.OrderBy(x => Depth(x.DeclaringType)).ThenBy(x => x.MetadataToken);
        }

        static int Depth(Type type)
        {
            var depth = 0;
            while ((type = type.BaseType) != null)
                depth++;
            return depth;
        }

        static IEnumerable<int> Indexes(IDictionary<string, string> values, string key)
        {
            // For example, key "Lines" over "Lines[1].A", "Lines[1].B", "Lines[0].A" and
            // "Lines[x].A" reads "1", "1", "0" and "x". It drops unparsable and negative values
            // and returns 0 and 1.
            return values.Keys.Where(x => x.StartsWith(key + "[", StringComparison.Ordinal))
                .Select(x => x.Substring(key.Length + 1, x.IndexOf(']', key.Length) - key.Length - 1))
                .Select(x => { int i; return int.TryParse(x, out i) ? i : -1; })
                .Where(x => x >= 0).Distinct().OrderBy(x => x);
        }

        internal static bool IsSimple(Type type)
        {
            // Nullable types count as their underlying type. Other value types such as TimeSpan
            // are not simple, so Bind skips them.
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(Guid) || type == typeof(DateTime);
        }

        static object Convert(string text, Type type)
        {
            var underlying = Nullable.GetUnderlyingType(type);
            // Strings are returned as posted, even when blank. For other types, blank text or a
            // date without digits gives null when the type is nullable and the default otherwise,
            // such as 0, false or Guid.Empty.
            if (type == typeof(string))
                return text;
            // an unset date of a form posts as "undefined-undefined-undefined" (or "null-null-null" once cleared)
            if (string.IsNullOrWhiteSpace(text) || ((underlying ?? type) == typeof(DateTime) && !text.Any(char.IsDigit)))
                return underlying != null ? null : Activator.CreateInstance(type);
            type = underlying ?? type;
            text = text.Trim();
            if (type == typeof(Guid))
                return Guid.Parse(text);
            // True for "on" or for any comma-separated part equal to "true" ignoring case. So
            // "true,false" is true, while "1" or "yes" is false.
            if (type == typeof(bool))
                return text == "on" || text.Split(',').Any(x => x.Trim().Equals("true", StringComparison.OrdinalIgnoreCase));
            // Ignores case and also accepts numeric values.
            if (type.IsEnum)
                return Enum.Parse(type, text, true);
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            decimal number;
            // Parsing tries the current culture first and the invariant culture only when that
            // fails. ChangeType then rounds to even for integer types, so "2.5" gives 2 and "3.5"
            // gives 4, and out-of-range values throw.
            if (!decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out number))
                number = decimal.Parse(text, NumberStyles.Any, CultureInfo.InvariantCulture);
            return System.Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
        }

        internal static string ToString(object value)
        {
            if (value is DateTime)
            {
                var date = (DateTime)value;
                // Midnight values give just the date. Others give the round-trip "o" form, which
                // Convert reads back with RoundtripKind.
                return date.TimeOfDay == TimeSpan.Zero ? date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : date.ToString("o", CultureInfo.InvariantCulture);
            }
            if (value is bool)
                return (bool)value ? "true" : "false";
            return System.Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
