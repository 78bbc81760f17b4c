// Stand-in for Xamarin.Essentials Connectivity, Geolocation and Permissions (Xamarin.Essentials): network access from COMBINEDAPP_NETWORK (default Internet) with the host's active interfaces as profiles, ConnectivityChanged when that setting changes, the location from COMBINEDAPP_LOCATION, permissions granted.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum NetworkAccess { Unknown, None, Local, ConstrainedInternet, Internet }

    public enum ConnectionProfile { Unknown, Bluetooth, Cellular, Ethernet, WiFi }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }
        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    public static class Connectivity
    {
        static readonly object Gate = new object();
        static EventHandler<ConnectivityChangedEventArgs> changed;
        static Timer watch;
        static NetworkAccess watched;

        /// <summary>Raised on the main thread when the network setting changes; the setting is watched while a handler listens.</summary>
        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                lock (Gate)
                {
                    if (changed == null)
                    {
                        watched = NetworkAccess;
                        // The setting is polled every 200 ms; the library is told of changes by
                        // the system. So a change is seen up to about 200 ms late, and a setting
                        // changed and restored between two polls raises nothing.
                        watch = new Timer(_ => Check(), null, 200, 200);
                    }
                    changed += value;
                }
            }
            remove
            {
                lock (Gate)
                {
                    changed -= value;
                    if (changed == null)
                    {
                        watch?.Dispose();
                        watch = null;
                    }
                }
            }
        }

        static void Check()
        {
            var access = NetworkAccess;
            EventHandler<ConnectivityChangedEventArgs> handlers;
            lock (Gate)
            {
                if (access == watched)
                    return;
                watched = access;
                handlers = changed;
            }
            MainThread.BeginInvokeOnMainThread(() => handlers?.Invoke(null, new ConnectivityChangedEventArgs(access, ConnectionProfiles)));
        }

        public static NetworkAccess NetworkAccess =>
            Enum.TryParse<NetworkAccess>(Environment.GetEnvironmentVariable("COMBINEDAPP_NETWORK"), true, out var access) ? access : NetworkAccess.Internet;

        /// <summary>The kinds of the host's working network interfaces; none while NetworkAccess is None.</summary>
        public static IEnumerable<ConnectionProfile> ConnectionProfiles =>
            NetworkAccess == NetworkAccess.None
                ? Enumerable.Empty<ConnectionProfile>()
                : NetworkInterface.GetAllNetworkInterfaces()
                    .Where(n => n.OperationalStatus == OperationalStatus.Up && n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    .Select(n => n.NetworkInterfaceType switch
                    {
                        NetworkInterfaceType.Wireless80211 => ConnectionProfile.WiFi,
                        NetworkInterfaceType.Ethernet or NetworkInterfaceType.GigabitEthernet or NetworkInterfaceType.FastEthernetT or NetworkInterfaceType.FastEthernetFx => ConnectionProfile.Ethernet,
                        NetworkInterfaceType.Wwanpp or NetworkInterfaceType.Wwanpp2 => ConnectionProfile.Cellular,
                        _ => ConnectionProfile.Unknown
                    })
                    .Distinct().ToList();
    }

    public enum DistanceUnits { Kilometers, Miles }

    public class Location
    {
        public Location() { }

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public DateTimeOffset Timestamp { get; set; } = DateTimeOffset.UtcNow;
    }

    public static class Geolocation
    {
        /// <summary>The location in COMBINEDAPP_LOCATION ("lat,lng"), default 52.637494,-1.125598.</summary>
        public static Task<Location> GetLocationAsync()
        {
            var setting = Environment.GetEnvironmentVariable("COMBINEDAPP_LOCATION");
            // Always answers at once with this value, where the library can return null or throw
            // FeatureNotEnabledException when location is off. A setting with no comma throws
            // IndexOutOfRangeException at parts[1], and a non-number throws FormatException.
            var parts = (string.IsNullOrWhiteSpace(setting) ? "52.637494,-1.125598" : setting).Split(',');
            return Task.FromResult(new Location(
                double.Parse(parts[0].Trim(), CultureInfo.InvariantCulture),
                double.Parse(parts[1].Trim(), CultureInfo.InvariantCulture)));
        }
    }

    public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted }

    public static class Permissions
    {
        public abstract class BasePermission { }

        public class LocationWhenInUse : BasePermission { }

        /// <summary>The host asks for no permissions, so every one is granted.</summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(PermissionStatus.Granted);

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
            => Task.FromResult(PermissionStatus.Granted);
    }
}
