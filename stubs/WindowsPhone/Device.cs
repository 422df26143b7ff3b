// Stands in for the phone's runtime: the GPS (System.Device.Location) and the application's settings store.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Linq;

namespace System.Device.Location
{
    public enum GeoPositionAccuracy { Default, High }
    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }

    public class GeoCoordinate
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate();
        public GeoCoordinate() { }
        public GeoCoordinate(double latitude, double longitude) { Latitude = latitude; Longitude = longitude; }
        /// <summary>
        /// Latitude and Longitude take any value in this stub, where System.Device.Location throws
        /// ArgumentOutOfRangeException for a latitude outside -90 to 90 or a longitude outside -180
        /// to 180.
        /// </summary>
        public double Latitude { get; set; } = double.NaN;
        public double Longitude { get; set; } = double.NaN;
        public double Altitude { get; set; } = double.NaN;
        public double HorizontalAccuracy { get; set; } = double.NaN;
        public double VerticalAccuracy { get; set; } = double.NaN;
        public double Speed { get; set; } = double.NaN;
        public double Course { get; set; } = double.NaN;

        // meters along the earth's surface
        internal double GetDistanceTo(GeoCoordinate other)
        {
            // A NaN latitude or longitude, as in GeoCoordinate.Unknown, gives NaN here, where the
            // library's GetDistanceTo throws ArgumentException.
            double rad = Math.PI / 180.0;
            double a = Math.Pow(Math.Sin((other.Latitude - Latitude) * rad / 2), 2) +
                Math.Cos(Latitude * rad) * Math.Cos(other.Latitude * rad) * Math.Pow(Math.Sin((other.Longitude - Longitude) * rad / 2), 2);
            return 2 * 6376500.0 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }
    }

    public class GeoPosition<T>
    {
        public GeoPosition(DateTimeOffset timestamp, T position) { Timestamp = timestamp; Location = position; }
        public DateTimeOffset Timestamp { get; set; }
        public T Location { get; set; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position) { Position = position; }
        public GeoPosition<T> Position { get; private set; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status) { Status = status; }
        public GeoPositionStatus Status { get; private set; }
    }

    public class GeoCoordinateWatcher
    {
        private static readonly List<GeoCoordinateWatcher> started = new List<GeoCoordinateWatcher>();
        private static bool locationOff;
        private GeoPositionStatus status = GeoPositionStatus.NoData;
        private GeoCoordinate lastRaised;

        /// <summary>
        /// The desired accuracy is dropped in this stub, while the library keeps it as
        /// DesiredAccuracy.
        /// </summary>
        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy) { }
        public double MovementThreshold { get; set; }
        public GeoPosition<GeoCoordinate> Position { get; private set; } = new GeoPosition<GeoCoordinate>(DateTimeOffset.MinValue, GeoCoordinate.Unknown);
        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;
        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        public void Start()
        {
            started.Add(this);
            SetStatus(locationOff ? GeoPositionStatus.Disabled : GeoPositionStatus.Initializing);
        }

        private void SetStatus(GeoPositionStatus newStatus)
        {
            if (status == newStatus) return;
            status = newStatus;
            StatusChanged?.Invoke(this, new GeoPositionStatusChangedEventArgs(status));
        }

        // host side: the phone's GPS reports a fix to every started watcher
        internal static void ReportFix(GeoPosition<GeoCoordinate> fix)
        {
            locationOff = false;
            foreach (GeoCoordinateWatcher watcher in started)
            {
                watcher.SetStatus(GeoPositionStatus.Ready);
                watcher.Position = fix;
                if (watcher.lastRaised != null && !(watcher.lastRaised.GetDistanceTo(fix.Location) >= watcher.MovementThreshold)) continue;
                watcher.lastRaised = fix.Location;
                watcher.PositionChanged?.Invoke(watcher, new GeoPositionChangedEventArgs<GeoCoordinate>(fix));
            }
        }

        // host side: location is switched off
        internal static void ReportLocationOff()
        {
            locationOff = true;
            foreach (GeoCoordinateWatcher watcher in started) watcher.SetStatus(GeoPositionStatus.Disabled);
        }
    }
}

namespace System.IO.IsolatedStorage
{
    // the application's settings, kept in file __ApplicationSettings of its isolated store
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "__ApplicationSettings";
        private static IsolatedStorageSettings applicationSettings;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return applicationSettings ?? (applicationSettings = Load()); }
        }

        public object this[string key]
        {
            get { return values[key]; }
        }

        public bool Contains(string key) { return values.ContainsKey(key); }
        public void Add(string key, object value) { values.Add(key, value); }
        public bool Remove(string key) { return values.Remove(key); }

        public bool TryGetValue<T>(string key, out T value)
        {
            object found;
            if (values.TryGetValue(key, out found)) { value = (T)found; return true; }
            value = default(T);
            return false;
        }

        public void Save()
        {
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (Stream stream = store.CreateFile(FileName))
            using (XmlWriter writer = XmlWriter.Create(stream))
            {
                writer.WriteStartElement("Settings");
                foreach (KeyValuePair<string, object> setting in values)
                {
                    writer.WriteStartElement("Setting");
                    writer.WriteAttributeString("Key", setting.Key);
                    writer.WriteAttributeString("Type", setting.Value.GetType().AssemblyQualifiedName);
                    new DataContractSerializer(setting.Value.GetType()).WriteObject(writer, setting.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        private static IsolatedStorageSettings Load()
        {
            var settings = new IsolatedStorageSettings();
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName)) return settings;
                XDocument saved;
                using (Stream stream = store.OpenFile(FileName, FileMode.Open)) saved = XDocument.Load(stream);
                foreach (XElement setting in saved.Root.Elements())
                {
                    Type type = Type.GetType((string)setting.Attribute("Type"), true);
                    settings.values[(string)setting.Attribute("Key")] =
                        new DataContractSerializer(type).ReadObject(setting.Elements().First().CreateReader());
                }
            }
            return settings;
        }
    }
}
