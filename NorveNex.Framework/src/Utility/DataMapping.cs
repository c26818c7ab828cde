/*
 * Reads optional Guid identifiers from a DataRow whose table may name the column in more than one
 * way. Each method checks candidate column names in order and reads a value only when the column
 * exists and its type is System.Guid, so a missing or differently typed column yields null instead
 * of an exception.
 */
using System;
using System.Data;

namespace NorveNex.Framework.Utility
{
    internal static class DataMapping
    {
        internal static Guid? DataExchangeIdentifier(DataRow dataRow)
        {
            Guid? DEI = null;
            // The first column that exists decides the branch: if DataExchangeIdentifier exists
            // but holds strings, the export column is never tried and null is returned.
            if (dataRow.Table.Columns.Contains("DataExchangeIdentifier"))
            {
                if (dataRow.Table.Columns["DataExchangeIdentifier"].DataType == System.Type.GetType("System.Guid"))
                    DEI = dataRow.Field<Guid?>("DataExchangeIdentifier");
            }
            else if (dataRow.Table.Columns.Contains("ExportDataExchangeIdentifier") && dataRow.Table.Columns["ExportDataExchangeIdentifier"].DataType == System.Type.GetType("System.Guid"))
                DEI = dataRow.Field<Guid?>("ExportDataExchangeIdentifier");
            return DEI;
        }
        /// <summary>
        /// Follows the same pattern with three candidate columns, tried in order.
        /// </summary>
        internal static Guid? AuthenticationLocationID(DataRow dataRow)
        {
            Guid? locationID = null;
            if (dataRow.Table.Columns.Contains("AuthenticationLocationID"))
            {
                if (dataRow.Table.Columns["AuthenticationLocationID"].DataType == System.Type.GetType("System.Guid"))
                    locationID = dataRow.Field<Guid?>("AuthenticationLocationID");
            }
            else if (dataRow.Table.Columns.Contains("ExportAuthenticationLocationID"))
            {
                if (dataRow.Table.Columns["ExportAuthenticationLocationID"].DataType == System.Type.GetType("System.Guid"))
                    locationID = dataRow.Field<Guid?>("ExportAuthenticationLocationID");
            }
            else if (dataRow.Table.Columns.Contains("QuariDorLocationID") && dataRow.Table.Columns["QuariDorLocationID"].DataType == System.Type.GetType("System.Guid"))
            {
                locationID = dataRow.Field<Guid?>("QuariDorLocationID");
            }
            return locationID;
        }

        /// <summary>
        /// Prefers the prefixed person ID column and falls back to PersonID, again reading a value
        /// only when the chosen column is of type Guid.
        /// </summary>
        internal static Guid? PersonID(DataRow dataRow)
        {
            Guid? PersonID = null;
            if (dataRow.Table.Columns.Contains("GardaDorPersonID"))
            {
                if (dataRow.Table.Columns["GardaDorPersonID"].DataType == System.Type.GetType("System.Guid"))
                    PersonID = dataRow.Field<Guid?>("GardaDorPersonID");
            }
            else if (dataRow.Table.Columns.Contains("PersonID") && dataRow.Table.Columns["PersonID"].DataType == System.Type.GetType("System.Guid"))
                PersonID = dataRow.Field<Guid?>("PersonID");
            return PersonID;
        }
    }
}
