/*
 * Internal enum of version parts, valued 0 to 2 in the order Major, Minor, Revision.
 */
namespace NorveNex.Models.Utility
{
    internal enum VersionNumber
	{
		Major = 0,
		Minor = 1,
		Revision = 2
	}
}
