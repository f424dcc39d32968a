/*
 * Adds a dictionary lookup that returns the supplied fallback, or the type's default, when the key
 * is absent.
 */
using System.Collections.Generic;

namespace RalriNia.Controller.Extensions
{
    public static class DictionaryExtensions
    {
        public static TValue GetValueOrDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue = default)
        {
            return dictionary.TryGetValue(key, out TValue value) ? value : defaultValue;
        }
    }
}
