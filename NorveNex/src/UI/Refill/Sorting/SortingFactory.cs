/*
 * Maps a SortingStrategy value to a new ISortingStrategy instance that orders refill lists.
 */
namespace NorveNex.UI.Refill.Sorting
{
    public static class SortingFactory
    {
        public enum SortingStrategy
        {
            InProgressClient,
            InProgressServer,
            RefillPageDefault
        }

        public static ISortingStrategy GetSortingStrategy(SortingStrategy strategy)
        {
            switch(strategy)
            {
                case SortingStrategy.InProgressClient:
                    return new InProgressClient();
                case SortingStrategy.InProgressServer:
                    return new InProgressServer();
                case SortingStrategy.RefillPageDefault:
                // Any value outside the three named members, such as a cast integer, also gets
                // RefillPageDefault.
                default:
                    return new RefillPageDefault();
            }
        }
    }
}
