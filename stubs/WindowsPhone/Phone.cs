// Stands in for the phone's runtime: Microsoft.Phone (pages, frame, shell, tasks, marketplace, Bing Maps), the phone toolkit,
// Telerik's controls and XNA's media library.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Device.Location;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Xml.Linq;

namespace Microsoft.Phone.Controls
{
    public enum SupportedPageOrientation { Portrait, Landscape, PortraitOrLandscape }
    public enum PageOrientation { None, Portrait, Landscape }

    public class PhoneApplicationPage : ContentControl
    {
        public SupportedPageOrientation SupportedOrientations { get; set; }
        public PageOrientation Orientation { get; set; }
        protected internal virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e) { }
    }

    public class ObscuredEventArgs : EventArgs { }

    public class PhoneApplicationFrame : ContentControl
    {
        public event NavigatedEventHandler Navigated;
        public event EventHandler<ObscuredEventArgs> Obscured;
        public event EventHandler Unobscured;

        // creates the page that the XAML's x:Class names, shows it and raises its Loaded
        public bool Navigate(Uri source)
        {
            // Navigation finishes before this returns: the page is created, then Navigated,
            // OnNavigatedTo and Loaded run in that order, whereas on the phone Navigate only
            // starts navigation, which completes later.
            var assembly = Application.Current.GetType().Assembly;
            XDocument xaml;
            using (Stream stream = assembly.GetManifestResourceStream(source.OriginalString.TrimStart('/')))
            {
                if (stream == null) throw new XamlParseException("no page " + source);
                xaml = XDocument.Load(stream);
            }
            string pageClass = (string)xaml.Root.Attribute(XName.Get("Class", "http://schemas.microsoft.com/winfx/2006/xaml"));
            var page = (PhoneApplicationPage)Activator.CreateInstance(assembly.GetType(pageClass, true));
            Content = page;
            var e = new NavigationEventArgs();
            Navigated?.Invoke(this, e);
            page.OnNavigatedTo(e);
            page.RaiseLoaded();
            return true;
        }

        // host side: the lock screen comes and goes
        internal void RaiseObscured() { Obscured?.Invoke(this, new ObscuredEventArgs()); }
        internal void RaiseUnobscured() { Unobscured?.Invoke(this, EventArgs.Empty); }
    }

    public class Pivot : Selector
    {
        // a pivot shows its first page from the start
        public Pivot() { Items.CollectionChanged += (s, e) => { if (selectedIndex < 0) selectedIndex = 0; }; }
    }

    public class PivotItem : ContentControl { public object Header { get; set; } }

    public class ToggleSwitch : ToggleButton { public object Header { get; set; } }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public static class SystemTray { }

    public class LaunchingEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }
        public static PhoneApplicationService Current { get; private set; }
        public IdleDetectionMode ApplicationIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ClosingEventArgs> Closing;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;

        // host side: the phone's lifetime events
        internal void RaiseLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }
        internal void RaiseClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }
        internal void RaiseActivated() { Activated?.Invoke(this, new ActivatedEventArgs()); }
        internal void RaiseDeactivated() { Deactivated?.Invoke(this, new DeactivatedEventArgs()); }
    }
}

namespace Microsoft.Phone.Tasks
{
    // the phone says what it opens
    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public void Show() { Console.WriteLine("EmailComposeTask to " + To + ", subject " + Subject + ": " + Body); }
    }

    public class MarketplaceDetailTask
    {
        public void Show() { Console.WriteLine("MarketplaceDetailTask: the marketplace details of this app"); }
    }
}

namespace Microsoft.Phone.Marketplace
{
    // the marketplace stand-in knows no purchase
    public class LicenseInformation
    {
        public bool IsTrial() { return true; }
    }
}

namespace Microsoft.Phone.Controls.Maps
{
    public class LocationCollection : ObservableCollection<GeoCoordinate> { }

    [ContentProperty("Children")]
    public class Map : Control
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
        public double ZoomLevel { get; set; }
        public GeoCoordinate Center { get; set; }
    }

    public class Pushpin : ContentControl { public GeoCoordinate Location { get; set; } }

    public class MapPolyline : FrameworkElement
    {
        public Brush Stroke { get; set; }
        public double StrokeThickness { get; set; }
        public LocationCollection Locations { get; set; }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public class MediaLibrary
    {
        // the phone's pictures: a Pictures folder beside the isolated store
        public void SavePicture(string name, Stream source)
        {
            string pictures = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Pictures");
            Directory.CreateDirectory(pictures);
            using (FileStream file = File.Create(Path.Combine(pictures, name))) source.CopyTo(file);
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadWindow : ContentControl { public bool IsOpen { get; set; } }
    public class RadBusyIndicator : ContentControl { public bool IsRunning { get; set; } }
    public class RadGauge : ItemsControl { }

    [ContentProperty("Indicators")]
    public class RadialGaugeRange : FrameworkElement
    {
        public double MinValue { get; set; }
        public double MaxValue { get; set; }
        public List<GaugeIndicator> Indicators { get; } = new List<GaugeIndicator>();
    }

    public class GaugeIndicator : FrameworkElement { public double Value { get; set; } }
    public class ArrowGaugeIndicator : GaugeIndicator { }
    public class MarkerGaugeIndicator : GaugeIndicator { }
}
