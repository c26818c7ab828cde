// Stand-in for Android.OS.Bundle: a string-keyed bag of values.
using System.Collections.Generic;

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;

        public void PutString(string key, string value) => values[key] = value;
    }
}
