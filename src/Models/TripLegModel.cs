using System;
using System.Device.Location;

namespace GeoWatcher.Models
{
    // one point of a trip: where, when and which way
    public class TripLegModel
    {
        public DateTimeOffset TimeStamp { get; set; }
        public GeoCoordinate Location { get; set; }
        public string ourDirection { get; set; }
    }
}
