// Stand-in for the Realm package: the model base classes, with the accessors hand-woven models call.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

namespace Realms
{
    public abstract class RealmObjectBase : INotifyPropertyChanged
    {
        internal Store Store;
        internal bool Removed;
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        protected RealmObjectBase()
        {
            TypeMeta.Get(GetType()).InitLists(this);
        }

        /// <summary>True once the object was added to a realm.</summary>
        [JsonIgnore]
        public bool IsManaged => Store != null;

        /// <summary>False once the object was removed from its realm.</summary>
        [JsonIgnore]
        public bool IsValid => !Removed;

        /// <summary>
        /// Every object of one path reports the same realm, the one its store made, whereas in
        /// Realm an object reports the instance it was read or added through.
        /// </summary>
        [JsonIgnore]
        public Realm Realm => Store?.Owner;

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        T GetValue<T>(string name)
        {
            lock (values)
                return values.TryGetValue(name, out var value) && value != null ? (T)value : default(T);
        }

        internal void SetValue(string name, object value)
        {
            lock (values)
                values[name] = value;
            // This raises PropertyChanged at once on each set, whereas Realm raises it for a
            // managed object only after the write transaction commits.
            RaisePropertyChanged(name);
        }

        // The accessors of hand-woven models: a managed object keeps its values in the dictionary above.
        protected string GetStringValue(string propertyName) => GetValue<string>(propertyName);
        protected void SetStringValue(string propertyName, string value) => SetValue(propertyName, value);
        /// <summary>
        /// This sets the value even on a managed object, whereas Realm throws when the primary key
        /// of a managed object is changed.
        /// </summary>
        protected void SetStringValueUnique(string propertyName, string value) => SetValue(propertyName, value);
        protected bool GetBooleanValue(string propertyName) => GetValue<bool>(propertyName);
        protected void SetBooleanValue(string propertyName, bool value) => SetValue(propertyName, value);
        protected DateTimeOffset? GetNullableDateTimeOffsetValue(string propertyName) => GetValue<DateTimeOffset?>(propertyName);
        protected void SetNullableDateTimeOffsetValue(string propertyName, DateTimeOffset? value) => SetValue(propertyName, value);

        protected RealmInteger<T> GetRealmIntegerValue<T>(string propertyName) where T : struct, IComparable<T>, IFormattable
            => GetValue<T>(propertyName);

        protected void SetRealmIntegerValue<T>(string propertyName, RealmInteger<T> value) where T : struct, IComparable<T>, IFormattable
            => SetValue(propertyName, (T)value);

        protected RealmInteger<T>? GetNullableRealmIntegerValue<T>(string propertyName) where T : struct, IComparable<T>, IFormattable
        {
            var value = GetValue<T?>(propertyName);
            return value.HasValue ? value.Value : (RealmInteger<T>?)null;
        }

        protected void SetNullableRealmIntegerValue<T>(string propertyName, RealmInteger<T>? value) where T : struct, IComparable<T>, IFormattable
            => SetValue(propertyName, value.HasValue ? (T)value.Value : (T?)null);

        /// <summary>The stored list of a managed object, made on first use.</summary>
        protected IList<T> GetListValue<T>(string propertyName)
        {
            lock (values)
            {
                if (!values.TryGetValue(propertyName, out var list))
                    values[propertyName] = list = new RealmList<T>(Store, null);
                return (IList<T>)list;
            }
        }
    }

    public abstract class RealmObject : RealmObjectBase
    {
    }

    /// <summary>An integer property of a hand-woven model.</summary>
    public struct RealmInteger<T> where T : struct, IComparable<T>, IFormattable
    {
        readonly T value;

        RealmInteger(T value)
        {
            this.value = value;
        }

        public static implicit operator T(RealmInteger<T> integer) => integer.value;
        public static implicit operator RealmInteger<T>(T value) => new RealmInteger<T>(value);
        public override string ToString() => value.ToString();
    }
}

namespace Realms.Weaving
{
    /// <summary>Implemented by a hand-woven model's helper (see WovenAttribute).</summary>
    public interface IRealmObjectHelper
    {
        RealmObject CreateInstance();

        void CopyToRealm(RealmObject instance, bool update, bool skipDefaults);
        bool TryGetPrimaryKeyValue(RealmObject instance, out object value);
    }
}
