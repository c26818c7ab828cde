/*
 * Wraps the Xamarin.Essentials connectivity API behind an interface. It exposes current network
 * access, the active connection profiles and an event raised when connectivity changes.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;

namespace NorveNex.Models.XamarinEssentials
{
    public interface IConnectivity
    {
        NetworkAccess NetworkAccess { get; }
        IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
        event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;
    }
}
