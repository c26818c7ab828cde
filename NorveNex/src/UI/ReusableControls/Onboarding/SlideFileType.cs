/*
 * Onboarding slide media kinds: a video URL, a video resource or an image.
 */
namespace NorveNex.UI.ReusableControls.Onboarding
{
    public enum SlideFileType
	{
		VideoURL = 1,
		VideoResource,
		Image
	}
}
