// Stand-in for Android.OS.Bundle: a string-keyed bag of values.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public ICollection<string> KeySet() => values.Keys;

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;

        public void PutString(string key, string value) => values[key] = value;

        /// <summary>As on Android, a value of another type reads as the default.</summary>
        public bool GetBoolean(string key) => values.TryGetValue(key, out var v) && v is bool b && b;

        public void PutBoolean(string key, bool value) => values[key] = value;

        public int GetInt(string key, int defaultValue = 0) => values.TryGetValue(key, out var v) && v is int i ? i : defaultValue;

        public void PutInt(string key, int value) => values[key] = value;

        public string[] GetStringArray(string key) => values.TryGetValue(key, out var v) ? v as string[] : null;

        public void PutStringArray(string key, string[] value) => values[key] = value;

        public IParcelable GetParcelable(string key) => values.TryGetValue(key, out var v) ? v as IParcelable : null;

        public void PutParcelable(string key, IParcelable value) => values[key] = value;
    }
}
