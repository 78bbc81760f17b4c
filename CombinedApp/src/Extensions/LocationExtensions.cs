using System;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CombinedApp.Extensions
{
    public static class LocationExtensions
    {
        // Calculate the distance between two lat longs in the given units.
        public static double DistanceFrom(this Location location, Point point, DistanceUnits units)
        {
            // The Point carries latitude in X and longitude in Y.
            double radlat1 = Math.PI * location.Latitude / 180;
            double radlat2 = Math.PI * point.X / 180;
            double theta = location.Longitude - point.Y;
            double radtheta = Math.PI * theta / 180;
            double dist =
                Math.Sin(radlat1) * Math.Sin(radlat2) + Math.Cos(radlat1) * Math.Cos(radlat2) * Math.Cos(radtheta);
            // Rounding can take the sum of nearly equal points just above 1, which Acos rejects.
            dist = Math.Acos(Math.Min(dist, 1));
            dist = dist * 180 / Math.PI;
            // Degrees of arc times 60 gives nautical miles, and times 1.1515 gives statute miles.
            // One degree is about 69.09 miles, or 111.2 km after the conversion below.
            dist = dist * 60 * 1.1515;
            if (units == DistanceUnits.Kilometers)
            {
                return dist * 1.609344;
            }
            else
            {
                return dist;
            }
        }
    }
}
