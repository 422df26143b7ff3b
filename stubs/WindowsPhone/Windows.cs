// Stands in for the phone's runtime: the core of Silverlight for Windows Phone (System.Windows and its small namespaces).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows
{
    public class DependencyObject
    {
        // attached properties (Grid.Row, SystemTray.IsVisible) kept as XAML gave them
        internal readonly Dictionary<string, string> Attached = new Dictionary<string, string>();
    }

    public enum Visibility { Visible, Collapsed }
    public enum HorizontalAlignment { Left, Center, Right, Stretch }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum TextWrapping { NoWrap, Wrap }
    public enum GridUnitType { Auto, Pixel, Star }

    public struct Thickness
    {
        public Thickness(double left, double top, double right, double bottom) { Left = left; Top = top; Right = right; Bottom = bottom; }
        public double Left, Top, Right, Bottom;
    }

    public struct Point
    {
        public Point(double x, double y) { X = x; Y = y; }
        public double X, Y;
    }

    public struct GridLength
    {
        public GridLength(double value, GridUnitType type) { Value = value; GridUnitType = type; }
        public double Value;
        public GridUnitType GridUnitType;
    }

    public class Style { public Type TargetType { get; set; } }

    public class PropertyPath
    {
        public PropertyPath(string path) { Path = path; }
        public string Path { get; private set; }
    }

    public class RoutedEventArgs : EventArgs { }
    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public double Opacity { get; set; } = 1.0;
        public Transform RenderTransform { get; set; }
        public Point RenderTransformOrigin { get; set; }
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event KeyEventHandler KeyDown;

        internal void RaiseMouseLeftButtonDown() { MouseLeftButtonDown?.Invoke(this, new MouseButtonEventArgs()); }
        internal void RaiseKeyDown(Key key) { KeyDown?.Invoke(this, new KeyEventArgs { Key = key }); }
    }

    public class FrameworkElement : UIElement
    {
        internal Dictionary<string, object> NameScope = new Dictionary<string, object>();
        public string Name { get; set; }
        public double Width { get; set; } = double.NaN;
        public double Height { get; set; } = double.NaN;
        // no layout here: an element is as big as it is told to be
        public double ActualWidth { get { return double.IsNaN(Width) ? 0 : Width; } }
        public double ActualHeight { get { return double.IsNaN(Height) ? 0 : Height; } }
        public Thickness Margin { get; set; }
        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public Style Style { get; set; }
        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            object found;
            return NameScope.TryGetValue(name, out found) ? found : null;
        }

        internal void RaiseLoaded() { Loaded?.Invoke(this, new RoutedEventArgs()); }
    }

    /// <summary>
    /// The platform's MessageBoxButton also offers OKCancel, and its MessageBoxResult also Cancel,
    /// Yes and No; here only OK exists.
    /// </summary>
    public enum MessageBoxButton { OK }
    public enum MessageBoxResult { None, OK }

    public static class MessageBox
    {
        // the phone shows the box on its screen
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            // Unlike the phone, this stub prints the box to the console, waits for no one and
            // always answers OK.
            Console.WriteLine("MessageBox " + caption + ": " + messageBoxText);
            return MessageBoxResult.OK;
        }
    }

    public class ResourceDictionary : Dictionary<object, object> { }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception ex, bool handled) { ExceptionObject = ex; Handled = handled; }
        public Exception ExceptionObject { get; set; }
        public bool Handled { get; set; }
    }

    public class Application
    {
        public Application()
        {
            Current = this;
            // the phone's theme resources (dark theme)
            Resources = new ResourceDictionary
            {
                { "PhoneDarkThemeVisibility", Visibility.Visible },
                { "PhoneChromeBrush", new SolidColorBrush(Color.FromArgb(255, 31, 31, 31)) },
                { "PhoneForegroundBrush", new SolidColorBrush(Colors.White) },
                { "PhoneFontFamilyNormal", new FontFamily("Segoe WP") },
                { "PhoneFontSizeNormal", 20.0 },
                { "PhoneTextExtraLargeStyle", new Style { TargetType = typeof(System.Windows.Controls.TextBlock) } },
            };
        }

        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; set; }
        public UIElement RootVisual { get; set; }
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            // "/Assembly;component/Path.xaml": the XAML is a resource of that assembly
            string[] parts = resourceLocator.OriginalString.TrimStart('/').Split(new[] { ";component/" }, StringSplitOptions.None);
            Assembly assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            using (var stream = assembly.GetManifestResourceStream(parts[1]))
            {
                if (stream == null) throw new XamlParseException("no XAML resource " + resourceLocator);
                new XamlLoader(component).Load(XDocument.Load(stream).Root);
            }
        }

        // host side: an exception escaped a handler; true when the app handled it
        internal bool RaiseUnhandledException(Exception error)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(error, false);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }
}

namespace System.Windows.Input
{
    /// <summary>
    /// Only None and Enter are defined here; the platform's Key enum names many more keys.
    /// </summary>
    public enum Key { None, Enter }

    public class KeyEventArgs : RoutedEventArgs { public Key Key { get; set; } }
    public delegate void KeyEventHandler(object sender, KeyEventArgs e);

    public class MouseButtonEventArgs : RoutedEventArgs { }
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);

    public enum InputScopeNameValue { Default, ChineseHalfWidth }
    public class InputScopeName { public InputScopeNameValue NameValue { get; set; } }
    public class InputScope { public IList Names { get; } = new List<InputScopeName>(); }
}

namespace System.Windows.Threading
{
    using System.Threading;

    /// <summary>
    /// The platform's DispatcherTimer can also be stopped, with Stop and IsEnabled; this one can
    /// only be started.
    /// </summary>
    public class DispatcherTimer
    {
        private Timer timer;
        public TimeSpan Interval { get; set; }
        public event EventHandler Tick;

        // ticks run on the thread that started the timer (the app's UI thread); a second Start starts it over
        public void Start()
        {
            SynchronizationContext ui = SynchronizationContext.Current;
            timer?.Dispose();
            timer = new Timer(state => ui.Post(s => Tick?.Invoke(this, EventArgs.Empty), null), null, Interval, Interval);
        }
    }
}

namespace System.Windows.Navigation
{
    public class NavigationEventArgs : EventArgs { }
    public delegate void NavigatedEventHandler(object sender, NavigationEventArgs e);
}

namespace System.Windows.Documents
{
    public sealed class LineBreak { }
}

namespace System.Windows.Ink
{
    public sealed class Stroke { }
}
