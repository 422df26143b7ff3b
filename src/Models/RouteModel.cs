using System;

namespace GeoWatcher.Models
{
    // a route on the map
    public class RouteModel
    {
    }
}
