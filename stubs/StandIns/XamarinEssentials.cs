// Stands in for Xamarin.Essentials: Location with great-circle distance, and the camera permission check
// reading the stand-in permission store (StandIns.PermissionStore).
using System;
using System.Threading.Tasks;
using StandIns;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Xamarin.Essentials also has Disabled and Restricted; this stub has only these three values.
    /// </summary>
    public enum PermissionStatus { Unknown, Denied, Granted }

    public static class Permissions
    {
        public abstract class BasePermission
        {
            protected BasePermission(string storeName) => StoreName = storeName;
            internal string StoreName { get; }
        }

        public class Camera : BasePermission { public Camera() : base("Camera") { } }

        public static Task<PermissionStatus> CheckStatusAsync<T>() where T : BasePermission, new()
            => Task.FromResult(PermissionStore.Read(new T().StoreName, PermissionStatus.Unknown));
    }

    public enum DistanceUnits { Kilometers, Miles }

    public class Location
    {
        private const double EarthRadiusKm = 6371.0;
        private const double KmPerMile = 1.609344;

        public Location(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }

        /// <summary>Great-circle (haversine) distance to the given position.</summary>
        public double CalculateDistance(double latitude, double longitude, DistanceUnits units)
        {
            double ToRad(double deg) => deg * Math.PI / 180.0;
            double dLat = ToRad(latitude - Latitude);
            double dLon = ToRad(longitude - Longitude);
            double a = Math.Pow(Math.Sin(dLat / 2), 2)
                     + Math.Cos(ToRad(Latitude)) * Math.Cos(ToRad(latitude)) * Math.Pow(Math.Sin(dLon / 2), 2);
            double km = EarthRadiusKm * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
            return units == DistanceUnits.Miles ? km / KmPerMile : km;
        }
    }
}
