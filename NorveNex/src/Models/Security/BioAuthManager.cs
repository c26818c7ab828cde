/*
 * Forwards biometric authentication to the IBioAuthManager implementation registered as a global
 * instance with the Xamarin.Forms DependencyService.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace NorveNex.Models.Security
{
	public class BioAuthManager
	{
		static IBioAuthManager Instance
		{
			get
			{
                return DependencyService.Get<IBioAuthManager>(DependencyFetchTarget.GlobalInstance);
            }
		}

		public static Task<bool> Authenticate()
		{
			return Instance.Authenticate();
		}
	}
}
