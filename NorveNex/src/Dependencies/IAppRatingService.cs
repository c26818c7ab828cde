/*
 * Contract with a single no-argument call to prompt for an app rating.
 */
namespace NorveNex.Dependencies
{
    public interface IAppRatingService
    {
        void PromptForAppRating();
    }
}
