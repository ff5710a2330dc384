/*
 * Holds the last known device coordinates in one shared, lazily created instance. Both values stay
 * null until outside code sets them.
 */
using System;

namespace FastTrack_Mobile.Service
{
    public class LocationService
    {
        public static LocationService Instance => _sharedLocationService.Value;
        private static readonly Lazy<LocationService> _sharedLocationService = new Lazy<LocationService>(() => new LocationService());

        public LocationService()
        {
        }

        public double? CurrentLatitude { get; set; }
        public double? CurrentLongitude { get; set; }
    }
}
