/*
 * Runs scripted phone sessions against the trip service and checks both what the phone shows and
 * what the service records in its Calls and Mails. One TripService fixture is shared by every test
 * in the class, so its records build up across tests, and the assertions search them for
 * distinctive text. Each test gets a fresh PhoneRun, disposed afterwards. The scripts are plain
 * text commands executed by phone.Run, which returns the screen text. Passing returning: true
 * continues an earlier session.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Xunit;

namespace GeoWatcher.Tests
{
    // the jobs that talk to the trip service, with stubs/TripService running
    public class ServiceJobs : IClassFixture<TripService>, IDisposable
    {
        private readonly PhoneRun phone = new PhoneRun();
        private readonly TripService service;
        public ServiceJobs(TripService service) { this.service = service; }
        public void Dispose() { phone.Dispose(); }

        /// <summary>
        /// The blank line before the closing quotes leaves a trailing newline, so scripts appended
        /// with + start on a new line.
        /// </summary>
        internal const string Ready = """
            tap settings
            tap run when phone is locked
            type txtEmailAddress me@example.com
            key txtEmailAddress Enter

            """;

        // a trip recorded in real time, with its first two legs queued
        internal const string RecordingInRealTime = Ready + """
            tap record
            tap Real time tracking
            tap Yes
            tap Record Trip
            gps 47.6 -122.3 50 10 90 2026-12-10T10:00:00Z
            gps 47.61 -122.3 50 10 0 2026-12-10T10:01:00Z

            """;

        [Fact]
        public void SendMailsTheTripAsKml()
        {
            string screen = phone.Run(Ready + """
                tap email trips
                tap record
                tap Record Trip
                gps 47.6 -122.3 50 10 90 2026-12-10T10:00:00Z
                gps 47.61 -122.3 50 10 0 2026-12-10T10:01:00Z
                gps 47.62 -122.31 50 10 300 2026-12-10T10:02:00Z
                tap End Trip Recording
                type txtTripName commute
                tap Save
                tap trips
                tap commute
                tap Send
                wait 3
                show
                tap OK
                tap settings
                type txtEmailAddress remove
                key txtEmailAddress Enter
                tap trips
                tap Send
                wait 3
                show
                """);
            // Splits the output on text that each screen dump contains, so shows[0] holds the
            // first Send's result and shows[1] the later text.
            string[] shows = screen.Split("Help.png\n");
            Assert.Contains("ErrorText: Trip Sent!!\n", shows[0]);
            // The recipient comes from the email address set in Ready, and the subject uses the
            // name typed for the trip.
            Assert.Contains("To: me@example.com\nSubject: Your trip commute\n", service.Mails());
            Assert.Contains("Distance: 1.52 Miles\nTime: 2 min, 0 sec\nAverage speed: 45.7 MPH\n", service.Mails());
            // KML lists each point as longitude,latitude,altitude, in the order the fixes were
            // recorded.
            Assert.Contains("<coordinates>-122.3,47.6,50 -122.3,47.61,50 -122.31,47.62,50</coordinates>", service.Mails());
            Assert.Contains("ErrorText: No email address to send the trip to\n", shows[1]);
        }

        [Fact]
        public void RealTimeLegsReachTheServiceAtTheTickAndSurviveLeaving()
        {
            phone.Run(RecordingInRealTime + """
                gps 47.62 -122.3 50 10 0 2026-12-10T10:02:00Z
                wait 1
                leave
                """);
            // Leaving clears the real-time records on the service, and no leg has been sent yet,
            // because the upload tick has not come.
            Assert.Contains("DeleteRTRecs me@example.com\n", service.CallsWith("DeleteRTRecs"));
            Assert.DoesNotContain("ReceiveTripDatas", service.Calls);

            // This continues the left session with a fourth fix. After 22 seconds an internet
            // check runs, then the queued legs are sent; leg 4 is expected straight after leg 2.
            string screen = phone.Run("gps 47.63 -122.31 50 10 300 2026-12-10T10:03:00Z\nwait 22\nshow", returning: true);
            Assert.Contains("internet: Green\n", screen);
            Assert.Contains("SimpleTest do we have internet\n" +
                "ReceiveTripDatas leg 1 of me@example.com at 47.6,-122.3\n" +
                "ReceiveTripDatas leg 2 of me@example.com at 47.61,-122.3\n" +
                "ReceiveTripDatas leg 4 of me@example.com at 47.63,-122.31\n", service.CallsWith("leg 4"));
        }

        [Fact]
        public void AnUnhandledExceptionIsMailedAtTheNextStart()
        {
            // The App is built in the test process with its data folder set to the phone's, so the
            // crash handler can be called directly.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", phone.Data);
            var app = new App();
            // The handler is expected to return false and to write the report to LittleWatson.txt
            // in isolated storage.
            Assert.False(app.RaiseUnhandledException(new InvalidOperationException("the trip list broke")));
            string report;
            using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var reader = new StreamReader(store.OpenFile("LittleWatson.txt", FileMode.Open)))
                report = reader.ReadToEnd();
            Assert.Contains("InvalidOperationException: the trip list broke", report);

            // the phone's own store gets the report, as if the crash had been there
            phone.Run("");
            // The empty run starts the phone once so that its settings file exists. The folder
            // holding that single file is the phone's own store; Single throws if zero or several
            // match.
            string phoneStore = Path.GetDirectoryName(Directory.GetFiles(phone.Data, "__ApplicationSettings", SearchOption.AllDirectories).Single());
            File.WriteAllText(Path.Combine(phoneStore, "LittleWatson.txt"), report);
            // On this start the phone mails the stored report to the service and then deletes the
            // file.
            phone.Run("wait 2");
            Assert.Contains("mail to developer@tripsupport.example: myTripTracker Crash\n", service.CallsWith("Crash"));
            Assert.Contains("the trip list broke", service.Mails());
            Assert.False(File.Exists(Path.Combine(phoneStore, "LittleWatson.txt")));
        }
    }
}
