/*
 * Carries the trip-tracking state across the phone app's lifetime through the static GS fields and
 * the IsolatedStorageSettings store. Launch and activation read a saved trip back. Deactivation
 * and closing write the selected pivot, the trip if one is marked, the queued real-time legs and
 * their count. The frame's Obscured and Unobscured events switch GS.inLockMode, and an unhandled
 * exception is written with its time to a file in isolated storage. The root frame is built in the
 * constructor but becomes the root visual only after its first navigation.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using GeoWatcher.Models;

namespace GeoWatcher
{
    public partial class App : Application
    {
        // the root frame of the phone application
        public PhoneApplicationFrame RootFrame { get; private set; }

        public App()
        {
            UnhandledException += Application_UnhandledException;
            InitializeComponent();
            InitializePhoneApplication();
        }

        #region lifetime

        // starting fresh: bring back a trip that was being recorded
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            restoreTripLocker();
        }

        // coming back to the app
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            restoreTripLocker();
        }

        // leaving the app (start key, phone call ...)
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            keepState();
        }

        // back key on the first page
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
            keepState();
        }

        // what MainPage reads back when it loads
        private void keepState()
        {
            // Each key is removed before it is added because IsolatedStorageSettings.Add throws an
            // ArgumentException on a key that already exists, while Remove on a missing key just
            // returns false.
            GS.settings.Remove("SelectedPivotIndex");
            GS.settings.Add("SelectedPivotIndex", GS.selectedPivotItem);
            GS.settings.Remove("triplocker");
            // With no trip marked, the removal above leaves no triplocker key, so the next launch
            // or activation starts from an empty TripLocker.
            if (GS.AreWeTripMarked) GS.settings.Add("triplocker", GS.myTripLocker);
            GS.settings.Remove("QueuedRealTimeLegs");
            GS.settings.Add("QueuedRealTimeLegs", GS.QueuedRealTimeLegs);
            GS.settings.Remove("rtlegcount");
            GS.settings.Add("rtlegcount", GS.RTLegCount);
        }

        private void restoreTripLocker()
        {
            // On a miss TryGetValue leaves GS.myTripLocker null, so the else branch keeps it
            // non-null; a hit raises the flag that the saved trail has to be restored.
            if (GS.settings.TryGetValue<TripLocker>("triplocker", out GS.myTripLocker))
                GS.NeedtoRestoreBCTrail = true;
            else
                GS.myTripLocker = new TripLocker();
        }

        #endregion

        #region lock screen

        private void RootFrame_Obscured(object sender, ObscuredEventArgs e)
        {
            GS.inLockMode = true;
        }

        private void RootFrame_Unobscured(object sender, EventArgs e)
        {
            GS.inLockMode = false;
        }

        #endregion

        #region unhandled exceptions

        // keep the exception for the developer, MainPage mails it at the next start
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            try
            {
                using (IsolatedStorageFile store = IsolatedStorageFile.GetUserStoreForApplication())
                using (TextWriter writer = new StreamWriter(new IsolatedStorageFileStream("LittleWatson.txt",
                    FileMode.Create, FileAccess.Write, FileShare.None, store)))
                {
                    // FileMode.Create overwrites the file, so only the latest exception is kept;
                    // e.Handled is left false, so the exception still ends the app.
                    writer.WriteLine(DateTime.Now.ToString());
                    writer.WriteLine(e.ExceptionObject.ToString());
                }
            }
            catch (Exception)
            {
                // nothing more to do here, the app is going down
            }
        }

        #endregion

        #region Phone application initialization

        private void InitializePhoneApplication()
        {
            RootFrame = new PhoneApplicationFrame();
            RootFrame.Navigated += CompleteInitializePhoneApplication;
            RootFrame.Obscured += RootFrame_Obscured;
            RootFrame.Unobscured += RootFrame_Unobscured;
        }

        // show the frame once the first page is there
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;
            // The handler removes itself, so the root visual is set only on the first navigation.
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
