/*
 * A Json.NET contract resolver that can limit serialized members to the properties declared on
 * each type itself, and can also drop one named Persons. With ignoreBase false it returns the
 * default property list unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace NorveNex.Models.Utility
{
    public class CustomJsonResolver : DefaultContractResolver
    {
        private bool ignoreBase;
        private bool excludePersons;

        public CustomJsonResolver(bool ignoreBase, bool excludePersons = false)
        {
            this.ignoreBase = ignoreBase;
            this.excludePersons = excludePersons;
        }
        protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
        {
            var properties = base.CreateProperties(type, memberSerialization);

            if (ignoreBase)
            {
                // Negating FlattenHierarchy sets every other binding flag, including DeclaredOnly,
                // so inherited properties are missing from props and are filtered out.
                var props = type.GetProperties(~BindingFlags.FlattenHierarchy);

                // Matching uses the JSON property name, so a property renamed by an attribute no
                // longer matches its declared name and is dropped as well.
                return excludePersons ? properties.Where(p => props.Any(a => a.Name == p.PropertyName && a.Name != "Persons")).ToList()
                                      : properties.Where(p => props.Any(a => a.Name == p.PropertyName)).ToList();
            }
            else
            {
                return properties;
            }
        }
    }
}
