/*
 * Dictionary helpers that skip entries instead of adding them: a single pair is skipped when its
 * key or value is null, and a merged entry is skipped when its key already exists.
 */
using System.Collections.Generic;

namespace NorveNex.Models.Extensions
{
    public static class DictionaryExtensions
    {

        public static void AddIfNotNull<K, V>(this Dictionary<K, V> dictionary, K key, V value)
        {
            if (key != null && value != null)
            {
                dictionary.Add(key, value);
            }
        }

        public static void Append<K, V>(this Dictionary<K, V> dictionary, Dictionary<K, V> appendDictionary)
        {
            foreach (var keyValue in appendDictionary)
            {
                // Existing values are kept, and Add would throw on a duplicate key.
                if (!dictionary.ContainsKey(keyValue.Key))
                {
                    dictionary.Add(keyValue.Key, keyValue.Value);
                }
            }
        }
    }
}
