/*
 * Static fields hold the state that App and the pages share: the settings store, the trip being
 * recorded, the queued real-time legs and their counter, the mark points, and the option and mode
 * flags. Each field starts at the value given here whenever the process starts; App's lifetime
 * handlers save several of them and restore myTripLocker.
 */
using System;
using System.Collections.ObjectModel;
using System.IO.IsolatedStorage;
using System.Device.Location;
using GeoWatcher.Models;
using GeoWatcher.WPSvc;

namespace GeoWatcher
{
    // global state shared by the app and the main page
    public static class GS
    {
        #region settings and trips

        public static IsolatedStorageSettings settings = IsolatedStorageSettings.ApplicationSettings;
        /// <summary>
        /// Replaced at launch and activation by the saved trip or by a new empty one.
        /// </summary>
        public static TripLocker myTripLocker = new TripLocker();
        public static ObservableCollection<RTleg> QueuedRealTimeLegs = new ObservableCollection<RTleg>();
        public static GeoCoordinate MarkPoint;
        public static GeoCoordinate MeasurePoint;
        public static int RTLegCount = 0;
        public static int TrialTimes = 0;
        public static int selectedPivotItem = 0;
        public static string userEmailaddress = "";

        #endregion

        #region flags

        public static bool runWhenPhoneLocked = false;
        public static bool Degrees = true;
        public static bool English = true;
        public static bool AreWeDistanceMarked = false;
        public static bool AreWeTripMarked = false;
        public static bool NeedtoRestoreBCTrail = false;
        public static bool MapShowingTrip = false;
        public static bool emailHomeOK = false;
        public static bool RealTimeTracking = false;
        public static bool inLockMode = false;

        #endregion
    }
}
