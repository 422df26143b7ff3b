/*
 * Drives the main screen of a GPS trip tracker. A high-accuracy position watcher feeds
 * watcher_PositionChanged, which updates the instrument readouts through UpdateStatus; while a
 * trip is being recorded, it also extends a map polyline and stores a TripLegModel in
 * GS.myTripLocker.BreadCrums each time the compass heading label changes. Recorded trips are saved
 * by name into GS.settings, with their names kept under a "triplist" key, and can be restored onto
 * the map, measured, deleted or sent to a web service. A 20-second DispatcherTimer pings the
 * service, and a successful ping sends any queued real-time legs as one batch, gated by
 * TimeForAnother. Settings toggles persist by removing and re-adding their keys, and
 * MainPage_Loaded reads them back on every load but wires the service, the timer and the watchers
 * only on the first load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Threading;
using System.IO.IsolatedStorage;
using System.Text;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Microsoft.Phone.Marketplace;
using GeoWatcher.Models;
using GeoWatcher.WPSvc;
using Microsoft.Phone.Controls.Maps;
using System.Device.Location;
using System.Xml.Linq;
using System.Net.NetworkInformation;
using Microsoft.Phone.Tasks;
using System.Windows.Media.Imaging;
using Microsoft.Xna.Framework.Media;
using System.IO;

namespace GeoWatcher
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Zoom level applied to the map on every page load; btnRestore_Click uses 18 instead when
        /// it shows a saved trip.
        /// </summary>
        const double DefaultZoomLevel = 17.0;
        const double MaxZoomLevel = 21.0;
        const double MinZoomLevel = 1.0;
        /// <summary>
        /// Location given to the single starting entry of _pushpins.
        /// </summary>
        static readonly GeoCoordinate DefaultLocation = new GeoCoordinate(48.858446999514831, 2.2946834564208984);
        /// <summary>
        /// Service proxy shared by every remote call on the page. Its Completed events are wired
        /// once in MainPage_Loaded, so each Async call here reports back through the matching
        /// WPService_*Completed handler.
        /// </summary>
        private GeoWatcher.WPSvc.Service1Client WPService = new GeoWatcher.WPSvc.Service1Client();
        /// <summary>
        /// Gate for real-time batches. WPService_SimpleTestCompleted sends only while it is true
        /// and clears it on send, and both the success and failure paths of
        /// WPService_ReceiveTripDatasCompleted set it back.
        /// </summary>
        private bool TimeForAnother = true;
        /// <summary>
        /// Leg number that WPService_ReceiveTripDataCompleted compares against the number echoed
        /// back by the service.
        /// </summary>
        private int LastLegNumSent;
        /// <summary>
        /// Size of the batch last handed to ReceiveTripDatasAsync; the completion handler compares
        /// it with the number of results returned.
        /// </summary>
        private int NumLegsSent = 0;
        /// <summary>
        /// Once started at the end of MainPage_Loaded, each 20-second tick launches one
        /// connectivity ping.
        /// </summary>
        DispatcherTimer dt = new DispatcherTimer();
        private bool hasNetworkConnection;
        private bool ReceiveTripDataPending;
        /// <summary>
        /// True between sending SimpleTestAsync and its completion, so a slow reply does not stack
        /// further pings on later ticks.
        /// </summary>
        private bool aliveTestPending;
        /// <summary>
        /// Holds the last ping reply; only the exact text "alive" counts as connected.
        /// </summary>
        private string aliveString = "";
        /// <summary>
        /// Snapshot of the legs in the batch currently sent. It is kept so that a failed send can
        /// put exactly these legs back at the head of GS.QueuedRealTimeLegs.
        /// </summary>
        private ObservableCollection<RTleg> PendingRTLegs = new ObservableCollection<RTleg>();
        /// <summary>
        /// Distance in meters a fix must move before PositionChanged fires. This is only the
        /// starting value, because UpdateStatus rewrites watcher.MovementThreshold from the current
        /// speed on each fix.
        /// </summary>
        int WMovementThreshold = 5;       // tweek to get best updates based on speed
        /// <summary>
        /// Flips on each UpdateStatus call, so the blink indicator alternates between red and black
        /// once per fix.
        /// </summary>
        bool blinkbool = false;
        /// <summary>
        /// Scratch outputs of ConvertDecimalToDegMinSec, reused first for latitude and then for
        /// longitude in UpdateStatus.
        /// </summary>
        int deg = 0; int min = 0; int sec = 0;
        char degree = '\u00b0';
        /// <summary>
        /// Heading label of the last recorded leg. Because it starts as "none", the first fix of a
        /// trip always differs from it and is recorded.
        /// </summary>
        string oldDirection = "none";
        /// <summary>
        /// Running trip statistics shared by btnMeasureTrip_Click, btnRestore_Click and
        /// ComputeAllTripStats. Each of them resets the values through initTripStats before
        /// summing, so the fields hold whatever the last of those methods computed.
        /// </summary>
        double avspeed = 0.0; double totalDistance = 0.0;
        /// <summary>
        /// MinValue means no timestamp yet. The first breadcrumb sets beginTime, and each later
        /// breadcrumb overwrites endTime.
        /// </summary>
        DateTimeOffset beginTime = DateTimeOffset.MinValue; DateTimeOffset endTime = DateTimeOffset.MinValue;
        TimeSpan tripTime;
        /// <summary>
        /// Counts the segments between consecutive breadcrumbs, which is one less than the number
        /// of points summed.
        /// </summary>
        int legcount;

        /// <summary>
        /// Starting the event with an empty delegate lets NotifyPropertyChanged invoke it without a
        /// null check, even when nothing has subscribed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate(object sender, PropertyChangedEventArgs args) { };
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #region Transform X
        /// <summary>
        /// Rotation transform of the pin's arrow. It is found by walking the pin's visual tree on
        /// the first fix that has a course, then cached for later fixes.
        /// </summary>
        RotateTransform _transform;
        /// <summary>
        /// watcher drives every position update and has its MovementThreshold retuned by speed.
        /// mmWatch has no handlers and is only read on demand by the Mark and Measure buttons.
        /// </summary>
        GeoCoordinateWatcher watcher;
        GeoCoordinateWatcher mmWatch;
        IsolatedStorageSettings TripParts = IsolatedStorageSettings.ApplicationSettings;

        /// <summary>
        /// Legs recorded during the current trip, one per heading change; the collection is cleared
        /// when a new trip starts.
        /// </summary>
        private readonly ObservableCollection<TripLegModel> _triplegs = new ObservableCollection<TripLegModel>();
        public ObservableCollection<TripLegModel> TripLegs { get { return _triplegs; } }

        private readonly ObservableCollection<RouteModel> _routes = new ObservableCollection<RouteModel>();
        public ObservableCollection<RouteModel> Routes { get { return _routes; } }

        /// <summary>
        /// bcTrail is the blue line of the trip being recorded and restTrail is the brown line of a
        /// restored saved trip. removeAnyTripsFromMap takes both off the map.
        /// </summary>
        MapPolyline bcTrail; MapPolyline restTrail;

        /// <summary>
        /// Starts with one pin at DefaultLocation that uses the location icon.
        /// </summary>
        private readonly ObservableCollection<PushpinModel> _pushpins = new ObservableCollection<PushpinModel> 
            { new PushpinModel { Location = DefaultLocation, 
                Icon = new Uri("/Resources/Icons/Pushpins/PushpinLocation.png",
                                UriKind.Relative) } 
            };

        public ObservableCollection<PushpinModel> Pushpins { get { return _pushpins; } }

       

        #endregion

        /// <summary>
        /// Only InitializeComponent runs here. Everything else waits for Loaded, which can fire
        /// again each time the page is shown.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            Loaded += MainPage_Loaded;
            }

        #region Page Load

        /// <summary>
        /// Runs on each load of the page. Stored settings are read back into GS fields and the
        /// matching controls are checked. One-time wiring of service events, the timer and the
        /// location watchers is keyed on watcher still being null. The timer starts last, so its
        /// first tick finds every completion handler already attached.
        /// </summary>
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            adjustForTheme();

            // the page loads again when we come back to it, hook up the service and timer the first time only
            if (watcher == null)
            {
                // Handlers are attached only on the first load; attaching them again on later
                // loads would run each completion handler once per attachment.
                WPService.SimpleTestCompleted += new EventHandler<SimpleTestCompletedEventArgs>(WPService_SimpleTestCompleted);
                WPService.ProcessTripLockerCompleted += new EventHandler<ProcessTripLockerCompletedEventArgs>(WPService_ProcessTripLockerCompleted);
                WPService.ReceiveTripDataCompleted += new EventHandler<ReceiveTripDataCompletedEventArgs>(WPService_ReceiveTripDataCompleted);
                WPService.ReceiveTripDatasCompleted += new EventHandler<ReceiveTripDatasCompletedEventArgs>(WPService_ReceiveTripDatasCompleted);

                // The TimeSpan arguments are days, hours, minutes and seconds, so the ping runs
                // every 20 seconds.
                dt.Interval = new TimeSpan(0, 0, 0, 20);
                dt.Tick += dt_Tick;
            }

            // adjust pivot to where it was before
            if (GS.settings.Contains("SelectedPivotIndex"))
            {
                // The saved pivot index is applied once and its key removed, so later loads keep
                // the pivot the user is on. A stored value that cannot be read as an int falls
                // back to the first pivot.
                try { myPivot.SelectedIndex = (int)GS.settings["SelectedPivotIndex"]; GS.settings.Remove("SelectedPivotIndex"); }
                catch (Exception err) { myPivot.SelectedIndex = 0; }
            }

            // IsTrial is checked on each load, so enableTrialVersion counts page loads rather than
            // launches.
            LicenseInformation licenseInformation = new LicenseInformation();

            if (licenseInformation.IsTrial())
            {
                enableTrialVersion();
            }

            // When the key is present but not readable as a bool, lock permission becomes false.
            // When the key is absent, GS.runWhenPhoneLocked keeps the value it already had.
            if (GS.settings.Contains("lockedpermission"))
                if (!GS.settings.TryGetValue<bool>("lockedpermission", out GS.runWhenPhoneLocked))
                    GS.runWhenPhoneLocked = false;
            if (GS.runWhenPhoneLocked) cbNoDisable.IsChecked = true;

            #region Map


            BingMap.ZoomLevel = DefaultZoomLevel;

            #endregion;

            #region degrees and distance

            // Degrees display and English units both default to true and are written back when
            // missing, so the keys exist from the first run onward. The radio buttons are then
            // checked to match.
            if (GS.settings.Contains("degrees"))
            {
                if (!GS.settings.TryGetValue<bool>("degrees", out GS.Degrees))
                    GS.Degrees = true;
            }
            else
            {
                GS.Degrees = true;
                GS.settings.Add("degrees", GS.Degrees);
            }

            if (GS.Degrees) { btnDegrees.IsChecked = true; }
            else { btnDecimal.IsChecked = true; }

            if (GS.settings.Contains("english"))
            {
                if (!GS.settings.TryGetValue<bool>("english", out GS.English))
                    GS.English = true;
            }
            else
            {
                GS.English = true;
                GS.settings.Add("english", GS.English);
            }

            if (GS.English) { btnEnglish.IsChecked = true; }
            else { btnMetric.IsChecked = true; }

            #endregion

            // Rebuilds lbTrips from the "triplist" key on each load, so trips saved or deleted
            // earlier appear in the list.
            loadTripList();     // to make sure list is fresh

            #region disable lock guardian

            // Disabling idle detection lets the app keep running under the lock screen. If the
            // call fails, the failure is only reported through DebugLog.
            try
            {
                PhoneApplicationService.Current.ApplicationIdleDetectionMode =
                    IdleDetectionMode.Disabled;
            }
            catch (Exception err) { DebugLog("Idle Detect error: " + err.Message); }

            #endregion

            #region mark points

            // The mark point survives restarts through the "mark" key. The flag is set only if the
            // stored value reads back as a GeoCoordinate, and the button caption mirrors the flag.
            if (GS.settings.Contains("mark"))
            {
                GS.AreWeDistanceMarked = false;
                if (GS.settings.TryGetValue<GeoCoordinate>("mark", out GS.MarkPoint))
                {
                    GS.AreWeDistanceMarked = true;
                }
            }
            else
            {
                GS.AreWeDistanceMarked = false;
            }

            if (GS.AreWeDistanceMarked) btnMark.Content = "UnMark";
            else btnMark.Content = "Mark";

            #endregion

            #region restore bc trail in trip locker

            // When GS.NeedtoRestoreBCTrail is set, the recording state is rebuilt from
            // GS.myTripLocker. A fresh blue polyline receives every breadcrumb location, the save
            // and delete buttons are shown, and recording resumes. The rebuilt line holds only
            // breadcrumbs, so fixes between heading changes are not redrawn.
            if (GS.NeedtoRestoreBCTrail)
            {
                bcTrail = new MapPolyline();
                bcTrail.Stroke = new SolidColorBrush(Colors.Blue);
                bcTrail.StrokeThickness = 7;
                bcTrail.Opacity = 0.7;
                bcTrail.Locations = new LocationCollection();
                BingMap.Children.Add(bcTrail);
                foreach (TripLegModel t in GS.myTripLocker.BreadCrums)
                {
                    bcTrail.Locations.Add(t.Location);
                }
                // next line to make sure history can be deleted
                ButtonDelete.Visibility = Visibility.Visible;
                ButtonSave.Visibility = Visibility.Visible;
                GS.AreWeTripMarked = true;
                btnMarkTrip.Content = "End Trip Recording";
            }

            #endregion

            // Both watchers use high accuracy, but only watcher gets handlers and the movement
            // threshold. Both are started once and keep running across later loads.
            if (watcher == null)    // same here, the watchers we started keep running
            {
                watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.High);
                watcher.MovementThreshold = WMovementThreshold;
                watcher.StatusChanged += watcher_StatusChanged;
                watcher.PositionChanged += watcher_PositionChanged;
                watcher.Start();

                mmWatch = new GeoCoordinateWatcher(GeoPositionAccuracy.High);
                mmWatch.Start();
            }

            InstrumentSP.Visibility = Visibility.Visible;

            #region email

            InputScope iScope = new InputScope();
            InputScopeName iName = new InputScopeName();
            iName.NameValue = InputScopeNameValue.ChineseHalfWidth;
            iScope.Names.Add(iName);
            txtEmailAddress.InputScope = iScope;

            // Only when the stored opt-in reads back true are btnSendKML enabled and the toggle
            // checked.
            if (!GS.settings.TryGetValue<bool>("emailhomeok", out GS.emailHomeOK)) GS.emailHomeOK = false;
            if (GS.emailHomeOK) { btnSendKML.IsEnabled = true; tsEmailHome.IsChecked = true; }

            // A missing address becomes the empty string, which every real-time and email path
            // treats as not set.
            if (GS.settings.TryGetValue<string>("useremailaddress", out GS.userEmailaddress))
            {
                txtEmailAddress.Text = GS.userEmailaddress;
            }
            else
            {
                GS.userEmailaddress = "";
            }

            // When real-time tracking was on, queued legs not yet sent are reloaded. The stored
            // leg counter is also read and advanced by one, so numbering continues past the last
            // stored value.
            GS.settings.TryGetValue<bool>("RealTimeTracking", out GS.RealTimeTracking);
            if (GS.RealTimeTracking)
            {
                cbRealTime.IsChecked = true;
                if (GS.settings.Contains("QueuedRealTimeLegs"))
                    if (!GS.settings.TryGetValue<ObservableCollection<RTleg>>("QueuedRealTimeLegs", out GS.QueuedRealTimeLegs))
                        DebugLog("Error getting QueuedRealTimeLegs");
                GS.settings.TryGetValue<int>("rtlegcount", out GS.RTLegCount);
                GS.RTLegCount++;

            }
            else
            {
                cbRealTime.IsChecked = false;
            }
            #endregion

            // Reports any crash log left from an earlier run before the timer starts pinging.
            CheckForPreviousException();

            dt.Start();
        }

        #endregion

        #region Ticks
        // one xmilliseconds do quick test to see if we have connectivity

        void dt_Tick(object sender, EventArgs e)
        {
            // A ping is issued only when none is outstanding. If the call throws, aliveTestPending
            // stays false, so the next tick tries again.
            try
            {
                if (!aliveTestPending)
                {
                    WPService.SimpleTestAsync("do we have internet");
                    aliveTestPending = true;
                }
            }
            catch (Exception err)
            {
                ErrorText.Text = "call " + err.Message;
                rwError.IsOpen = true;
            }
        }

        #endregion

        #region WPService

        /// <summary>
        /// Ping completion also acts as the sender for real-time legs. On "alive", with real-time
        /// checked, a trip recording and no batch outstanding, the whole queue is copied into
        /// PendingRTLegs, the same number of items is removed from its front, and the batch goes
        /// out in one ReceiveTripDatasAsync call. Any exception marks the service unreachable and
        /// reopens the gate; this includes reading e.Result after a failed call, which throws.
        /// </summary>
        void WPService_SimpleTestCompleted(object sender, SimpleTestCompletedEventArgs e)
        {
            try
            {
                aliveString = e.Result;
                if (aliveString == "alive")
                {
                    internet.Fill = new SolidColorBrush(Colors.Green);
                    if ((cbRealTime.IsChecked.GetValueOrDefault() == true) &&
                        TimeForAnother && GS.AreWeTripMarked && GS.QueuedRealTimeLegs.Count > 0)
                    {
                        // A new collection per batch leaves the collection passed to the previous
                        // call untouched.
                        PendingRTLegs = new ObservableCollection<RTleg>();
                        int TotCount = 0;
                        foreach (RTleg t in GS.QueuedRealTimeLegs)
                        {
                            PendingRTLegs.Add(t);
                            TotCount++;
                        }
                        // Removing index 0 TotCount times drops exactly the legs just copied. For
                        // example, a queue of legs 4, 5 and 6 ends empty, with PendingRTLegs
                        // holding 4, 5 and 6.
                        for (int i = 0; i < TotCount; i++)
                        {
                            GS.QueuedRealTimeLegs.RemoveAt(0);
                        }
                        WPService.ReceiveTripDatasAsync(PendingRTLegs);
                        TimeForAnother = false;
                        NumLegsSent = PendingRTLegs.Count;
                    }
                }
                else
                {
                    internet.Fill = new SolidColorBrush(Colors.Red);
                }
            }
            catch (Exception err)
            {
                // come back and check later
                TimeForAnother = true;
                internet.Fill = new SolidColorBrush(Colors.Red);
            }
            // Cleared on every path, so the next tick can ping again.
            aliveTestPending = false;
        }

        /// <summary>
        /// A mismatch between the number of legs sent and the number of results returned is
        /// reported by email through the service, but the batch is still treated as delivered. If
        /// reading e.Result throws, the batch is put back ahead of anything queued since, in its
        /// original order.
        /// </summary>
        void WPService_ReceiveTripDatasCompleted(object sender, ReceiveTripDatasCompletedEventArgs e)
        {
            try
            {
                ObservableCollection<RTReturn> TheResult = new ObservableCollection<RTReturn>();
                TheResult = e.Result;
                if (TheResult.Count != NumLegsSent)
                {
                    string msg = GS.userEmailaddress + " Sent " + NumLegsSent.ToString() +
                                " Got " + TheResult.Count.ToString();
                    WPService.SendEmailAsync("badnews@tripsupport.example", "developer@tripsupport.example", "real time leg mismatch", msg);
                }
                TimeForAnother = true;
            }
            catch (Exception err)
            {
                DebugLog("ReceiveTripDatasCompleted : " + err.Message);
                // they didn't get there, put them back in front to go with the next batch
                for (int i = 0; i < PendingRTLegs.Count; i++) GS.QueuedRealTimeLegs.Insert(i, PendingRTLegs[i]);
                TimeForAnother = true;
            }
        }

        #region Real Time Stuff

        // every position update the display and queue real time legs
        void watcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            // is this a different direction?
            int Course;
            // Course is in degrees clockwise from north and is NaN when the device reports none.
            // It is truncated to an int, the compass arrow is animated to it, and the value is
            // bucketed into named ranges. For example, 47 falls in 36–55 and reads NE, and 355
            // reads North.
            if (!Double.IsNaN(e.Position.Location.Course))
            {
                Course = (int)e.Position.Location.Course;
                Rotate(Course, rotate);
                if (Course > -1 && Course <= 10) { txtCourse.Text = "North"; }
                else if (Course > 10 && Course <= 35) { txtCourse.Text = "NNE"; }
                else if (Course > 35 && Course <= 55) { txtCourse.Text = "NE"; }
                else if (Course > 55 && Course <= 80) { txtCourse.Text = "EEN"; }
                else if (Course > 80 && Course <= 100) { txtCourse.Text = "East"; }
                else if (Course > 100 && Course <= 125) { txtCourse.Text = "EES"; }
                else if (Course > 125 && Course <= 145) { txtCourse.Text = "SE"; }
                else if (Course > 145 && Course <= 170) { txtCourse.Text = "SSE"; }
                else if (Course > 170 && Course <= 190) { txtCourse.Text = "South"; }
                else if (Course > 190 && Course <= 215) { txtCourse.Text = "SSW"; }
                else if (Course > 215 && Course <= 235) { txtCourse.Text = "SW"; }
                else if (Course > 235 && Course <= 260) { txtCourse.Text = "WWS"; }
                else if (Course > 260 && Course <= 280) { txtCourse.Text = "West"; }
                else if (Course > 280 && Course <= 305) { txtCourse.Text = "WWN"; }
                else if (Course > 305 && Course <= 325) { txtCourse.Text = "NW"; }
                else if (Course > 325 && Course <= 350) { txtCourse.Text = "NNW"; }
                else if (Course > 350 && Course <= 359) { txtCourse.Text = "North"; }
                else { txtCourse.Text = "N/A"; }
            }
            else
            {
                txtCourse.Text = "N/A ";
            }

            // began to make my own tripleg using full speed
            TripLegModel tm = new TripLegModel();
            // The leg carries the fix's timestamp, location and heading label. The label is what
            // decides below whether a leg is recorded.
            tm.TimeStamp = e.Position.Timestamp;
            tm.Location = e.Position.Location;
            tm.ourDirection = txtCourse.Text;
            // Screen updates are skipped while GS.inLockMode is set, but the recording below still
            // runs.
            if (!GS.inLockMode) UpdateStatus(tm);
            // While recording, every fix extends the trail, but a leg is stored only when the
            // heading label changes. Driving steadily east adds trail points, yet only the first
            // fix labelled East becomes a leg.
            if (GS.AreWeTripMarked)
            {
                bcTrail.Locations.Add(tm.Location);
                if (txtCourse.Text != oldDirection)
                {
                    TripLegs.Add(tm);
                    GS.myTripLocker.BreadCrums.Add(tm);
                    oldDirection = txtCourse.Text;
                    // now do real time if requested
                    if ((cbRealTime.IsChecked == true) && (GS.userEmailaddress != ""))
                    {
                        // Real-time legs need both the checkbox and a stored address. The counter
                        // is advanced before it is used, so after the trip-start reset to 0 the
                        // first leg is numbered 1.
                        RTleg drpt = new RTleg();
                        GS.RTLegCount++;
                        drpt.emailaddress = GS.userEmailaddress;
                        drpt.legnum = GS.RTLegCount;
                        drpt.longitude = e.Position.Location.Longitude;
                        drpt.latitude = e.Position.Location.Latitude;
                        drpt.altitude = e.Position.Location.Altitude;
                        drpt.TStamp = e.Position.Timestamp;
                        GS.QueuedRealTimeLegs.Add(drpt);
                    }
                }
            }
        }

        /// <summary>
        /// Completion of a single-leg send. The head of GS.QueuedRealTimeLegs is removed and the
        /// gate reopened only when the returned leg number equals both LastLegNumSent and the
        /// head's own number. Every other outcome, including an exception, is only logged.
        /// </summary>
        void WPService_ReceiveTripDataCompleted(object sender, ReceiveTripDataCompletedEventArgs e)
        {
            try
            {
                if (e.Error == null)
                {
                    RTReturn rtr = e.Result;
                    if (rtr.legnum == LastLegNumSent)
                    {
                        if (GS.QueuedRealTimeLegs[0].legnum == rtr.legnum)
                        {
                            GS.QueuedRealTimeLegs.RemoveAt(0);
                            TimeForAnother = true;
                        }
                        else
                        {
                            DebugLog("legnums " + rtr.legnum.ToString() + " and " + GS.QueuedRealTimeLegs[0].legnum.ToString() + " dont match");
                        }
                    }
                    else
                    {
                        DebugLog("leg mismatch " + rtr.legnum.ToString() + " vs " + LastLegNumSent.ToString());
                    }
                }
                else
                {
                    DebugLog("Error on ReceiveTripDataCompleted " + e.Error.Message);
                }
            }
            catch (Exception err)
            {
                DebugLog("ReceiveTripDataCompleted : " + err.Message);
            }
        }
        #endregion

        /// <summary>
        /// The instrument panel is shown only in Ready; every other status hides it and shows a
        /// coloured message.
        /// </summary>
        void watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            switch (e.Status)
            {
                case GeoPositionStatus.Disabled:
                    StatusTextBlock.Text = "location is unsupported on this device";
                    StatusTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                    InstrumentSP.Visibility = Visibility.Collapsed;
                    break;
                case GeoPositionStatus.Initializing:
                    StatusTextBlock.Text = "initializing location service";
                    StatusTextBlock.Foreground = new SolidColorBrush(Colors.White);
                    InstrumentSP.Visibility = Visibility.Collapsed;
                    break;
                case GeoPositionStatus.NoData:
                    StatusTextBlock.Text = "data unavailable";
                    StatusTextBlock.Foreground = new SolidColorBrush(Colors.Red);
                    InstrumentSP.Visibility = Visibility.Collapsed;
                    break;
                case GeoPositionStatus.Ready:
                    StatusTextBlock.Text = "receiving data";
                    StatusTextBlock.Foreground = new SolidColorBrush(Colors.Green);
                    InstrumentSP.Visibility = Visibility.Visible;
                    break;
                default:
                    break;
            }
        }


        #endregion

        #region pivot front screen

        void myPivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            GS.selectedPivotItem = myPivot.SelectedIndex;
        }

        #endregion

        #region Map Events

        private void ButtonZoomIn_Click(object sender, RoutedEventArgs e)
        {
            BingMap.ZoomLevel++;
        }

        private void ButtonZoomOut_Click(object sender, RoutedEventArgs e)
        {
            BingMap.ZoomLevel--;
        }

        /// <summary>
        /// Deleting the shown trip goes through the rwAreYouSure confirmation, and
        /// btnYesImSure_Click does the work.
        /// </summary>
        private void ButtonDelete_Click(object sender, RoutedEventArgs e)
        {
            rwAreYouSure.IsOpen = true;
        }

        private void ButtonSave_Click(object sender, RoutedEventArgs e)
        {
            rwSaveTrip.IsOpen = true;
        }

        /// <summary>
        /// Confirmed delete clears the map and the stored breadcrumbs, hides the trip buttons, and
        /// ends both recording and restored-trip display. After this, UpdateStatus recenters the
        /// map on the live position again.
        /// </summary>
        private void btnYesImSure_Click(object sender, RoutedEventArgs e)
        {
            removeAnyTripsFromMap();
            rwAreYouSure.IsOpen = false;
            ButtonSave.Visibility = Visibility.Collapsed;
            ButtonDelete.Visibility = Visibility.Collapsed;
            GS.MapShowingTrip = false;
            GS.AreWeTripMarked = false;
            btnMarkTrip.Content = "Record Trip";
        }

        /// <summary>
        /// Removes the "triplocker" key and empties GS.myTripLocker.BreadCrums in place, then takes
        /// both trails off the map. Trips saved under their own names are not touched.
        /// </summary>
        private void removeAnyTripsFromMap()
        {
            GS.settings.Remove("triplocker");
            GS.myTripLocker.BreadCrums.Clear();
            BingMap.Children.Remove(restTrail);
            if (bcTrail != null)
            {
                BingMap.Children.Remove(bcTrail);
            }
        }

        private void btnOops_Click(object sender, RoutedEventArgs e)
        {
            rwAreYouSure.IsOpen = false;
        }

        /// <summary>
        /// Turning real-time on is refused while a trip is recording, since btnMarkTrip_Click
        /// resets the leg counter and server records only at trip start. It also needs a stored
        /// email address. Otherwise rwRealTime asks for confirmation, and only btnRTYesImSure_Click
        /// persists true. Turning it off persists false at once.
        /// </summary>
        private void cbRealTime_Click(object sender, RoutedEventArgs e)
        {
            if (cbRealTime.IsChecked == true)
            {
                if (GS.AreWeTripMarked)
                {
                    ErrorText.Text = "RT must be checked before trip recording starts";
                    cbRealTime.IsChecked = false;
                    GS.RealTimeTracking = false;
                    GS.settings.Remove("RealTimeTracking");
                    GS.settings.Add("RealTimeTracking", GS.RealTimeTracking);
                    rwError.IsOpen = true;
                }
                else
                {
                    if (GS.userEmailaddress != "")
                        rwRealTime.IsOpen = true;
                    else
                    {
                        ErrorText.Text = "Need your email address for real time tracking";
                        cbRealTime.IsChecked = false;
                        rwError.IsOpen = true;
                    }
                }
            }
            else
            {
                cbRealTime.IsChecked = false;
                GS.RealTimeTracking = false;
                GS.settings.Remove("RealTimeTracking");
                GS.settings.Add("RealTimeTracking", GS.RealTimeTracking);
            }
        }

        /// <summary>
        /// Confirmation checks the box and stores RealTimeTracking as true, replacing any earlier
        /// value.
        /// </summary>
        private void btnRTYesImSure_Click(object sender, RoutedEventArgs e)
        {
            rwRealTime.IsOpen = false;
            cbRealTime.IsChecked = true;
            GS.RealTimeTracking = true;
            GS.settings.Remove("RealTimeTracking");
            GS.settings.Add("RealTimeTracking", GS.RealTimeTracking);
        }

        private void btnRTOops_Click(object sender, RoutedEventArgs e)
        {
            rwRealTime.IsOpen = false;
            cbRealTime.IsChecked = false;
        }

        /// <summary>
        /// Toggles on the button caption. Mark takes mmWatch's current position and stores it under
        /// "mark"; if Add throws, a retry message appears, yet the caption still flips to UnMark.
        /// UnMark clears both the point and the key.
        /// </summary>
        private void btnMark_Click(object sender, RoutedEventArgs e)
        {
            errorMsg.Text = "";
            if ((string)btnMark.Content == "Mark")
            {
                tbDistance.Text = "";
                GS.MarkPoint = mmWatch.Position.Location;
                try { GS.settings.Add("mark", GS.MarkPoint); }
                catch (Exception err)
                {
                    // try to recover from multiple mark
                    errorMsg.Text = "GPS reset - try again ";
                }
                btnMark.Content = "UnMark";
            }
            else 
            {
                GS.MarkPoint = null;
                tbDistance.Text = "";
                btnMark.Content = "Mark";
                try { GS.settings.Remove("mark"); }
                catch (Exception err)
                { errorMsg.Text = "GPS Error - try again"; }
            }
        }

        /// <summary>
        /// Shows the great-circle distance from the mark to mmWatch's current fix. Under a mile it
        /// shows yards or meters, so 0.5 miles reads 880.0 yards or 804.7 meters. From a mile up it
        /// shows miles or kilometers, so 2.3 miles reads 3.7 kilometers. A NaN from distance shows
        /// N/A.
        /// </summary>
        private void btnMeasure_Click(object sender, RoutedEventArgs e)
        {
            if (GS.MarkPoint != null)
            {
                GS.MeasurePoint = mmWatch.Position.Location;
                double distance1 = distance(GS.MarkPoint.Latitude, GS.MarkPoint.Longitude,
                                GS.MeasurePoint.Latitude, GS.MeasurePoint.Longitude, 'M');

                if (double.IsNaN(distance1)) { distance1 = 0.0; tbDistance.Text = "N/A"; }
                else if (distance1 < .00001) { tbDistance.Text = " 0 Yards"; }
                else if (distance1 < 1) 
                { 
                    if (GS.English) 
                        tbDistance.Text = (distance1 * 1760.0).ToString("0.0") + " yards"; 
                    else
                        tbDistance.Text = (distance1 * 1609.344).ToString("0.0") + " meters"; 
                }
                else
                {
                    if (GS.English)
                        tbDistance.Text = distance1.ToString("0.0") + " miles";
                    else
                        tbDistance.Text = (distance1 * 1.609344).ToString("0.0") + " kilometers";
                }
            }
            else
                tbDistance.Text = "mark first";
        }

        #endregion

        #region Trip button events

        /// <summary>
        /// Starting a trip requires lock permission; without it rwNeedLockPermission opens, and the
        /// button must be tapped again after granting. Starting clears old trails, draws a new blue
        /// polyline, empties TripLegs, replaces GS.myTripLocker and resets oldDirection. With
        /// real-time on, the leg counter and queue are reset and the service deletes earlier
        /// records for this address. Ending only opens the save dialog.
        /// </summary>
        private void btnMarkTrip_Click(object sender, RoutedEventArgs e)
        {
            if (GS.AreWeTripMarked == false)      // need to start trip
            {
                // put out error if not locked
                if (GS.runWhenPhoneLocked)
                {
                    removeAnyTripsFromMap();
                    GS.AreWeTripMarked = true;
                    // make trip line
                    bcTrail = new MapPolyline();
                    bcTrail.Stroke = new SolidColorBrush(Colors.Blue);
                    bcTrail.StrokeThickness = 7;
                    bcTrail.Opacity = 0.7;
                    bcTrail.Locations = new LocationCollection();
                    BingMap.Children.Add(bcTrail);
                    btnMarkTrip.Content = "End Trip Recording";
                    TripLegs.Clear();
                    GS.myTripLocker = new TripLocker();
                    oldDirection = "none";
                    ButtonDelete.Visibility = Visibility.Visible;
                    ButtonSave.Visibility = Visibility.Visible;
                    // clear real time legs also
                    if ((cbRealTime.IsChecked == true))
                    {
                        GS.RTLegCount = 0;
                        GS.QueuedRealTimeLegs.Clear();
                        WPService.DeleteRTRecsAsync(GS.userEmailaddress);
                    }
                }
                else
                {
                    rwNeedLockPermission.IsOpen = true;
                }
            }
            else       // need to end trip
            {
                rwSaveTrip.IsOpen = true;
            }
        }

        /// <summary>
        /// Sums the distances between consecutive breadcrumbs of the trip in progress and takes the
        /// elapsed time from the first timestamp to the last. For example, crumbs at 10:00, 10:20
        /// and 10:30 with legs of 5 and 3 miles give 8 miles over 30 minutes, which is 16 MPH.
        /// </summary>
        private void btnMeasureTrip_Click(object sender, RoutedEventArgs e)
        {
            if (GS.AreWeTripMarked)
            {
                bool first = true;
                TripLegModel OldTrip = new TripLegModel();

                initTripStats();
                foreach (TripLegModel newTrip in GS.myTripLocker.BreadCrums)
                {
                    if (first) { first = false; OldTrip = newTrip; beginTime = newTrip.TimeStamp; }
                    else
                    {
                        legcount++;
                        double dist = distance(OldTrip.Location.Latitude, OldTrip.Location.Longitude,
                            newTrip.Location.Latitude, newTrip.Location.Longitude, 'M');
                        totalDistance += dist;
                        endTime = newTrip.TimeStamp;
                        OldTrip = newTrip;
                    }
                }
                tripTime = endTime.Subtract(beginTime);
                string displayTime = "hmm"; double speed = 0.0;
                double hrstfromstart = ComputeTripStats(tripTime, totalDistance, out displayTime, out speed);
                ShowStats(displayTime, totalDistance, speed, "Current Trip");
            }
            else 
            {
                ErrorText.Text = "Mark First";
                rwError.IsOpen = true;
            }
        }

        private void btnCloserwTripStats_Click(object sender, RoutedEventArgs e)
        {
            rwTripStats.IsOpen = false;
        }

        #region general long list functions
        /// <summary>
        /// Removes the selected trip's stored locker and its list entry, then rewrites "triplist"
        /// without tripName. When that leaves the list empty, the key is dropped entirely, so
        /// loadTripList later finds no list. Returns "" on success, or a message when the list
        /// cannot be read.
        /// </summary>
        private string deleteTrip(string tripName)
        {
            GS.settings.Remove(lbTrips.SelectedItem.ToString());
            lbTrips.Items.Remove(lbTrips.SelectedItem);
            List<string> triplist = new List<string>();
            if (!GS.settings.TryGetValue<List<string>>("triplist", out triplist)) return "Can't get triplist";
            triplist.Remove(tripName);
            GS.settings.Remove("triplist");
            if (triplist.Count > 0)
                GS.settings.Add("triplist", triplist);
            return ("");
        }

        /// <summary>
        /// Refills lbTrips from "triplist" in stored order. With no key, the box stays empty and a
        /// message is returned. txtNoTrips is hidden only when at least one trip is listed.
        /// </summary>
        private string loadTripList()
        {
            List<string> triplist = new List<string>();
            int cnt = 0;
            lbTrips.Items.Clear();
            if (!GS.settings.TryGetValue<List<string>>("triplist", out triplist)) return "Can't get triplist";
            foreach (string tr in triplist)
            {
                cnt++;
                lbTrips.Items.Add(tr);
            }
            if (cnt > 0) { txtNoTrips.Visibility = Visibility.Collapsed; }
            return ("");
        }
        #endregion

        /// <summary>
        /// An empty name defaults to the current short date and time. If storeTripLocker returns an
        /// error, such as a duplicate name, the save dialog stays open behind the error message. On
        /// success, recording stops, the map is cleared and real-time is unchecked.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (txtTripName.Text.Trim() == "") // if no name give a default
                txtTripName.Text = System.DateTime.Now.ToShortDateString() + " " + System.DateTime.Now.ToShortTimeString();

            string stored = storeTripLocker(txtTripName.Text, GS.myTripLocker);
            if (stored != "") { ErrorText.Text = stored; rwError.IsOpen = true; return; }
            GS.myTripLocker = new TripLocker();
            GS.AreWeTripMarked = false;
            btnMarkTrip.Content = "Record Trip";
            txtTripName.Text = "";
            removeAnyTripsFromMap();
            cbRealTime.IsChecked = false;
            rwSaveTrip.IsOpen = false;
        }


        /// <summary>
        /// Ends recording without storing anything; removeAnyTripsFromMap discards the breadcrumbs.
        /// </summary>
        private void btnDontSave_Click(object sender, RoutedEventArgs e)
        {
            rwSaveTrip.IsOpen = false;
            GS.AreWeTripMarked = false;
            btnMarkTrip.Content = "Record Trip";
            txtTripName.Text = "";
            removeAnyTripsFromMap();
        }

        private void TrashTripBeingRecorded() { }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            rwSaveTrip.IsOpen = false;
        }

        /// <summary>
        /// Sends a saved trip to the service, which needs a selected trip and an available network.
        /// Each stored TripLegModel is copied field by field into a TripLegModel_s, with speed
        /// taken from its location. ComputeAllTripStats supplies three summary strings, which are
        /// sent along with the address and trip name. The busy window stays open until
        /// WPService_ProcessTripLockerCompleted closes it.
        /// </summary>
        private void btnSendKML_Click_1(object sender, RoutedEventArgs e)
        {
            if (lbTrips.SelectedIndex < 0) { ErrorText.Text = "A trip must be selected"; rwError.IsOpen = true; return; }
            rwBusy.IsOpen = true;
            biBusy.Visibility = System.Windows.Visibility.Visible;
            biBusy.Content = "Sending Trip Data";
            biBusy.IsRunning = true;

            if (!NetworkInterface.GetIsNetworkAvailable())
            {
                ErrorText.Text = "no network connection - try later";
                rwBusy.IsOpen = false;
                biBusy.Visibility = System.Windows.Visibility.Collapsed;
                biBusy.IsRunning = false;
                rwError.IsOpen = true;
                return;
            }

            string whichOne = lbTrips.SelectedItem.ToString();
            string firstAndLast = string.Empty; string starttime = string.Empty; string distance = string.Empty;
            TripLocker t = new TripLocker();
            if (!GS.settings.TryGetValue<TripLocker>(whichOne, out t))
                return;

            // translate suitable for server
            GeoWatcher.WPSvc.TripLocker_s svrTrip = new TripLocker_s();
            svrTrip.BreadCrums = new ObservableCollection<GeoWatcher.WPSvc.TripLegModel_s>();
            int thisLeg = 0;
            foreach (TripLegModel tlm in t.BreadCrums)
            {
                thisLeg++;
                GeoWatcher.WPSvc.TripLegModel_s svrLeg = new GeoWatcher.WPSvc.TripLegModel_s();
                svrLeg.altitude = tlm.Location.Altitude;
                svrLeg.latitude = tlm.Location.Latitude;
                svrLeg.longitude = tlm.Location.Longitude;
                svrLeg.TimeStamp = tlm.TimeStamp;
                svrLeg.ourDirection = tlm.ourDirection;
                svrLeg.speed = tlm.Location.Speed;
                svrTrip.BreadCrums.Add(svrLeg);
            }
            ComputeAllTripStats(t, out firstAndLast, out starttime, out distance);
            try
            {
                WPService.ProcessTripLockerAsync(GS.userEmailaddress, svrTrip, firstAndLast, starttime, distance, whichOne);
                rwBusy.IsOpen = true;
                biBusy.IsRunning = true;
            }
            catch (Exception err)
            {
                ErrorText.Text = "ProcessTripLockerAsync: " + err.Message;
                rwError.IsOpen = true;
            }
        }

        /// <summary>
        /// Closes the busy window whatever the outcome. An empty result string means success; any
        /// other text is the service's own message and is shown as it is.
        /// </summary>
        void WPService_ProcessTripLockerCompleted(object sender, ProcessTripLockerCompletedEventArgs e)
        {
            try
            {
                biBusy.IsRunning = false;
                rwBusy.IsOpen = false;
                biBusy.Visibility = System.Windows.Visibility.Collapsed;
                if (e.Error != null)
                {
                    ErrorText.Text = "Send Failed - Try later";
                    rwError.IsOpen = true;
                    return;
                }
                string result = e.Result;
                if (result == "")
                {
                    ErrorText.Text = "Trip Sent!!";
                }
                else
                {
                    ErrorText.Text = result;
                }
                rwError.IsOpen = true;
            }
            catch (Exception err)
            {
                DebugLog("ProcessTripLockerCompleted : " + err.Message);
            }
        }

        #endregion

        #region Trip List Buttons

        /// <summary>
        /// Loads a saved trip onto the map as a brown line and into GS.myTripLocker, then opens the
        /// stats window. It is refused while a trip is recording, because it replaces
        /// GS.myTripLocker.
        /// </summary>
        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            // cant restore while recording a new trip
            if (lbTrips.SelectedIndex < 0)
            { ErrorText.Text = "A trip must be selected"; rwError.IsOpen = true; return; }

            if (GS.AreWeTripMarked)
            { ErrorText.Text = "Can't restore a previous trip while recording a new trip"; rwError.IsOpen = true; return; }

            // restore trip from saved file
            string whichOne = lbTrips.SelectedItem.ToString();
            TripLocker t = new TripLocker();
            if (!GS.settings.TryGetValue<TripLocker>(whichOne, out t))
                return;

            // remove any current trip legs
            BingMap.Children.Remove(restTrail);

            restTrail = new MapPolyline();
            restTrail.Stroke = new SolidColorBrush(Colors.Brown);
            restTrail.StrokeThickness = 6;
            restTrail.Opacity = 0.7;
            restTrail.Locations = new LocationCollection();
            BingMap.Children.Add(restTrail);
            bool first = true;
            TripLegModel OldTrip = new TripLegModel(), newTrip = new TripLegModel();

            initTripStats();
            GS.myTripLocker = new TripLocker();
            foreach (TripLegModel newTrip2 in t.BreadCrums)
            {
                // The first crumb sets beginTime and the map center. Each later crumb adds its
                // distance from the previous crumb, which is tracked in newTrip, and moves endTime
                // forward.
                if (first) { first = false; OldTrip = newTrip2; beginTime = newTrip2.TimeStamp; newTrip = newTrip2; }
                else
                {
                    legcount++;
                    double dist = distance(newTrip.Location.Latitude, newTrip.Location.Longitude,
                        newTrip2.Location.Latitude, newTrip2.Location.Longitude, 'M');
                    totalDistance += dist;
                    endTime = newTrip2.TimeStamp;
                    newTrip = newTrip2;
                }
                restTrail.Locations.Add(newTrip2.Location);
                GS.myTripLocker.BreadCrums.Add(newTrip2);
            }
            ButtonDelete.Visibility = Visibility.Visible;
            ButtonSave.Visibility = Visibility.Visible;
            // Setting GS.MapShowingTrip stops UpdateStatus from recentering, so the map stays on
            // the restored trip at zoom 18 on the second pivot.
            BingMap.Center = OldTrip.Location;
            BingMap.ZoomLevel = 18.0;
            myPivot.SelectedIndex = 1;
            GS.MapShowingTrip = true;
            tripTime = endTime.Subtract(beginTime);

            string displayTime = "hmm"; double speed = 0.0;
            double hrstfromstart = ComputeTripStats(tripTime, totalDistance, out displayTime, out speed);
            ShowStats(displayTime, totalDistance, speed, whichOne);

        }
        /// <summary>
        /// Fills the stats window from miles and MPH, converting by 1.609344 for metric. For
        /// example, 8 miles at 16 MPH reads 12.9 Kilometers and 25.7 KPH. English distance shows
        /// two decimals and metric shows one.
        /// </summary>
        private void ShowStats(string displayTime, double totalDistance, double speed, string tripName)
        {
            txtTime.Text = displayTime;
            txtTripName2.Text = tripName;
            if (GS.English)
            {
                txtAvgSpeed.Text = speed.ToString("0.0") + " MPH";
                txtDistance.Text = totalDistance.ToString("0.00") + " Miles";
            }
            else
            {
                double speed1 = speed * 1.609344;
                txtAvgSpeed.Text = speed1.ToString("0.0") + " KPH";
                double dist1 = totalDistance * 1.609344;
                txtDistance.Text = dist1.ToString("0.0") + " Kilometers";
            }
            rwTripStats.IsOpen = true;
        }

        private void btnDeleteTrip_Click(object sender, RoutedEventArgs e)
        {
            if (lbTrips.SelectedIndex < 0) { ErrorText.Text = "A trip must be selected"; rwError.IsOpen = true; return; }

            rwAreYouSure2.IsOpen = true;
        }

        private void lbTrips_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Deletes only while a row is still selected, then closes the confirmation.
        /// </summary>
        private void btnYesImSure2_Click(object sender, RoutedEventArgs e)
        {
            if (lbTrips.SelectedIndex > -1)
            {
                lbTrips.SelectedItem.ToString();
                deleteTrip(lbTrips.SelectedItem.ToString());
     
            }
            rwAreYouSure2.IsOpen = false;
        }

        private void btnOops2_Click(object sender, RoutedEventArgs e)
        {
            rwAreYouSure2.IsOpen = false;
        }

        #endregion

        #region misc. functions

        // Check to see if the exception was logged.
        private void CheckForPreviousException()
        {
            // Reads LittleWatson.txt from isolated storage, deletes it, and mails its text through
            // the service. Errors are swallowed, and the finally block deletes the file again, so
            // a log that failed to read is gone by the next load.
            try
            {
                // Load the exception.
                string contents = null;
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if (store.FileExists("LittleWatson.txt"))
                    {
                        using (TextReader reader = new StreamReader(new IsolatedStorageFileStream("LittleWatson.txt",
                            FileMode.Open, FileAccess.Read, FileShare.None, store)))
                        {
                            contents = reader.ReadToEnd();
                        }

                        // Now that it's been loaded, delete the exception file.
                        SafeDeleteFile(store);
                    }
                }

                // If there was an exception, send it to the developer.
                if (contents != null)
                {
                    WPService.SendEmailAsync("crash@tripsupport.example", "developer@tripsupport.example", "myTripTracker Crash", contents);
                }
            }
            catch (Exception)
            {
                // Just ignore any errors here, this is just the exception handler.
            }
            finally
            {
                // Safe delete.
                SafeDeleteFile(IsolatedStorageFile.GetUserStoreForApplication());
            }
        }

        // Delete the file that contains an exception if we had one.
        private void SafeDeleteFile(IsolatedStorageFile store)
        {
            try
            {
                store.DeleteFile("LittleWatson.txt");
            }
            catch (Exception)
            {
                // Just ignore any errors here, this is just the exception handler.
            }
        }

        /// <summary>
        /// Builds summary strings for a saved trip, using the same pairwise distance sum as
        /// btnMeasureTrip_Click and formatting in the current units. The stats are recomputed after
        /// each crumb, so the outputs reflect the whole list when the loop ends. An empty list
        /// leaves all three strings empty. It also overwrites the shared totalDistance, beginTime
        /// and endTime fields.
        /// </summary>
        private void ComputeAllTripStats(TripLocker tlock, out string tripDistance, out string displayTime, out string speed)
        { 
            speed = ""; displayTime = "";  tripDistance = "";
            bool first = true;
            TripLegModel OldTrip = new TripLegModel();

            initTripStats();
            foreach (TripLegModel newTrip in tlock.BreadCrums)
            {
                if (first) { first = false; OldTrip = newTrip; beginTime = newTrip.TimeStamp; }
                else
                {
                    double dist = distance(OldTrip.Location.Latitude, OldTrip.Location.Longitude,
                        newTrip.Location.Latitude, newTrip.Location.Longitude, 'M');
                    totalDistance += dist;
                    endTime = newTrip.TimeStamp;
                    OldTrip = newTrip;
                }
                tripTime = endTime.Subtract(beginTime);
                double speedIn;
                double hrstfromstart = ComputeTripStats(tripTime, totalDistance, out displayTime, out speedIn);
                if (GS.English)
                {
                    speed = speedIn.ToString("0.0") + " MPH";
                    tripDistance = totalDistance.ToString("0.00") + " Miles";
                }
                else
                {
                    double speed1 = speedIn * 1.609344;
                    speed = speed1.ToString("0.0") + " KPH";
                    double dist1 = totalDistance * 1.609344;
                    tripDistance = dist1.ToString("0.0") + " Kilometers";
                }
            }
        }

        /// <summary>
        /// Turns the span's hour, minute and second parts into decimal hours and divides distance
        /// by that figure. For example, 1 h 30 min 0 s is 1.5 hours, and 45 miles gives 30. The
        /// text omits hours when they are zero, giving "30 min, 0 sec". The decimal hours are
        /// returned.
        /// </summary>
        private double ComputeTripStats(TimeSpan ts, double distance, out string DisplayTime, out double speed)
        {
            double hrs = ts.Hours;
            double mins = ts.Minutes;
            double min2hr = mins / 60.0;
            double secs = ts.Seconds;
            double sec2hrs = secs / 60.0 / 60.0;
          
            double hrstfromstart = hrs + min2hr + sec2hrs;

            StringBuilder sb = new StringBuilder();
            if (hrs > 0) sb.Append(hrs.ToString("0.") + " hours, ");
            sb.Append(mins.ToString("0.") + " min, ");
            sb.Append(secs.ToString("0.") + " sec");
            DisplayTime = sb.ToString();

            // calculate average speed                                                      
            speed = distance / hrstfromstart;

            return hrstfromstart;
         }

        private XDocument CreateKML(TripLocker triplocker)
        {
            XDocument returnData = new XDocument();
            return returnData;
        }

        #endregion

        #region storage

        /// <summary>
        /// Stores the locker under lockerName and appends the name to "triplist", creating the list
        /// if it is absent. Returns "" on success, "Duplicate Name" when the key already exists, or
        /// a message when reading or writing the list fails. On success, the live trail points are
        /// cleared and the name is added to lbTrips.
        /// </summary>
        private string storeTripLocker(string lockerName, TripLocker triplocker)
        {
            if (!GS.settings.Contains(lockerName))
            {
                try
                {
                    if (GS.settings.Contains("triplist"))
                    {
                        List<string> triplist = new List<string>();
                        if (!GS.settings.TryGetValue<List<string>>("triplist", out triplist)) return "Can't get triplist";
                        triplist.Add(lockerName);
                        GS.settings.Remove("triplist");
                        GS.settings.Add("triplist", triplist);
                        GS.settings.Add(lockerName, triplocker);
                    }
                    else
                    {
                        List<string> triplist = new List<string>();
                        triplist.Add(lockerName);
                        GS.settings.Add("triplist", triplist);
                        GS.settings.Add(lockerName, triplocker);
                    }
                    if (bcTrail != null)
                    {
                        bcTrail.Locations.Clear();
                    }
                    lbTrips.Items.Add(lockerName);
                    txtNoTrips.Text = "";
                    return "";
                }
                catch (Exception err)
                {
                    return "exception updating triplist";
                }
            }
            else
                return "Duplicate Name";
        }

        #endregion

        #region adjust for theme black or white

        /// <summary>
        /// Reads the platform's PhoneDarkThemeVisibility resource. Visible means the dark theme, so
        /// the bordered elements get white borders; otherwise they get black ones.
        /// </summary>
        private void adjustForTheme()
        {
            bool result;
            result = (Visibility)Application.Current.Resources["PhoneDarkThemeVisibility"] ==
                Visibility.Visible ? true : false;
            if (result)
            {
                ThemeVar01.BorderBrush = new SolidColorBrush(Colors.White);
                ThemeVar02.BorderBrush = new SolidColorBrush(Colors.White);
                ThemeVar03.BorderBrush = new SolidColorBrush(Colors.White);
                ThemeVar04.BorderBrush = new SolidColorBrush(Colors.White);
                ThemeVar05.BorderBrush = new SolidColorBrush(Colors.White);
                ThemeVar06.BorderBrush = new SolidColorBrush(Colors.White);
                ThemeVar07.BorderBrush = new SolidColorBrush(Colors.White);
                ThemeVar08.BorderBrush = new SolidColorBrush(Colors.White);
                ThemeVar09.BorderBrush = new SolidColorBrush(Colors.White);
            }
            else
            {
                ThemeVar01.BorderBrush = new SolidColorBrush(Colors.Black);
                ThemeVar02.BorderBrush = new SolidColorBrush(Colors.Black);
                ThemeVar03.BorderBrush = new SolidColorBrush(Colors.Black);
                ThemeVar04.BorderBrush = new SolidColorBrush(Colors.Black);
                ThemeVar05.BorderBrush = new SolidColorBrush(Colors.Black);
                ThemeVar06.BorderBrush = new SolidColorBrush(Colors.Black);
                ThemeVar07.BorderBrush = new SolidColorBrush(Colors.Black);
                ThemeVar08.BorderBrush = new SolidColorBrush(Colors.Black);
                ThemeVar09.BorderBrush = new SolidColorBrush(Colors.Black);
            }

        }

        #endregion

        #region trial version

        /// <summary>
        /// Counts trial page loads in "trialtimes", starting at 1 when the key is absent. Past 10,
        /// for example on the 11th load, the pivot jumps to index 5, the first five pivot items
        /// shrink to width 1, and the expired about text replaces the normal text.
        /// </summary>
        private void enableTrialVersion()
        {
            txtTrial.Visibility = Visibility.Visible;
            if (GS.settings.TryGetValue<int>("trialtimes", out GS.TrialTimes))
            {
                GS.TrialTimes++;
                GS.settings.Remove("trialtimes");
                GS.settings.Add("trialtimes", GS.TrialTimes);
            }
            else
            {
                GS.settings.Remove("trialtimes");
                GS.TrialTimes = 1;
                GS.settings.Add("trialtimes", GS.TrialTimes);
            }

            txtTrial.Text = "Trial Run " + GS.TrialTimes.ToString() + " of 10";

            if (GS.TrialTimes > 10)
            {
                myPivot.SelectedIndex = 5;
                PivotItem gps = (PivotItem)myPivot.Items[0];
                gps.Width = 1;
                PivotItem map = (PivotItem)myPivot.Items[1];
                map.Width = 1;
                PivotItem record = (PivotItem)myPivot.Items[2];
                record.Width = 1;
                PivotItem trial = (PivotItem)myPivot.Items[3];
                trial.Width = 1;
                PivotItem settings = (PivotItem)myPivot.Items[4];
                settings.Width = 1;

                txtNormalAbout.Visibility = Visibility.Collapsed;
                txtExpiredAbout1.Visibility = Visibility.Visible;
                txtExpiredAbout2.Visibility = Visibility.Visible;
            }
        }

        #endregion

        #region util

        /// <summary>
        /// Resets the shared stats fields before each new summation.
        /// </summary>
        private void initTripStats()
        {
            avspeed = 0.0;
            totalDistance = 0.0;
            beginTime = DateTimeOffset.MinValue;
            endTime = DateTimeOffset.MinValue;
            legcount = 0;
        }

        /// <summary>
        /// Refreshes the instrument pivot from one fix. Unless a restored trip is shown, the pin
        /// and the map center follow the fix. Speed in m/s is converted to MPH with 2.2369363 and
        /// picks the watcher's movement threshold in meters; for example, 10 m/s is 22.4 MPH, which
        /// is under 30, so the threshold is 100. NaN fields read N/A.
        /// </summary>
        private void UpdateStatus(TripLegModel myLeg)
        {
            if (blinkbool == false)
            { blinkbool = true; blink.Fill = new SolidColorBrush(Colors.Red); }
            else
            { blinkbool = false; blink.Fill = new SolidColorBrush(Colors.Black); }
            // using main screen
            if (GS.MapShowingTrip == false)
            {
                Pin.Location = new GeoCoordinate(myLeg.Location.Latitude, myLeg.Location.Longitude);
                BingMap.Center = new GeoCoordinate(myLeg.Location.Latitude, myLeg.Location.Longitude);
            }

            // turn arrow to direction traveling
            if (!Double.IsNaN(myLeg.Location.Course))
            {
                // The arrow transform is looked up once: the first Grid in Pin's visual tree,
                // searched depth first. If that Grid has no RotateTransform, the search repeats on
                // later fixes.
                if (_transform == null)
                {
                    foreach (DependencyObject visual in GetVisualElements(Pin))
                    {
                        if (visual is Grid)
                        {
                            _transform = (visual as Grid).RenderTransform as RotateTransform;
                            break;
                        }
                    }
                }

                if (_transform != null)
                {
                    _transform.Angle = myLeg.Location.Course;
                }
            }

            if (!Double.IsNaN(myLeg.Location.Speed))
            {
                spCompass.Visibility = Visibility.Visible;
                txtNoMove.Visibility = Visibility.Collapsed;
                double speedtomph = myLeg.Location.Speed * 2.2369363;
                #region adjust movementthreshold
                // Thresholds rise with speed, from 5 m below 7 MPH to 9000 m at 400 MPH and above,
                // so faster travel produces fewer position events per distance covered.
                if (speedtomph < 7)
                    watcher.MovementThreshold = 5;
                else if (speedtomph < 15)
                    watcher.MovementThreshold = 20;
                else if (speedtomph < 30)
                    watcher.MovementThreshold = 100;
                else if (speedtomph < 50)
                    watcher.MovementThreshold = 400;
                else if (speedtomph < 100)
                    watcher.MovementThreshold = 800;
                else if (speedtomph < 120)
                    watcher.MovementThreshold = 1200;
                else if (speedtomph < 200)
                    watcher.MovementThreshold = 2400;
                else if (speedtomph < 400)
                    watcher.MovementThreshold = 4800;
                else
                    watcher.MovementThreshold = 9000;
                MT.Text = "MT= " + watcher.MovementThreshold.ToString();
                #endregion
                #region update screen with metric or english
                if (GS.English)
                {
                    txtSpeed.Text = (speedtomph).ToString("0.");
                    txtKPHMPH.Text = "MPH";
                    indicator1.Value = speedtomph;
                }
                else
                {
                    double speedtokph = speedtomph * 1.609344;
                    txtSpeed.Text = speedtokph.ToString("0.");
                    txtKPHMPH.Text = "KPH";
                    indicator1.Value = speedtokph;
                }
                #endregion
            }
            else
            {
                txtSpeed.Text = "0";
                spCompass.Visibility = Visibility.Collapsed;
                txtNoMove.Visibility = Visibility.Visible;
            }

            #region Lat/Long (degrees or decimal)

            if (!Double.IsNaN(myLeg.Location.Latitude))
            {
                // When GS.Degrees is set, shows the truncated integer degrees, minutes and
                // seconds; otherwise it shows the raw decimal value.
                ConvertDecimalToDegMinSec(myLeg.Location.Latitude, out deg, out min, out sec);
                if (GS.Degrees)
                {
                    txtLatitude.Text = deg.ToString() + degree + min.ToString() + '"' + sec.ToString() + "'";
                }
                else
                {
                    txtLatitude.Text = myLeg.Location.Latitude.ToString();
                }
            }
            else
            {
                txtLatitude.Text = "N/A";
            }

            if (!Double.IsNaN(myLeg.Location.Longitude))
            {
                ConvertDecimalToDegMinSec(myLeg.Location.Longitude, out deg, out min, out sec);
                if (GS.Degrees)
                {
                    txtLongitude.Text = deg.ToString() + degree + min.ToString() + '"' + sec.ToString() + "'";
                }
                else
                {
                    txtLongitude.Text = myLeg.Location.Longitude.ToString();
                }
            }
            else
            {
                txtLongitude.Text = "N/A";
            }
            #endregion

            #region Alt, Accuracy update

            if (!Double.IsNaN(myLeg.Location.Altitude))
            {
                // Feet come from meters times 3.2808399, so 100 m reads 328.1 feet. Metric shows
                // the meters directly.
                double alt = (int)myLeg.Location.Altitude * 3.28083990;
                if (GS.English)
                { txtAltitude.Text = alt.ToString("0.0") + " feet"; }
                else
                { txtAltitude.Text = myLeg.Location.Altitude.ToString("0.0") + " meters"; }

            }
            else
            {
                txtAltitude.Text = "N/A";
            }

            // Accuracy reads as horizontal X vertical in one unit. For English it is converted
            // from meters to yards by 1.0936133, so 10 m and 15 m give "10.9 X 16.4 yards".
            string accuracy = string.Empty;

            if (!Double.IsNaN(myLeg.Location.HorizontalAccuracy))
            {
                if (GS.English)
                {
                    double hr = myLeg.Location.HorizontalAccuracy * 1.0936133;
                    accuracy = hr.ToString("0.0");
                }
                else
                {
                    double hr2 = myLeg.Location.HorizontalAccuracy;
                    accuracy = hr2.ToString("0.0");
                }
            }
            else { accuracy = "N/A"; }
            accuracy = accuracy + " X ";
            if (!Double.IsNaN(myLeg.Location.VerticalAccuracy))
            {
                if (GS.English)
                {
                    double hr = myLeg.Location.VerticalAccuracy * 1.0936133;
                    accuracy = accuracy + hr.ToString("0.0");
                }
                else
                {
                    accuracy = accuracy + myLeg.Location.VerticalAccuracy.ToString("0.0");
                }
            }
            else { accuracy = accuracy + "N/A"; }
            if (GS.English)
            { accuracy = accuracy + " yards"; }
            else
            { accuracy = accuracy + " meters"; }
            txtAccuracy.Text = accuracy;
            #endregion
        }

        /// <summary>
        /// Rotate animation
        /// </summary>
        private void Rotate(int angle, RotateTransform rotate)
        {
            // Animates the given transform from its current angle, rounded to an int, to the new
            // course over 200 ms. Each call creates a new storyboard.
            Storyboard s = new Storyboard();
            DoubleAnimation da = new DoubleAnimation();

            da.Duration = new TimeSpan(0, 0, 0, 0, 200);

            da.From = Convert.ToInt32(rotate.Angle);
            da.To = angle;

            Storyboard.SetTarget(da, rotate);
            Storyboard.SetTargetProperty(da, new PropertyPath("(RotateTransform.Angle)"));

            s.Children.Add(da);
            s.Begin();
        }

        /// <summary>
        /// Creates dirName in isolated storage when the name is non-empty and the directory is
        /// absent. Returns "" on success or the exception message.
        /// </summary>
        private string CreateISDirectory(string dirName)
        {
            try
            {
                // Create a new directory for localized files.
                IsolatedStorageFile isoFile = IsolatedStorageFile.GetUserStoreForApplication();
                if (!string.IsNullOrEmpty(dirName) && !isoFile.DirectoryExists(dirName))
                {
                    // Create a new directory in the root of the isolate storage.
                    isoFile.CreateDirectory(dirName);
                }
                return "";
            }
            catch (Exception exc) { return exc.Message; }
        }


        /// <summary>
        /// latlon to miles
        /// </summary>
        private double distance(double lat1, double lon1, double lat2, double lon2, char unit)
        {
            // Uses the spherical law of cosines to get the central angle between the points in
            // degrees. That angle times 60 gives nautical miles, and times 1.1515 gives statute
            // miles. 'K' converts to kilometers, 'N' to nautical miles, and any other unit, such
            // as 'M', stays in miles. One degree of latitude apart on one meridian gives 69.09
            // miles. Math.Acos returns NaN if rounding pushes its argument above 1.
            double theta = lon1 - lon2;
            double dist = Math.Sin(deg2rad(lat1)) * Math.Sin(deg2rad(lat2)) + Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) * Math.Cos(deg2rad(theta));
            dist = Math.Acos(dist);
            dist = rad2deg(dist);

            dist = dist * 60 * 1.1515;
            if (unit == 'K')
            { dist = dist * 1.609344; }
            else if (unit == 'N')
            { dist = dist * 0.8684; }
            return (dist);
        }

        private double deg2rad(double deg)
        {
            return (deg * Math.PI / 180.0);
        }

        private double rad2deg(double rad)
        {
            return (rad / Math.PI * 180.0);
        }

        /// <summary>
        /// Lazily yields every descendant of root depth first, each child before its own children.
        /// </summary>
        IEnumerable<DependencyObject> GetVisualElements(DependencyObject root)
        {
            int count = VisualTreeHelper.GetChildrenCount(root);
            for (int i = 0; i < count; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(root, i);
                yield return child;

                foreach (DependencyObject descendant in GetVisualElements(child))
                {
                    yield return descendant;
                }
            }
        }

        /// <summary>
        /// Splits decimal degrees into truncated parts and returns the leftover fraction of a
        /// second. deg keeps the sign, while minutes and seconds come from the absolute remainder.
        /// For example, 48.858447 gives 48, 51 and 30, and -2.5 gives -2, 30 and 0.
        /// </summary>
        private static double ConvertDecimalToDegMinSec(double value, out int deg, out int min, out int sec)
        {
            deg = (int)value;
            value = Math.Abs(value - deg);

            min = (int)(value * 60);
            value -= min / 60.0;

            sec = (int)(value * 3600);
            value -= sec / 3600.0;
            return value;
        }

        #endregion

        #region Email

        /// <summary>
        /// Opting in needs a stored address; the choice is persisted and enables btnSendKML.
        /// Turning it off persists false but leaves btnSendKML as it is.
        /// </summary>
        private void tsEmailHome_Click(object sender, RoutedEventArgs e)
        {
            if (tsEmailHome.IsChecked == true)
            {
                if (GS.userEmailaddress != "")
                {
                    tsEmailHome.Content = "On";
                    GS.settings.Remove("emailhomeok");
                    GS.emailHomeOK = true;
                    GS.settings.Add("emailhomeok", GS.emailHomeOK);
                    btnSendKML.IsEnabled = true;
                }
                else
                {
                    tsEmailHome.IsChecked = false;
                    ErrorText.Text = "Must enter email address before turning this feature on";
                    rwError.IsOpen = true;
                }
            }
            else
            {
                tsEmailHome.Content = "Off";
                GS.settings.Remove("emailhomeok");
                GS.emailHomeOK = false;
                GS.settings.Add("emailhomeok", GS.emailHomeOK);
            }
        }

        /// <summary>
        /// On Enter, the word "remove" clears the stored address and turns email-home off.
        /// Otherwise, text matching the address pattern is stored exactly as typed, and anything
        /// else shows an error.
        /// </summary>
        private void txtEmailAddress_KeyDown(object sender, KeyEventArgs e)
        {
            if (Key.Enter == e.Key)
            {
                if (txtEmailAddress.Text.Trim().ToLower() == "remove")
                {
                    GS.settings.Remove("useremailaddress");
                    GS.userEmailaddress = "";
                    GS.settings.Remove("emailhomeok");
                    GS.emailHomeOK = false;
                    GS.settings.Add("emailhomeok", GS.emailHomeOK);
                    tsEmailHome.IsChecked = false;
                }
                else
                {
                    System.Text.RegularExpressions.Regex r = new System.Text.RegularExpressions.Regex(
                                                        @"\w+([-+.]\w+)*@\w+([-.]\w+)*\.\w+([-.]\w+)*");
                    if (r.IsMatch(txtEmailAddress.Text))
                    {
                        GS.settings.Remove("useremailaddress");
                        GS.userEmailaddress = txtEmailAddress.Text;
                        GS.settings.Add("useremailaddress", GS.userEmailaddress);
                    }
                    else
                    {
                        ErrorText.Text = "invalid email address";
                        rwError.IsOpen = true;
                    }
                }
            }
        }

        #endregion

        #region settings buttons
        private void btnSeePolich_Click(object sender, RoutedEventArgs e)
        {
            rwSettingsHelp.IsOpen = true;
        }

        /// <summary>
        /// Each unit and format button stores its flag immediately. UpdateStatus and the stats
        /// windows read GS.English and GS.Degrees the next time they run.
        /// </summary>
        private void btnEnglish_Click(object sender, RoutedEventArgs e)
        {
            GS.English = true;
            GS.settings.Remove("english");
            GS.settings.Add("english", GS.English);
        }

        private void btnMetric_Click(object sender, RoutedEventArgs e)
        {
            GS.English = false;
            GS.settings.Remove("english");
            GS.settings.Add("english", GS.English);
        }

        private void btnDegrees_Click(object sender, RoutedEventArgs e)
        {
            GS.Degrees = true;
            GS.settings.Remove("degrees");
            GS.settings.Add("degrees", GS.Degrees);
        }

        private void btnDecimal_Click(object sender, RoutedEventArgs e)
        {
            GS.Degrees = false;
            GS.settings.Remove("degrees");
            GS.settings.Add("degrees", GS.Degrees);
        }

		/// <summary>
		/// Persists the lock-screen permission that btnMarkTrip_Click requires before it starts
		/// recording.
		/// </summary>
		private void cbNoDisable_Click(object sender, RoutedEventArgs e)
		{
            if (cbNoDisable.IsChecked == true)
            {
                GS.settings.Remove("lockedpermission");
                GS.runWhenPhoneLocked = true;
                GS.settings.Add("lockedpermission", GS.runWhenPhoneLocked);
            }
            else
            {
                GS.settings.Remove("lockedpermission");
                GS.runWhenPhoneLocked = false;
                GS.settings.Add("lockedpermission", GS.runWhenPhoneLocked);
            }
		}
		/// <summary>
		/// Granting permission from rwNeedLockPermission stores it but does not start recording;
		/// the trip button must be tapped again.
		/// </summary>
		private void btnGotLockOK_Click(object sender, RoutedEventArgs e)
		{
            rwNeedLockPermission.IsOpen = false;
            GS.settings.Remove("lockedpermission");
            GS.runWhenPhoneLocked = true;
            GS.settings.Add("lockedpermission", GS.runWhenPhoneLocked);
		}

		private void btnNoLockOK_Click(object sender, RoutedEventArgs e)
		{
            rwNeedLockPermission.IsOpen = false;
            GS.settings.Remove("lockedpermission");
            GS.runWhenPhoneLocked = false;
            GS.settings.Add("lockedpermission", GS.runWhenPhoneLocked);
		}
        #endregion 

        #region page nav and debug log
		protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
		{
		}

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }

		/// <summary>
		/// Sends msg, prefixed with the user's address, through the service's email call. Nothing
		/// is reported back to the page.
		/// </summary>
		private void DebugLog(string msg)
		{
            WPService.SendEmailAsync("debuglog@tripsupport.example", "developer@tripsupport.example", "DebugLog", GS.userEmailaddress + "  " + msg);
		}
        #endregion

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the help window for the pivot being shown; indexes outside 0 to 4 open
            // nothing.
            if (myPivot.SelectedIndex == 0) rwGPSHelp.IsOpen = true;
            if (myPivot.SelectedIndex == 1) rwMapHelp.IsOpen = true;
            if (myPivot.SelectedIndex == 2) rwRecordHelp.IsOpen = true;
            if (myPivot.SelectedIndex == 3) rwTripHelp.IsOpen = true;
            if (myPivot.SelectedIndex == 4) rwSettingsHelp.IsOpen = true;
        }

        private void btnCloserwMapHelp_Click(object sender, RoutedEventArgs e)
        {
            rwMapHelp.IsOpen = false;
        }

        private void btnCloserwGPSHelp_Click(object sender, RoutedEventArgs e)
        {
            rwGPSHelp.IsOpen = false;
        }

        private void btnCloserwSettingsHelp_Click(object sender, RoutedEventArgs e)
        {
            rwSettingsHelp.IsOpen = false;
        }
        private void btnFix_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnOKError_Click(object sender, RoutedEventArgs e)
        {
            rwError.IsOpen = false;
        }

        private void btnCloserwRecordHelp_Click(object sender, RoutedEventArgs e)
        {
            rwRecordHelp.IsOpen = false;
        }

        private void btnCloserwTripHelp_Click(object sender, RoutedEventArgs e)
        {
            rwTripHelp.IsOpen = false;
        }

        private void btnSend_Click(object sender, RoutedEventArgs e)
        {
            // Opens the phone's email composer pre-filled to the developer; sending is left to the
            // user.
            var emailComposeTask = new EmailComposeTask
            {
                To = "developer@tripsupport.example",
                Body = "Please enter your message here . . .",
                Subject = "myTripTracker User Comment"
            };

            emailComposeTask.Show();
        }

        private void btnBuy_Click(object sender, RoutedEventArgs e)
        {
            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
            marketplaceDetailTask.Show();
        }

        private void btnYesStop_Click(object sender, RoutedEventArgs e)
        {
            rwNavStop.IsOpen = false;
            cbNoNav.IsChecked = true;
        }

        private void btnNeverMind_Click(object sender, RoutedEventArgs e)
        {
            rwNavStop.IsOpen = false;
            cbNoNav.IsChecked = true;
        }

        /// <summary>
        /// Unchecking cbNoNav opens rwNavStop; both of its buttons close it and set the box checked
        /// again.
        /// </summary>
        private void cbNoNav_Click(object sender, RoutedEventArgs e)
        {
            if (cbNoNav.IsChecked == false) rwNavStop.IsOpen = true;
        }

        private void btnSend_Click_1(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Renders element at its actual size into a JPEG at quality 100, rewinds the stream, and
        /// saves it as title.jpg in the media library. A failure shows a message box.
        /// </summary>
        public static void SaveToMediaLibrary(FrameworkElement element, string title)
        {
            try
            {
                var bmp = new WriteableBitmap(element, null);
                var stream = new MemoryStream();
                bmp.SaveJpeg(stream, (int)element.ActualWidth, (int)element.ActualHeight, 0, 100);
                stream.Seek(0, SeekOrigin.Begin);
                var library = new MediaLibrary();
                string filename = string.Format(title + ".jpg");
                library.SavePicture(filename, stream);
                MessageBox.Show("Saved in your media library!", "Done", MessageBoxButton.OK);
            }
            catch
            {
                MessageBox.Show("There was an error. Please disconnect your phone from the computer before saving.", "Cannot save", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Renders the pivot item into a fixed 480 by 800 bitmap and saves it under filename.
        /// SetLength trims the stream to what SaveJpeg wrote, and Seek rewinds it before
        /// SavePicture. Any exception ends the capture without a message.
        /// </summary>
        public static void CaptureScreen(PivotItem screen, string filename)
        {
            try
            {
                using (MemoryStream stream = new MemoryStream())
                {
                    WriteableBitmap bmpCapture = new WriteableBitmap(480, 800);
                    bmpCapture.Render(screen, null);
                    bmpCapture.Invalidate();
                    bmpCapture.SaveJpeg(stream, bmpCapture.PixelWidth, bmpCapture.PixelHeight, 0, 100);
                    stream.SetLength(stream.Position);
                    stream.Seek(0, SeekOrigin.Begin);
                    MediaLibrary library = new MediaLibrary();
                    library.SavePicture(filename, stream);
                }
            }
            catch (Exception err)
            {
                string errmsg = err.Message;
            }

        }

      

   

    }
}
