using System.Collections.Generic;

namespace RensaNor
{
    internal static partial class Hub
    {
        // Reads an entry's value as T. A missing entry, a missing key or a value of another type
        // gives default(T), since entries can come from other copies of the hub.
        internal static T Get<T>(Dictionary<string, object> entry, string key)
        {
            object value;
            if (entry != null && entry.TryGetValue(key, out value) && value is T) return (T)value;
            return default(T);
        }
    }
}
