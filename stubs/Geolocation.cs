// Stand-in for Windows.Devices.Geolocation and its Geofencing: a plain device whose position the
// host sets (see Host.MoveDevice). A move that leaves the circle of a geofence monitored for exit
// gives that geofence an Exited report.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Windows.Devices.Geolocation
{
    public struct BasicGeoposition
    {
        public double Latitude;
        public double Longitude;
        public double Altitude;
    }

    public enum PositionStatus
    {
        Ready,
        Initializing,
        NoData,
        Disabled,
        NotInitialized,
        NotAvailable
    }

    public sealed class Geopoint
    {
        public Geopoint(BasicGeoposition position)
        {
            Position = position;
        }

        public BasicGeoposition Position { get; }
    }

    public sealed class Geocoordinate
    {
        internal Geocoordinate(BasicGeoposition position, DateTimeOffset timestamp)
        {
            Point = new Geopoint(position);
            Timestamp = timestamp;
        }

        public Geopoint Point { get; }

        public DateTimeOffset Timestamp { get; }
    }

    public sealed class Geoposition
    {
        internal Geoposition(Geocoordinate coordinate)
        {
            Coordinate = coordinate;
        }

        public Geocoordinate Coordinate { get; }
    }

    public sealed class Geocircle
    {
        public Geocircle(BasicGeoposition position, double radius)
        {
            Center = position;
            Radius = radius;
        }

        public BasicGeoposition Center { get; }

        /// <summary>
        /// In meters.
        /// </summary>
        public double Radius { get; }
    }

    public sealed class Geolocator
    {
        /// <summary>
        /// The device's position; null until the host sets one.
        /// </summary>
        internal static Geoposition Position { get; set; }

        public PositionStatus LocationStatus
        {
            get
            {
                return Position == null ? PositionStatus.NotAvailable : PositionStatus.Ready;
            }
        }

        public Task<Geoposition> GetGeopositionAsync()
        {
            if (Position == null)
            {
                throw new InvalidOperationException("The location is not available.");
            }
            return Task.FromResult(Position);
        }
    }
}

namespace Windows.Devices.Geolocation.Geofencing
{
    [Flags]
    public enum MonitoredGeofenceStates
    {
        None = 0,
        Entered = 1,
        Exited = 2,
        Removed = 4
    }

    public sealed class Geofence
    {
        /// <summary>
        /// singleUse is ignored and kept nowhere in this stub, unlike Windows, whose Geofence
        /// exposes it as SingleUse.
        /// </summary>
        public Geofence(string id, Geocircle geoshape, MonitoredGeofenceStates monitoredStates, bool singleUse)
        {
            Id = id;
            Geoshape = geoshape;
            MonitoredStates = monitoredStates;
        }

        public string Id { get; }

        public Geocircle Geoshape { get; }

        public MonitoredGeofenceStates MonitoredStates { get; }
    }

    public sealed class GeofenceStateChangeReport
    {
        internal GeofenceStateChangeReport(Geofence geofence)
        {
            Geofence = geofence;
        }

        public Geofence Geofence { get; }
    }

    public sealed class GeofenceMonitor
    {
        private const double EarthRadiusInMeters = 6371000;
        private readonly List<GeofenceStateChangeReport> _reports = new List<GeofenceStateChangeReport>();

        public static GeofenceMonitor Current { get; } = new GeofenceMonitor();

        public IList<Geofence> Geofences { get; } = new List<Geofence>();

        public Geoposition LastKnownGeoposition
        {
            get
            {
                return Geolocator.Position;
            }
        }

        /// <summary>
        /// Returns the reports since the last read.
        /// </summary>
        public IReadOnlyList<GeofenceStateChangeReport> ReadReports()
        {
            var reports = _reports.ToList();
            _reports.Clear();
            return reports;
        }

        internal void MoveTo(BasicGeoposition position)
        {
            var previous = Geolocator.Position;
            var moved = new Geoposition(new Geocoordinate(position, DateTimeOffset.Now));
            // Only Exited reports are ever made in this stub; in Windows, entering a geofence
            // monitored for Entered is reported too.
            foreach (var geofence in Geofences.Where(g => g.MonitoredStates.HasFlag(MonitoredGeofenceStates.Exited)))
            {
                if (previous != null && DistanceInMeters(previous.Coordinate.Point.Position, geofence.Geoshape.Center) <= geofence.Geoshape.Radius
                    && DistanceInMeters(position, geofence.Geoshape.Center) > geofence.Geoshape.Radius)
                {
                    _reports.Add(new GeofenceStateChangeReport(geofence));
                }
            }
            Geolocator.Position = moved;
        }

        internal void Reset()
        {
            Geofences.Clear();
            _reports.Clear();
            Geolocator.Position = null;
        }

        /// <summary>
        /// Great-circle distance (haversine).
        /// </summary>
        internal static double DistanceInMeters(BasicGeoposition a, BasicGeoposition b)
        {
            double dLat = (b.Latitude - a.Latitude) * Math.PI / 180;
            double dLon = (b.Longitude - a.Longitude) * Math.PI / 180;
            double h = Math.Sin(dLat / 2) * Math.Sin(dLat / 2)
                + Math.Cos(a.Latitude * Math.PI / 180) * Math.Cos(b.Latitude * Math.PI / 180) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 2 * EarthRadiusInMeters * Math.Asin(Math.Min(1, Math.Sqrt(h)));
        }
    }
}
