using System;
using System.Data;
using System.Linq;

namespace NorveNex.Framework.Extensions
{
    internal static class DataExtensions
    {
        /// <summary>
        /// Returns the value of the field from the given column if present.
        /// </summary>
        /// <typeparam name="T">The type of the field to retrieve</typeparam>
        /// <param name="readRow">The data row to reference</param>
        /// <param name="columnName">The column to check for and retrieve</param>
        /// <returns>The value from the data extension or default if not found</returns>
        internal static T CheckRead<T>(this DataRow readRow, string columnName)
        {
            T ret = default(T);
            if (readRow.Table.Columns.Contains(columnName))
                ret = readRow.Field<T>(columnName);
            return ret;
        }
    }
}
