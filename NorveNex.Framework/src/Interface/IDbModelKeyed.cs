/*
 * Extends IDbModel with a read-only key of type T.
 */
namespace NorveNex.Framework.Interface
{
    public interface IDbModelKeyed<T> : IDbModel
    {
        T Key { get; }
    }
}
