/*
 * Contract for objects that supply their own string for logging.
 */
namespace NorveNex.Models.Registration
{
    public interface ISpecialLoggableObject
    {
        string LogString();
    }
}
