// Stand-in for Plugin.Geolocator: the phone's GPS, whose fix comes from the setting GEOLOCATOR_POSITION ("lat,lon").
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public Position() { }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public interface IGeolocator
    {
        /// <summary>Wanted accuracy in metres.</summary>
        double DesiredAccuracy { get; set; }

        Task<Position> GetPositionAsync(int timeoutMilliseconds = Timeout.Infinite, CancellationToken? token = null, bool includeHeading = false);
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        private static readonly IGeolocator current = new SettingGeolocator();

        public static IGeolocator Current => current;

        private sealed class SettingGeolocator : IGeolocator
        {
            public double DesiredAccuracy { get; set; } = 100;

            public Task<Position> GetPositionAsync(int timeoutMilliseconds = Timeout.Infinite, CancellationToken? token = null, bool includeHeading = false)
            {
                // The timeout, the heading flag and DesiredAccuracy are ignored. The fix is read
                // from the setting at once, and any failure comes back as an already-faulted task.
                try
                {
                    if (token.HasValue)
                        token.Value.ThrowIfCancellationRequested();
                    return Task.FromResult(Read());
                }
                catch (Exception e)
                {
                    return Task.FromException<Position>(e);
                }
            }

            private static Position Read()
            {
                string value = Stubs.Host.Setting("GEOLOCATOR_POSITION");
                if (value == null)
                    throw new InvalidOperationException("No position fix: GEOLOCATOR_POSITION is not set.");

                string[] parts = value.Split(',');
                if (parts.Length != 2)
                    throw new FormatException("GEOLOCATOR_POSITION must be \"lat,lon\": " + value);

                double lat = double.Parse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
                double lon = double.Parse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture);
                return new Position(lat, lon);
            }
        }
    }
}
