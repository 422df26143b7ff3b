using System;
using System.Collections.ObjectModel;

namespace GeoWatcher.Models
{
    // a trip: its legs in the order they were recorded
    public class TripLocker
    {
        public TripLocker()
        {
            BreadCrums = new ObservableCollection<TripLegModel>();
        }

        public ObservableCollection<TripLegModel> BreadCrums { get; set; }
    }
}
