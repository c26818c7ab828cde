// Stand-in for the Realm package: what is stored of each model type, and how it is written to the file.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Realms.Weaving;

namespace Realms
{
    /// <summary>
    /// The stored properties of a model type: auto-properties and [WovenProperty] properties, public or not, that
    /// can be set or are IList&lt;T&gt;, less the [Ignored] ones.
    /// </summary>
    internal sealed class TypeMeta
    {
        static readonly ConcurrentDictionary<Type, TypeMeta> Cache = new ConcurrentDictionary<Type, TypeMeta>();

        internal readonly Type Type;
        internal readonly PropertyInfo PrimaryKey;
        internal readonly IRealmObjectHelper Helper;
        internal readonly List<PropertyInfo> Stored = new List<PropertyInfo>();
        internal readonly List<PropertyInfo> Links = new List<PropertyInfo>();
        internal readonly List<PropertyInfo> Lists = new List<PropertyInfo>();
        readonly List<PropertyInfo> dates = new List<PropertyInfo>();
        readonly List<(PropertyInfo Property, FieldInfo Field, Type Item)> autoLists = new List<(PropertyInfo, FieldInfo, Type)>();

        TypeMeta(Type type)
        {
            Type = type;
            const BindingFlags flags = BindingFlags.DeclaredOnly | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (var t = type; t != null && t != typeof(RealmObject) && t != typeof(RealmObjectBase) && t != typeof(object); t = t.BaseType)
            {
                foreach (var property in t.GetProperties(flags))
                {
                    var field = t.GetField($"<{property.Name}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic);
                    var item = ListItemType(property.PropertyType);
                    if (property.GetIndexParameters().Length > 0 || property.IsDefined(typeof(IgnoredAttribute))
                        || (field == null && !property.IsDefined(typeof(WovenPropertyAttribute)))
                        || (!property.CanWrite && item == null))
                        continue;

                    Stored.Add(property);
                    if (property.IsDefined(typeof(PrimaryKeyAttribute)))
                        PrimaryKey = property;
                    if (item != null)
                    {
                        Lists.Add(property);
                        if (field != null)
                            autoLists.Add((property, field, item));
                    }
                    else if (typeof(RealmObjectBase).IsAssignableFrom(property.PropertyType))
                        Links.Add(property);
                    else if (property.PropertyType == typeof(DateTimeOffset) || property.PropertyType == typeof(DateTimeOffset?))
                        dates.Add(property);
                }
            }

            var woven = type.GetCustomAttribute<WovenAttribute>();
            if (woven != null)
                Helper = (IRealmObjectHelper)Activator.CreateInstance(woven.HelperType, true);
        }

        internal static TypeMeta Get(Type type) => Cache.GetOrAdd(type, t => new TypeMeta(t));

        static Type ListItemType(Type type)
            => type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>) ? type.GetGenericArguments()[0] : null;

        internal object KeyOf(RealmObjectBase obj)
        {
            if (Helper != null && Helper.TryGetPrimaryKeyValue((RealmObject)obj, out var value))
                return value;
            return PrimaryKey?.GetValue(obj);
        }

        /// <summary>Gives a new object empty lists for its get-only list properties.</summary>
        internal void InitLists(RealmObjectBase obj)
        {
            foreach (var list in autoLists.Where(l => !l.Property.CanWrite && l.Field.GetValue(obj) == null))
                list.Field.SetValue(obj, Activator.CreateInstance(typeof(List<>).MakeGenericType(list.Item)));
        }

        /// <summary>Realm keeps a DateTimeOffset as its instant in UTC, without the offset it was given.</summary>
        internal void ToUniversalTime(RealmObjectBase obj)
        {
            foreach (var date in dates)
                if (date.GetValue(obj) is DateTimeOffset value && value.Offset != TimeSpan.Zero)
                    date.SetValue(obj, value.ToUniversalTime());
        }

        internal void WrapLists(RealmObjectBase obj, Store store)
        {
            foreach (var list in autoLists)
            {
                var value = list.Field.GetValue(obj);
                if (!(value is IRealmList))
                    list.Field.SetValue(obj, Activator.CreateInstance(typeof(RealmList<>).MakeGenericType(list.Item),
                        BindingFlags.Instance | BindingFlags.NonPublic, null, new[] { store, value }, null));
            }
        }

        internal void CopyValues(RealmObjectBase from, RealmObjectBase to)
        {
            foreach (var property in Stored.Where(p => p != PrimaryKey))
            {
                var value = property.GetValue(from);
                if (!Lists.Contains(property))
                    property.SetValue(to, value);
                else if (property.GetValue(to) is IRealmList realmList)
                    realmList.SetItems((IEnumerable)value ?? new object[0]);
                else if (property.GetValue(to) is IList list)
                {
                    var items = ((IEnumerable)value)?.Cast<object>().ToList() ?? new List<object>();
                    list.Clear();
                    items.ForEach(i => list.Add(i));
                }
            }
        }

        /// <summary>Points the object's links and lists that refer to old at replacement.</summary>
        internal void Replace(RealmObjectBase obj, RealmObjectBase old, RealmObjectBase replacement)
        {
            foreach (var link in Links.Where(l => ReferenceEquals(l.GetValue(obj), old)))
                link.SetValue(obj, replacement);
            foreach (var list in Lists)
                (list.GetValue(obj) as IRealmList)?.Replace(old, replacement);
        }
    }

    /// <summary>Writes a model's stored properties under their own names, whatever JSON attributes the model has for its web calls.</summary>
    internal sealed class StoreContractResolver : DefaultContractResolver
    {
        /// <summary>
        /// The Realm package has no JSON step like this: it stores objects in its own binary
        /// database format, not through Json.NET.
        /// </summary>
        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);
            if (typeof(RealmObjectBase).IsAssignableFrom(objectType) && !objectType.IsAbstract)
            {
                var helper = TypeMeta.Get(objectType).Helper;
                if (helper != null)
                    contract.DefaultCreator = helper.CreateInstance;
            }

            return contract;
        }

        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            if (!typeof(RealmObjectBase).IsAssignableFrom(type) || type.IsAbstract)
                return base.CreateProperties(type, memberSerialization);
            return TypeMeta.Get(type).Stored.Select(p =>
            {
                var property = CreateProperty(p, MemberSerialization.OptOut);
                property.PropertyName = p.Name;
                property.Ignored = false;
                property.Readable = true;
                property.Writable = p.CanWrite;
                property.ShouldSerialize = null;
                property.ShouldDeserialize = null;
                return property;
            }).ToList();
        }
    }
}
