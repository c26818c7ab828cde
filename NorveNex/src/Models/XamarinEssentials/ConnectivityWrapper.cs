/*
 * Exposes the static connectivity state and change event through an instance interface.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace NorveNex.Models.XamarinEssentials
{
	public class ConnectivityWrapper : IConnectivity
	{
		public NetworkAccess NetworkAccess => Connectivity.NetworkAccess;

		public IEnumerable<ConnectionProfile> ConnectionProfiles => Connectivity.ConnectionProfiles;

		/// <summary>
		/// Implemented explicitly, so the event is reachable only through IConnectivity. Handlers
		/// go straight onto the static event.
		/// </summary>
		event EventHandler<ConnectivityChangedEventArgs> IConnectivity.ConnectivityChanged
        {
			add
            {
				Connectivity.ConnectivityChanged += value; 
			}
			remove
            {
				Connectivity.ConnectivityChanged -= value; 
			}
		}
	}

}
