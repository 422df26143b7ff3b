using System;
using System.Device.Location;

namespace GeoWatcher.Models
{
    // a pushpin on the map
    public class PushpinModel
    {
        public GeoCoordinate Location { get; set; }
        public Uri Icon { get; set; }
    }
}
