/*
 * Looks up a T by a Guid or a nullable Guid, and returns a sorted List of T.
 */
using System;
using System.Collections.Generic;

namespace NorveNex.Framework.Interface
{
    public interface IEvvorioIDLookup<T>
    {
        T FromGardaDorID(Guid GardaDorTypeID);

        T FromGardaDorID(Guid? GardaDorTypeID);

        List<T> GetSorted();
    }
}
