/*
 * Contract for types read from one DataRow, with an extra untyped item.
 */
using System.Data;

namespace NorveNex.Framework.Interface
{
    public interface IDbModel
    {
        void Read(DataRow readRow, object dataItem);
    }
}
