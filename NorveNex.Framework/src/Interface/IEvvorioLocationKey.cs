/*
 * Defines items identified by two Guids. The extension methods turn a sequence of them into a
 * Dictionary keyed by DataExchangeIdentifier or by AuthenticationLocationID.
 */
using System;
using System.Collections.Generic;

namespace NorveNex.Framework.Interface
{
    public interface IEvvorioLocationKey
    {
        Guid DataExchangeIdentifier { get; }
        Guid AuthenticationLocationID { get; }
    }

    public static class EvvorioLocationKeyExtensions
    {
        public static Dictionary<Guid, T> ToDeiCache<T>(this IEnumerable<T> items) where T : IEvvorioLocationKey
        {
            Dictionary<Guid, T> cache = new Dictionary<Guid, T>();
            // Dictionary.Add throws ArgumentException on a repeated identifier, so every key in
            // the source must be unique; a null sequence throws when enumerated.
            foreach (T item in items) { cache.Add(item.DataExchangeIdentifier, item); }
            return cache;
        }

        public static Dictionary<Guid, T> ToAlidCache<T>(this IEnumerable<T> items) where T : IEvvorioLocationKey
        {
            Dictionary<Guid, T> cache = new Dictionary<Guid, T>();
            // The same uniqueness rule holds here for AuthenticationLocationID.
            foreach (T item in items) { cache.Add(item.AuthenticationLocationID, item); }
            return cache;
        }
    }
}
