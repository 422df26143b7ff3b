/*
 * Drives the app end to end through a separate phone process: each test types commands (tap, type,
 * key, gps, wait, lock, leave, show) into PhoneRun.Run and checks the text screens it prints.
 * Every test gets a new PhoneRun and so an empty store, while successive Run calls within one test
 * share that store, which is how settings, marks, saved trips and the trial count are checked
 * across launches. Screens are cut apart on "myPivot" or "Help.png\n" and picked by index. Two
 * tests stand up a trip service of their own, and one builds the app inside the test process
 * instead.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Device.Location;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Microsoft.Phone.Controls.Maps;
using Xunit;

namespace GeoWatcher.Tests
{
    // the jobs that need no trip service, each run through stubs/Phone as a user would
    public class PhoneJobs : IDisposable
    {
        /// <summary>
        /// Created once per test, since xUnit builds a new instance of the class for each one;
        /// Dispose deletes its data folder, so nothing one test saves reaches the next.
        /// </summary>
        private readonly PhoneRun phone = new PhoneRun();
        public void Dispose() { phone.Dispose(); }

        /// <summary>
        /// Turns on the run-when-locked setting first; without it, Record Trip stops to ask for
        /// that permission, as RecordATripAskingForTheLockPermissionAndSaveIt shows.
        /// </summary>
        private const string Permission = "tap settings\ntap run when phone is locked\n";

        [Fact]
        public void LaunchCountsTheTrialRunAndStartsTheGps()
        {
            // A gps line gives latitude, longitude, altitude in meters, speed in meters per second
            // and course in degrees, then optionally two accuracies or a time stamp, as the later
            // asserts show: 50 becomes 164.0 feet and 10 becomes 22 MPH.
            string screen = phone.Run("show\ngps 47.6 -122.3 50 10 90\nshow");
            // The first launch lands on the gps pivot, shown in brackets, and counts trial run 1
            // of 10.
            Assert.Contains("myPivot: [gps] | map | record | trips | settings | about\n", screen);
            Assert.Contains("txtTrial: Trial Run 1 of 10\n", screen);
            // The status moves from initializing to receiving data only once a fix arrives, so the
            // pattern allows any lines between the two.
            Assert.Matches("initializing location service\n(.|\n)*receiving data\n", screen);
        }

        [Fact]
        public void GpsReadoutInEnglishUnitsAndDegrees()
        {
            // Three situations, one show each: a full fix, a fix with "-" for speed and course and
            // no accuracies, then the location service switched off.
            string screen = phone.Run("gps 47.6 -122.3 50 10 90 10 15\nshow\ngps 47.7 -122.3 50 - -\nshow\ngps off\nshow");
            // Split on the pivot line, index 0 is what came before the first show, so fix[n] is
            // the n-th screen.
            string[] fix = screen.Split("myPivot");
            // 10 m/s is 22.37 MPH: the readout shows it whole and the indicator to one decimal,
            // 22.4.
            Assert.Contains("txtSpeed: 22\ntxtKPHMPH: MPH\n", fix[1]);
            Assert.Contains("indicator1: 22.4\n", fix[1]);
            // 0.6 of a degree is 36 minutes, so 47.6 shows as 47°36"0' in degrees.
            Assert.Contains("txtLatitude: 47°36\"0'\n", fix[1]);
            // 50 m is 164.0 feet; accuracies of 10 m and 15 m are 10.9 and 16.4 yards, each
            // divided by 0.9144.
            Assert.Contains("txtAltitude: 164.0 feet\ntxtAccuracy: 10.9 X 16.4 yards\n", fix[1]);
            Assert.Contains("GreenArrow: GreenArrow.png turned 90\ntxtCourse: East\n", fix[1]);
            // MT= 100 is the movement threshold for 22.4 MPH, which lies in the 15 to 29.9 MPH
            // step of MovementThresholdStepsWithTheSpeed.
            Assert.Contains("blink: Red\nStatusTextBlock: receiving data\nMT: MT= 100\n", fix[1]);
            // With no speed the readout shows 0 and not moving, missing accuracies read N/A, and
            // no course line is printed at all.
            Assert.Contains("txtSpeed: 0\n", fix[2]);
            Assert.Contains("txtNoMove: not moving\n", fix[2]);
            Assert.Contains("txtAccuracy: N/A X N/A yards\n", fix[2]);
            Assert.Contains("blink: Black\n", fix[2]);
            Assert.DoesNotContain("txtCourse", fix[2]);
            // After gps off the status reports location as unsupported and the speed readout is
            // gone.
            Assert.Contains("StatusTextBlock: location is unsupported on this device\n", fix[3]);
            Assert.DoesNotContain("txtSpeed", fix[3]);
        }

        [Fact]
        public void MapFollowsTheFixAndZooms()
        {
            // The map opens at zoom 17 with no center until a fix; each + or - steps the zoom by
            // one, so two + give 19 and a - then gives 18.
            string screen = phone.Run("tap map\nshow\ngps 47.6 -122.3 50 10 90\ntap +\ntap +\nshow\ntap -\nshow");
            string[] shows = screen.Split("myPivot");
            Assert.Contains("BingMap: zoom 17, center none\n", shows[1]);
            // The fix both centers the map and places the pin, turned by the 90 degree course.
            Assert.Contains("BingMap: zoom 19, center 47.6,-122.3\nPin: at 47.6,-122.3 turned 90\n", shows[2]);
            Assert.Contains("BingMap: zoom 18,", shows[3]);
        }

        [Fact]
        public void MarkKeepsThePointAndMeasureShowsTheDistance()
        {
            // Measure before Mark asks for a mark; the mark is then set at 47.6 and measured from
            // there, then from points 0.001° and 0.02° of latitude further north.
            string screen = phone.Run("""
                tap record
                tap Measure
                show
                gps 47.6 -122.3 50 - -
                tap Mark
                tap Measure
                show
                gps 47.601 -122.3 50 - -
                tap Measure
                show
                gps 47.62 -122.3 50 - -
                tap Measure
                show
                """);
            string[] shows = screen.Split("myPivot");
            Assert.Contains("tbDistance: mark first\n", shows[1]);
            Assert.Contains("btnMark: (UnMark)\n", shows[2]);
            // Measuring at the marked point itself gives zero, printed exactly as shown, with a
            // leading space and Yards.
            Assert.Contains("tbDistance:  0 Yards\n", shows[2]);
            // 0.001° of latitude is about 111.2 m (the meters shown by
            // MetricUnitsAndDecimalDegrees), which is 121.6 yards.
            Assert.Contains("tbDistance: 121.6 yards\n", shows[3]);
            // 0.02° is about 2224 m, or 2432 yards, and is shown in miles instead: 1.4.
            Assert.Contains("tbDistance: 1.4 miles\n", shows[4]);

            // A second launch on the same store still has the mark, so Measure works without
            // tapping Mark; UnMark clears it, and Measure asks for a mark again.
            screen = phone.Run("tap record\ngps 47.601 -122.3 50 - -\ntap Measure\nshow\ntap UnMark\ntap Measure\nshow");
            shows = screen.Split("myPivot");
            Assert.Contains("btnMark: (UnMark)\n", shows[1]);
            Assert.Contains("tbDistance: 121.6 yards\n", shows[1]);
            Assert.Contains("btnMark: (Mark)\n", shows[2]);
            Assert.Contains("tbDistance: mark first\n", shows[2]);
        }

        [Fact]
        public void RecordATripAskingForTheLockPermissionAndSaveIt()
        {
            // One long session: stats with no trip, the lock permission asked for, declined and
            // granted, a four-fix trip, saving under a name, a duplicate name, a discarded trip, a
            // trip deleted from the map and one saved from the map.
            string screen = phone.Run("""
                tap record
                tap Trip Stats
                show
                tap OK
                tap Record Trip
                show
                tap No
                tap Record Trip
                tap OK
                tap Record Trip
                gps 47.6 -122.3 50 10 90 2026-12-10T10:00:00Z
                gps 47.61 -122.3 50 10 0 2026-12-10T10:01:00Z
                gps 47.62 -122.3 50 10 0 2026-12-10T10:02:00Z
                gps 47.63 -122.3 50 10 0 2026-12-10T10:03:00Z
                tap Trip Stats
                show
                tap Close
                tap map
                show
                tap record
                tap End Trip Recording
                tap Cancel
                tap End Trip Recording
                type txtTripName evening
                tap Save
                show
                tap Record Trip
                gps 47.64 -122.3 50 10 90 2026-12-10T10:04:00Z
                tap End Trip Recording
                type txtTripName evening
                tap Save
                show
                tap OK
                type txtTripName later
                tap Save
                tap Record Trip
                tap End Trip Recording
                tap Don't Save
                tap Record Trip
                tap map
                tap Delete
                show
                tap Yes
                show
                tap record
                tap Record Trip
                tap map
                tap Save
                tap Save
                tap trips
                show
                """);
            // Each screen ends with its Help.png line, so shows[n] is the (n+1)-th show.
            string[] shows = screen.Split("Help.png\n");
            // Trip Stats before any recording reports Mark First.
            Assert.Contains("ErrorText: Mark First\n", shows[0]);
            // The first Record Trip asks for the lock permission; the commands decline once and
            // accept at the second asking, before the fixes arrive.
            Assert.Contains("Trip recording needs to run when the phone is locked.\n", shows[1]);
            // 0.69 miles is one 0.01° step of latitude, about 1112 m, and 1112 m in 60 s is 41.5
            // MPH.
            Assert.Contains("txtTripName2: Current Trip\ntxtDistance: 0.69 Miles\ntxtTime: 1 min, 0 sec\ntxtAvgSpeed: 41.5 MPH\n", shows[2]);
            // While recording, the map draws a trail with a point for each of the four fixes and
            // offers Delete and Save.
            Assert.Contains("trail of 4 points\n", shows[3]);
            Assert.Contains("ButtonDelete: (Delete)\nButtonSave: (Save)\n", shows[3]);
            // After the trip is saved as evening, the button reads Record Trip again.
            Assert.Contains("btnMarkTrip: (Record Trip)\n", shows[4]);
            // A second trip under the same name is refused with Duplicate Name; it is then saved
            // as later.
            Assert.Contains("ErrorText: Duplicate Name\n", shows[5]);
            // A trip ended with Don't Save is not listed; Delete on the map asks for confirmation,
            // and after Yes the map shows no Delete button.
            Assert.Contains("Are you sure?\n", shows[6]);
            Assert.DoesNotContain("ButtonDelete", shows[7]);
            // Saving from the map (Save, then Save again) stores the recording under a name
            // holding the current year, listed after evening and later.
            Assert.Matches("lbTrips: evening \\| later \\| .*" + DateTime.Now.Year + ".*\n", shows[8]);
        }

        [Fact]
        public void SavedTripsAreKeptRestoredAndDeleted()
        {
            // The first launch records two fixes 0.01° and one minute apart and saves them as
            // first; the store carries them, and the lock permission, into the next launch.
            phone.Run(Permission + """
                tap record
                tap Record Trip
                gps 47.6 -122.3 50 10 90 2026-12-10T10:00:00Z
                gps 47.61 -122.3 50 10 0 2026-12-10T10:01:00Z
                tap End Trip Recording
                type txtTripName first
                tap Save
                """);
            string screen = phone.Run("""
                tap trips
                tap Restore
                show
                tap OK
                tap first
                tap Restore
                show
                tap Close
                gps 48 -122 50 10 0
                show
                tap record
                tap Record Trip
                tap trips
                tap Restore
                show
                tap OK
                tap Delete
                tap Yes
                show
                """);
            string[] shows = screen.Split("Help.png\n");
            // Restore with no trip selected is refused.
            Assert.Contains("ErrorText: A trip must be selected\n", shows[0]);
            // The restored trip's stats match its one 0.01° step: 0.69 Miles.
            Assert.Contains("txtTripName2: first\ntxtDistance: 0.69 Miles\n", shows[1]);
            // Closing the stats moves to the map at zoom 18 on the first leg, and the fix at
            // 48,-122 that follows leaves the map there.
            Assert.Contains("myPivot: gps | [map] |", shows[2]);
            Assert.Contains("BingMap: zoom 18, center 47.6,-122.3\n", shows[2]);
            Assert.Contains("trail of 2 points\n", shows[2]);
            // A saved trip cannot be restored while a new one is being recorded.
            Assert.Contains("ErrorText: Can't restore a previous trip while recording a new trip\n", shows[3]);
            // After Delete and Yes the list is gone, and a third launch confirms that no trips
            // remain stored.
            Assert.DoesNotContain("lbTrips", shows[4]);

            Assert.Contains("txtNoTrips: no saved trips\n", phone.Run("tap trips\nshow"));
        }

        [Fact]
        public void WhenTheServiceStopsTheDotTurnsRedAndSendFails()
        {
            // The service is killed 30 s after it starts, so the run sees it first alive and later
            // gone.
            var service = new TripService();
            Task.Delay(TimeSpan.FromSeconds(30)).ContinueWith(t => service.Dispose());
            string screen = phone.Run(Permission + """
                type txtEmailAddress me@example.com
                key txtEmailAddress Enter
                tap trips
                show
                tap settings
                tap email trips
                tap record
                tap Record Trip
                gps 47.6 -122.3 50 10 90
                tap End Trip Recording
                type txtTripName commute
                tap Save
                tap trips
                tap Send
                show
                tap OK
                wait 21
                show
                wait 21
                tap commute
                tap Send
                wait 3
                show
                """);
            string[] shows = screen.Split("Help.png\n");
            // Send stays disabled while email trips is off, even with an address entered.
            Assert.Contains("btnSendKML: (Send) disabled\n", shows[0]);
            Assert.Contains("ErrorText: A trip must be selected\n", shows[1]);
            // The first wait of 21 ends inside the 30 s the service lives, so its dot is green.
            Assert.Contains("internet: Green\n", shows[2]);
            // After the second wait the service is gone: the Send fails within the wait of 3, and
            // the dot turns red.
            Assert.Contains("ErrorText: Send Failed - Try later\n", shows[3]);
            Assert.Contains("internet: Red\n", shows[3]);
        }

        [Fact]
        public void LegsThatTheServiceFailsToTakeAreSentAgain()
        {
            // a trip service that is alive but takes no legs, at the address of src/ServiceReferences.ClientConfig
            var calls = new ConcurrentQueue<string>();
            var service = new HttpListener();
            service.Prefixes.Add("http://localhost:8731/");
            service.Start();
            Task.Run(() =>
            {
                byte[] alive = Encoding.UTF8.GetBytes("<s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\"><s:Body>" +
                    "<SimpleTestResponse xmlns=\"http://tempuri.org/\"><SimpleTestResult>alive</SimpleTestResult></SimpleTestResponse></s:Body></s:Envelope>");
                while (true)
                {
                    HttpListenerContext call = service.GetContext();
                    string body = new StreamReader(call.Request.InputStream).ReadToEnd();
                    calls.Enqueue(body);
                    // The trailing space matches only the SimpleTest call element, not longer
                    // names that start with it; every other call, the legs among them, gets an
                    // HTTP 500.
                    if (body.Contains("<SimpleTest ")) { call.Response.ContentType = "text/xml; charset=utf-8"; call.Response.OutputStream.Write(alive); }
                    else call.Response.StatusCode = 500;
                    call.Response.Close();
                }
            });
            try
            {
                // Records in real time with the commands ServiceJobs uses, then waits 43 so that
                // the sending ticks the assert counts can pass.
                phone.Run(ServiceJobs.RecordingInRealTime + "wait 43");
            }
            finally { service.Close(); }
            // sent at the first tick, failed, and sent again at the next
            Assert.Equal(2, calls.Count(c => c.Contains("<ReceiveTripDatas ") && c.Contains("legnum>1<") && c.Contains("legnum>2<")));
        }

        [Fact]
        public void SettingsAreCheckedAndKept()
        {
            // The first launch checks both refusals, the question on turning navigation off and
            // the help behind Policy, and sets Metric and Decimal; later launches on the same
            // store read the settings back.
            string screen = phone.Run("""
                tap settings
                tap email trips
                show
                tap OK
                type txtEmailAddress not an address
                key txtEmailAddress Enter
                show
                tap OK
                type txtEmailAddress me@example.com
                key txtEmailAddress Enter
                tap email trips
                tap navigation
                show
                tap Never Mind
                tap run when phone is locked
                tap Metric
                tap Decimal
                tap Policy
                show
                tap Close
                """);
            string[] shows = screen.Split("Help.png\n");
            // email trips cannot be turned on before an address is entered, and an address must be
            // valid when Enter is pressed.
            Assert.Contains("ErrorText: Must enter email address before turning this feature on\n", shows[0]);
            Assert.Contains("ErrorText: invalid email address\n", shows[1]);
            // Never Mind answers the question without changing the setting, so the next launch
            // still shows navigation checked.
            Assert.Contains("Stop navigation?\n", shows[2]);
            Assert.Contains("Settings help\n", shows[3]);

            // Entering remove as the address turns email trips off at once, and the following
            // launch shows the address empty.
            screen = phone.Run("tap settings\nshow\ntype txtEmailAddress remove\nkey txtEmailAddress Enter\nshow");
            shows = screen.Split("Help.png\n");
            // The address, the switches and both radio choices all survive the relaunch.
            Assert.Contains("txtEmailAddress: [me@example.com]\ntsEmailHome: email trips [x] Off\ncbNoNav: navigation [x] \n" +
                "cbNoDisable: run when phone is locked [x] \n", shows[0]);
            Assert.Contains("btnEnglish: [ ] English\nbtnMetric: [x] Metric\n", shows[0]);
            Assert.Contains("btnDegrees: [ ] Degrees\nbtnDecimal: [x] Decimal\n", shows[0]);
            Assert.Contains("tsEmailHome: email trips [ ]", shows[1]);

            Assert.Contains("txtEmailAddress: []\ntsEmailHome: email trips [ ] Off\n", phone.Run("tap settings\nshow"));
        }

        [Fact]
        public void AboutOpensTheMarketplaceAndAComment()
        {
            // Buy and Send Comment hand off to the phone's marketplace and email tasks, which
            // appear in the phone's output.
            string screen = phone.Run("tap about\ntap Buy\ntap Send Comment");
            Assert.Contains("MarketplaceDetailTask", screen);
            Assert.Contains("EmailComposeTask to developer@tripsupport.example, subject myTripTracker User Comment", screen);
        }

        [Fact]
        public void TheEleventhRunIsHeldOnAbout()
        {
            string screen = "";
            // Each launch counts one trial run, so after ten launches the count reads 10 of 10 and
            // about still shows the normal text.
            for (int run = 1; run <= 10; run++) screen = phone.Run("tap about\nshow");
            Assert.Contains("txtTrial: Trial Run 10 of 10\n", screen);
            Assert.Contains("txtNormalAbout: myTripTracker\n", screen);

            // The eleventh launch opens on about with the expired text; the gps pivot can be
            // tapped but shows no readout, and Record Trip cannot be found, which the phone
            // reports as its last line.
            screen = phone.Run("show\ntap gps\nshow\ntap Record Trip");
            string[] shows = screen.Split("myPivot");
            Assert.Contains("txtTrial: Trial Run 11 of 10\n", screen);
            Assert.Contains("myPivot: gps | map | record | trips | settings | [about]\n", screen);
            Assert.Contains("txtExpiredAbout1: The trial period has ended.\ntxtExpiredAbout2: Please buy the full version to continue.\n", screen);
            // shows[2] starts right after the second myPivot, so it begins with the rest of the
            // pivot list.
            Assert.StartsWith(": [gps] | map |", shows[2]);
            Assert.DoesNotContain("txtSpeed", shows[2]);
            Assert.EndsWith("phone: nothing to tap named or showing Record Trip\n", screen);
        }

        [Fact]
        public void HelpOpensForTheCurrentPage()
        {
            // Help.png on each of the five pivots opens the help for that page, and Close returns
            // to the pivot.
            string screen = phone.Run("""
                tap Help.png
                show
                tap Close
                tap map
                tap Help.png
                show
                tap Close
                tap record
                tap Help.png
                show
                tap Close
                tap trips
                tap Help.png
                show
                tap Close
                tap settings
                tap Help.png
                show
                tap Close
                show
                """);
            string[] shows = screen.Split("Help.png\n");
            // The first line of each of the first five screens is its help title; the sixth
            // screen, after the last Close, is the main page again.
            Assert.Equal(new[] { "GPS help", "Map help", "Record help", "Trips help", "Settings help" },
                shows.Take(5).Select(s => s.Split('\n')[0]));
            Assert.StartsWith("myPivot", shows[5]);
        }

        [Fact]
        public void LeavingAndComingBackKeepsTheRecording()
        {
            // The first launch leaves the app while recording, with the map in front; the second
            // starts with --return, as the phone does when the user comes back.
            phone.Run(Permission + """
                tap record
                tap Record Trip
                gps 47.6 -122.3 50 10 90 2026-12-10T10:00:00Z
                gps 47.61 -122.3 50 10 0 2026-12-10T10:01:00Z
                tap map
                leave
                """);
            string screen = phone.Run("""
                show
                gps 47.62 -122.31 50 10 300 2026-12-10T10:02:00Z
                show
                tap record
                tap End Trip Recording
                type txtTripName back again
                tap Save
                tap trips
                tap back again
                tap Restore
                show
                """, returning: true);
            string[] shows = screen.Split("Help.png\n");
            // On return the map pivot is in front, and the trail and the recording buttons are
            // back.
            Assert.Contains("myPivot: gps | [map] |", shows[0]);
            Assert.Contains("trail of 2 points\nButtonZoomIn: (+)\nButtonZoomOut: (-)\nButtonDelete: (Delete)\nButtonSave: (Save)\n", shows[0]);
            // The fix after the return adds a third point.
            Assert.Contains("trail of 3 points\n", shows[1]);
            // 1.52 Miles is two steps: 0.01° north, about 1112 m, then 0.01° north and 0.01° west,
            // about 1341 m at this latitude, 2453 m in all; 10:00 to 10:02 gives 2 min.
            Assert.Contains("txtTripName2: back again\ntxtDistance: 1.52 Miles\ntxtTime: 2 min, 0 sec\n", shows[2]);
        }

        // the phone loads the page again when the user comes back to it: the trips show once, each fix counts once
        [Fact]
        public void ThePageLoadedAgainKeepsOneTripListAndOneGps()
        {
            // Runs the app inside the test process; pointing XDG_DATA_HOME at the phone's folder
            // gives it the same empty store PhoneRun would give.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", phone.Data);
            SynchronizationContext ui = SynchronizationContext.Current;
            // DispatcherTimer.Start captures the current SynchronizationContext, so NoTicks must
            // be in place before the page starts its timer; the finally puts the test's own
            // context back.
            SynchronizationContext.SetSynchronizationContext(new NoTicks());
            try
            {
                // One saved trip named morning, and the lock setting on so that Record Trip starts
                // without asking.
                GS.settings.Remove("triplist");
                GS.settings.Add("triplist", new List<string> { "morning" });
                GS.runWhenPhoneLocked = true;
                var app = new App();
                app.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
                var page = (MainPage)app.RootFrame.Content;
                // The asserts require morning listed once and one trail point for the one fix, so
                // neither filling the list nor wiring up the GPS may happen twice when the page
                // loads again.
                page.RaiseLoaded();
                ((Button)page.FindName("btnMarkTrip")).RaiseClick();
                GeoCoordinateWatcher.ReportFix(new GeoPosition<GeoCoordinate>(DateTimeOffset.Now, new GeoCoordinate(47.6, -122.3)));
                Assert.Equal(new object[] { "morning" }, ((ListBox)page.FindName("lbTrips")).Items);
                Assert.Single(((Map)page.FindName("BingMap")).Children.OfType<MapPolyline>().Single().Locations);
            }
            finally { SynchronizationContext.SetSynchronizationContext(ui); }
        }

        // the page's timer posts its ticks here, and they go nowhere: this test calls no trip service
        private class NoTicks : SynchronizationContext { public override void Post(SendOrPostCallback d, object state) { } }

        [Fact]
        public void TheReadoutPausesUnderTheLockAndTheTrailGrows()
        {
            // A fix that arrives under the lock is recorded but not shown: after unlocking, the
            // readout still has the 47.6 fix while the trail has two points, and only the next fix
            // updates the readout.
            string screen = phone.Run(Permission + """
                tap record
                tap Record Trip
                gps 47.6 -122.3 50 10 90
                lock
                gps 47.61 -122.3 50 10 0
                unlock
                tap gps
                show
                tap map
                show
                gps 47.62 -122.3 50 10 90
                tap gps
                show
                """);
            string[] shows = screen.Split("Help.png\n");
            Assert.Contains("txtSpeed: 22\n", shows[0]);
            Assert.Contains("txtLatitude: 47°36\"0'\n", shows[0]);
            Assert.Contains("Pin: at 47.6,-122.3", shows[1]);
            Assert.Contains("trail of 2 points\n", shows[1]);
            Assert.Contains("txtLatitude: 47°37\"11'\n", shows[2]);
        }

        #region the rules the jobs rest on

        [Fact]
        public void MetricUnitsAndDecimalDegrees()
        {
            // Metric and Decimal switch every readout: 10 m/s is 36 KPH, 47.6 stays decimal, and
            // altitude and accuracies stay in meters.
            string screen = phone.Run(Permission + """
                tap Metric
                tap Decimal
                gps 47.6 -122.3 50 10 90 10 15
                tap gps
                show
                tap record
                tap Mark
                gps 47.601 -122.3 50 10 0
                tap Measure
                show
                gps 47.62 -122.3 50 10 0
                tap Measure
                show
                tap Record Trip
                gps 47.63 -122.3 50 10 90 2026-12-10T10:00:00Z
                gps 47.64 -122.3 50 10 0 2026-12-10T10:01:00Z
                tap Trip Stats
                show
                """);
            string[] shows = screen.Split("Help.png\n");
            Assert.Contains("indicator1: 36\n", shows[0]);
            Assert.Contains("txtSpeed: 36\ntxtKPHMPH: KPH\ntxtLatitude: 47.6\ntxtLongitude: -122.3\n", shows[0]);
            Assert.Contains("txtAltitude: 50.0 meters\ntxtAccuracy: 10.0 X 15.0 meters\n", shows[0]);
            // Marked at 47.6, the point 0.001° north is 111.2 meters away, and 0.02° north is
            // about 2224 m, shown as 2.2 kilometers.
            Assert.Contains("tbDistance: 111.2 meters\n", shows[1]);
            Assert.Contains("tbDistance: 2.2 kilometers\n", shows[2]);
            // The trip is one 0.01° step, 1.1 Kilometers, in 1 min: 1.112 km in 1/60 h is 66.7
            // KPH.
            Assert.Contains("txtDistance: 1.1 Kilometers\ntxtTime: 1 min, 0 sec\ntxtAvgSpeed: 66.7 KPH\n", shows[3]);
        }

        [Fact]
        public void HeadingNamesFollowTheCourse()
        {
            int[] courses = { 0, 10, 11, 35, 36, 55, 56, 80, 81, 100, 101, 125, 126, 145, 146, 170, 171, 190, 191, 215, 216, 235, 236, 260, 261, 280, 281, 305, 306, 325, 326, 350, 351, 359, 360 };
            // Each course comes with a fix 0.01° further north, written with
            // FormattableString.Invariant so the numbers keep a decimal point in any culture.
            string commands = string.Join("\n", courses.Select((c, i) => FormattableString.Invariant($"gps {47 + i * 0.01} -122.3 50 1 {c}\nshow")));
            string screen = phone.Run(commands + "\ngps 48 -122.3 50 1 -\nshow");
            var names = Regex.Matches(screen, "txtCourse: (.*)\n").Select(m => m.Groups[1].Value);
            // The pairs straddle each boundary: 0–10 and 351–359 are North, and the next names
            // start at 11, 36, 56, 81, 101, 126, 146, 171, 191, 216, 236, 261, 281, 306 and 326;
            // 360 gives N/A, and no course gives N/A with a trailing space.
            Assert.Equal(new[] { "North", "North", "NNE", "NNE", "NE", "NE", "EEN", "EEN", "East", "East", "EES", "EES", "SE", "SE", "SSE", "SSE",
                "South", "South", "SSW", "SSW", "SW", "SW", "WWS", "WWS", "West", "West", "WWN", "WWN", "NW", "NW", "NNW", "NNW",
                "North", "North", "N/A", "N/A " }, names);
        }

        [Fact]
        public void MovementThresholdStepsWithTheSpeed()
        {
            double[] mph = { 6.9, 7, 14.9, 15, 29.9, 30, 49.9, 50, 99.9, 100, 119.9, 120, 199.9, 200, 399.9, 400 };
            // Speeds are given in MPH and turned into m/s by dividing by 2.2369363, the MPH in one
            // m/s; the latitude moves 0.1° with each fix.
            string commands = string.Join("\n", mph.Select((s, i) => FormattableString.Invariant($"gps {10 + i * 0.1} 0 50 {s / 2.2369363} 0\nshow")));
            var thresholds = Regex.Matches(phone.Run(commands), "MT: MT= (.*)\n").Select(m => int.Parse(m.Groups[1].Value));
            // Each pair straddles a step: under 7 MPH the threshold is 5, then 20 from 7, 100 from
            // 15, 400 from 30, 800 from 50, 1200 from 100, 2400 from 120, 4800 from 200 and 9000
            // from 400.
            Assert.Equal(new[] { 5, 20, 20, 100, 100, 400, 400, 800, 800, 1200, 1200, 2400, 2400, 4800, 4800, 9000 }, thresholds);
        }

        [Fact]
        public void RealTimeTrackingNeedsTheAddressAndToBeSetBeforeRecording()
        {
            // Real time tracking needs an address; with one, it asks first, and Oops leaves it
            // unchecked; once recording has started, it is refused outright.
            string screen = phone.Run(Permission + """
                tap record
                tap Real time tracking
                show
                tap OK
                tap settings
                type txtEmailAddress me@example.com
                key txtEmailAddress Enter
                tap record
                tap Real time tracking
                tap Oops
                show
                tap Record Trip
                tap Real time tracking
                show
                tap OK
                show
                """);
            string[] shows = screen.Split("Help.png\n");
            Assert.Contains("ErrorText: Need your email address for real time tracking\n", shows[0]);
            Assert.Contains("cbRealTime: [ ] Real time tracking\n", shows[1]);
            Assert.Contains("ErrorText: RT must be checked before trip recording starts\n", shows[2]);
            Assert.Contains("cbRealTime: [ ] Real time tracking\n", shows[3]);
        }

        #endregion
    }
}
