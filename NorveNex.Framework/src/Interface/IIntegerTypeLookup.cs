/*
 * Looks up a T by an int ID or by an int GardaDorID, each also accepted as nullable.
 */
namespace NorveNex.Framework.Interface
{
    public interface IIntegerTypeLookup<T>
    {
        T FromID(int typeID);

        T FromID(int? typeID);

        T FromGardaDorID(int typeID);

        T FromGardaDorID(int? typeID);
    }
}
