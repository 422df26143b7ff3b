// Stands in for the phone: starts myTripTracker as the phone does, shows its screen as text and takes taps, typing,
// keys, GPS fixes and the lock screen from standard input, one command a line (see README.md).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Device.Location;
using System.Globalization;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Xml.Linq;
using GeoWatcher;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Controls.Maps;
using Microsoft.Phone.Shell;
using Telerik.Windows.Controls;

namespace Phone
{
    public static class Program
    {
        private static App app;

        public static int Main(string[] args)
        {
            var ui = new UiThread();
            ui.Send(state => Start(args.Contains("--return")), null);
            bool leave = false;
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                // Here back always closes the app by raising Closing; on the phone the back key
                // closes the app only on the first page and otherwise goes back a page.
                if (words[0] == "back") break;
                if (words[0] == "leave") { leave = true; break; }
                double seconds;
                if (words[0] == "wait" && words.Length > 1 && double.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
                    Thread.Sleep(TimeSpan.FromSeconds(seconds));
                else
                    ui.Send(state => Run(words, line.Trim()), null);
            }
            ui.Send(state =>
            {
                if (leave) PhoneApplicationService.Current.RaiseDeactivated();
                else PhoneApplicationService.Current.RaiseClosing();
                IsolatedStorageSettings.ApplicationSettings.Save();
            }, null);
            return 0;
        }

        // the app, its lifetime event, and the first page that its manifest names
        private static void Start(bool returning)
        {
            app = new App();
            if (returning) PhoneApplicationService.Current.RaiseActivated();
            else PhoneApplicationService.Current.RaiseLaunching();
            XDocument manifest = XDocument.Load(typeof(App).Assembly.GetManifestResourceStream("WMAppManifest.xml"));
            string page = (string)manifest.Descendants("DefaultTask").First().Attribute("NavigationPage");
            app.RootFrame.Navigate(new Uri("/" + page, UriKind.Relative));
        }

        private static void Run(string[] words, string line)
        {
            try
            {
                switch (words[0])
                {
                    case "show":
                        foreach (DependencyObject element in Screen())
                        {
                            string text = Describe(element);
                            string name = element is FrameworkElement ? ((FrameworkElement)element).Name : null;
                            if (text != null) Console.WriteLine(string.IsNullOrEmpty(name) ? text : name + ": " + text);
                        }
                        break;
                    case "tap":
                        Arg(words, 1);
                        Tap(line.Split(' ', 2)[1]);
                        break;
                    case "type":
                        // Typing sets the whole Text at once and raises no key or TextChanged
                        // events, unlike typing on the phone's keyboard.
                        Find<TextBox>(Arg(words, 1)).Text = line.Split(' ', 3).Length > 2 ? line.Split(' ', 3)[2] : "";
                        break;
                    case "key":
                        Key key;
                        if (!Enum.TryParse(Arg(words, 2), out key)) throw new PhoneException("no key " + words[2]);
                        Find<FrameworkElement>(words[1]).RaiseKeyDown(key);
                        break;
                    case "gps":
                        if (Arg(words, 1) == "off") GeoCoordinateWatcher.ReportLocationOff();
                        else GeoCoordinateWatcher.ReportFix(Fix(words));
                        break;
                    case "lock":
                        app.RootFrame.RaiseObscured();
                        break;
                    case "unlock":
                        app.RootFrame.RaiseUnobscured();
                        break;
                    default:
                        throw new PhoneException("unknown command " + words[0]);
                }
            }
            catch (PhoneException error)
            {
                Console.WriteLine("phone: " + error.Message);
            }
        }

        // gps LAT LON ALT SPEED COURSE [HACC VACC] [TIME]: speed in m/s, course in degrees, accuracies in meters, - where unknown
        private static GeoPosition<GeoCoordinate> Fix(string[] words)
        {
            double[] values = { 0, 0, 0, 0, 0, 0, double.NaN, double.NaN };
            int numbers = words.Length > 7 ? 8 : 6;
            DateTimeOffset time = DateTimeOffset.Now;
            if (words.Length < 6) throw new PhoneException("gps LAT LON ALT SPEED COURSE [HACC VACC] [TIME]");
            for (int i = 1; i < numbers; i++)
            {
                if (words[i] == "-") values[i] = double.NaN;
                else if (!double.TryParse(words[i], NumberStyles.Float, CultureInfo.InvariantCulture, out values[i]))
                    throw new PhoneException("gps: " + words[i] + " is not a number");
            }
            if (words.Length > numbers && !DateTimeOffset.TryParse(words[numbers], CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                throw new PhoneException("gps: TIME is ISO 8601");
            var location = new GeoCoordinate(values[1], values[2])
                { Altitude = values[3], Speed = values[4], Course = values[5], HorizontalAccuracy = values[6], VerticalAccuracy = values[7] };
            return new GeoPosition<GeoCoordinate>(time, location);
        }

        private static string Arg(string[] words, int index)
        {
            if (words.Length <= index) throw new PhoneException(words[0] + " needs more words");
            return words[index];
        }

        #region screen

        // what shows: the open dialogs, else the selected pivot page, then the status line
        private static List<DependencyObject> Screen()
        {
            var page = (FrameworkElement)app.RootFrame.Content;
            var shown = new List<DependencyObject>();
            Walk(page, shown, Walk(page, new List<DependencyObject>(), false).OfType<RadWindow>().Any());
            return shown;
        }

        private static List<DependencyObject> Walk(DependencyObject element, List<DependencyObject> shown, bool dialogs)
        {
            UIElement visual = element as UIElement;
            if (visual != null && visual.Visibility == Visibility.Collapsed) return shown;
            // as on the phone, an element one pixel wide or less shows nothing of itself or its content
            if (element is FrameworkElement && ((FrameworkElement)element).Width <= 1) return shown;
            if (element is RadWindow && !((RadWindow)element).IsOpen) return shown;
            if (element is Pivot)
            {
                Pivot pivot = (Pivot)element;
                if (dialogs) return shown;
                shown.Add(pivot);
                if (pivot.SelectedItem != null) Walk((DependencyObject)pivot.SelectedItem, shown, dialogs);
                return shown;
            }
            shown.Add(element);
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
                Walk(VisualTreeHelper.GetChild(element, i), shown, dialogs);
            return shown;
        }

        private static string Describe(DependencyObject element)
        {
            if (element is TextBlock) return ((TextBlock)element).Text == "" ? null : ((TextBlock)element).Text;
            if (element is TextBox) return "[" + ((TextBox)element).Text + "]";
            if (element is ToggleSwitch) return ((ToggleSwitch)element).Header + " " + Check((ToggleButton)element) + " " + ((ToggleSwitch)element).Content;
            if (element is ToggleButton) return Check((ToggleButton)element) + " " + ((ToggleButton)element).Content;
            if (element is ButtonBase)
                return "(" + ((ButtonBase)element).Content + ")" + (((ButtonBase)element).IsEnabled ? "" : " disabled");
            if (element is Pivot)
            {
                Pivot pivot = (Pivot)element;
                return string.Join(" | ", pivot.Items.Cast<PivotItem>().Select((p, i) => i == pivot.SelectedIndex ? "[" + p.Header + "]" : p.Header));
            }
            if (element is ListBox)
            {
                ListBox list = (ListBox)element;
                return list.Items.Count == 0 ? null : string.Join(" | ", list.Items.Select((t, i) => i == list.SelectedIndex ? "[" + t + "]" : t));
            }
            if (element is Image) return FileName((Image)element) + Turned((UIElement)element);
            if (element is Shape) return ((Shape)element).Fill.ToString();
            if (element is GaugeIndicator) return ((GaugeIndicator)element).Value.ToString("0.#", CultureInfo.InvariantCulture);
            if (element is Map) return "zoom " + ((Map)element).ZoomLevel + ", center " + Where(((Map)element).Center);
            if (element is Pushpin) return "at " + Where(((Pushpin)element).Location) + Turned((UIElement)VisualTreeHelper.GetChild(element, 0));
            if (element is MapPolyline) return "trail of " + ((MapPolyline)element).Locations.Count + " points";
            if (element is RadBusyIndicator) return ((RadBusyIndicator)element).IsRunning ? (string)((RadBusyIndicator)element).Content : null;
            return null;
        }

        private static string Check(ToggleButton button) { return button.IsChecked == true ? "[x]" : "[ ]"; }
        private static string FileName(Image image) { return ((BitmapImage)image.Source).UriSource.OriginalString.Split('/').Last(); }
        private static string Where(GeoCoordinate where) { return where == null ? "none" : where.Latitude.ToString(CultureInfo.InvariantCulture) + "," + where.Longitude.ToString(CultureInfo.InvariantCulture); }

        private static string Turned(UIElement element)
        {
            RotateTransform rotate = element.RenderTransform as RotateTransform;
            return rotate == null ? "" : " turned " + rotate.Angle.ToString(CultureInfo.InvariantCulture);
        }

        #endregion

        #region fingers

        // a finger on the visible element named X, or showing the text X
        private static void Tap(string target)
        {
            foreach (DependencyObject element in Screen())
            {
                FrameworkElement framework = element as FrameworkElement;
                bool named = framework != null && framework.Name == target;
                if (element is Pivot)
                {
                    Pivot pivot = (Pivot)element;
                    int page = pivot.Items.Cast<PivotItem>().ToList().FindIndex(p => Equals(p.Header, target));
                    if (page >= 0) { pivot.SelectedIndex = page; return; }
                }
                else if (element is ListBox && ((ListBox)element).Items.Contains(target))
                {
                    ((ListBox)element).SelectedItem = target;
                    return;
                }
                else if (element is ButtonBase && (named || Equals(((ButtonBase)element).Content, target) ||
                    (element is ToggleSwitch && Equals(((ToggleSwitch)element).Header, target))))
                {
                    ButtonBase button = (ButtonBase)element;
                    // A tap on a disabled button reports an error here; on the phone it does
                    // nothing.
                    if (!button.IsEnabled) throw new PhoneException(target + " is disabled");
                    ToggleButton toggle = button as ToggleButton;
                    if (toggle != null) toggle.IsChecked = toggle is RadioButton || toggle.IsChecked != true;
                    button.RaiseClick();
                    return;
                }
                else if (element is Image && (named || FileName((Image)element) == target))
                {
                    ((Image)element).RaiseMouseLeftButtonDown();
                    return;
                }
            }
            throw new PhoneException("nothing to tap named or showing " + target);
        }

        private static T Find<T>(string name) where T : FrameworkElement
        {
            T found = Screen().OfType<T>().FirstOrDefault(e => e.Name == name);
            if (found == null) throw new PhoneException("no " + typeof(T).Name + " " + name + " on the screen");
            return found;
        }

        #endregion
    }

    public class PhoneException : Exception
    {
        public PhoneException(string message) : base(message) { }
    }

    // the app's one UI thread: runs what is posted to it, one at a time
    public class UiThread : SynchronizationContext
    {
        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

        public UiThread() { new Thread(Pump) { IsBackground = true }.Start(); }

        /// <summary>
        /// Post queues onto this single thread, unlike the base SynchronizationContext, which posts
        /// to the thread pool.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) { work.Add(() => d(state)); }

        public override void Send(SendOrPostCallback d, object state)
        {
            var done = new ManualResetEventSlim();
            // Unlike SynchronizationContext.Send, which runs the callback inline and lets its
            // exception reach the caller, this one runs it on the UI thread and returns once it
            // ends, leaving any exception to Pump.
            work.Add(() => { try { d(state); } finally { done.Set(); } });
            done.Wait();
        }

        // as on the phone: an exception that escapes a handler goes to the app, and ends it unless handled
        private void Pump()
        {
            SetSynchronizationContext(this);
            foreach (Action next in work.GetConsumingEnumerable())
            {
                try { next(); }
                catch (Exception error)
                {
                    if (Application.Current != null && Application.Current.RaiseUnhandledException(error)) continue;
                    Console.WriteLine("the app closed on an unhandled exception: " + error.Message);
                    Environment.Exit(1);
                }
            }
        }
    }
}
