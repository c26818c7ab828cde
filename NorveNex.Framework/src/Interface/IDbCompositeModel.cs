/*
 * Contract for types read from a whole DataSet, with an extra untyped item.
 */
using System.Data;

namespace NorveNex.Framework.Interface
{
    public interface IDbCompositeModel
    {
        void Read(DataSet readSet, object dataItem);
    }
}
