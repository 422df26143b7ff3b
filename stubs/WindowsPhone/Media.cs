// Stands in for the phone's runtime: Silverlight's media, imaging, animation and shapes (values only, no drawing).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A, R, G, B;
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }

        // the colour's name where Colors has one
        public override string ToString()
        {
            // A colour equal to a Colors property gives that property's name here, so Red gives
            // "Red", where Silverlight's Color.ToString gives the #AARRGGBB form, "#FFFF0000".
            Color me = this;
            PropertyInfo named = typeof(Colors).GetProperties().FirstOrDefault(p => me.Equals(p.GetValue(null)));
            return named != null ? named.Name : string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public static class Colors
    {
        public static Color Transparent { get { return Color.FromArgb(0, 255, 255, 255); } }
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color Green { get { return Color.FromArgb(255, 0, 128, 0); } }
        public static Color Blue { get { return Color.FromArgb(255, 0, 0, 255); } }
        public static Color Brown { get { return Color.FromArgb(255, 165, 42, 42); } }
    }

    public class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
        public override string ToString() { return Color.ToString(); }
    }

    public class FontFamily
    {
        public FontFamily(string familyName) { Source = familyName; }
        public string Source { get; private set; }
    }

    public enum Stretch { None, Fill, Uniform, UniformToFill }

    public class ImageSource : DependencyObject { }

    public class Transform : DependencyObject { }
    public class RotateTransform : Transform { public double Angle { get; set; } }

    public static class VisualTreeHelper
    {
        // a control's template root first, else what its content property holds
        public static int GetChildrenCount(DependencyObject reference) { return Children(reference).Count; }
        public static DependencyObject GetChild(DependencyObject reference, int childIndex) { return Children(reference)[childIndex]; }

        internal static List<DependencyObject> Children(object element)
        {
            Control control = element as Control;
            if (control != null && control.Template != null && control.Template.VisualTree != null)
                return new List<DependencyObject> { control.Template.VisualTree };
            PropertyInfo content = XamlLoader.ContentProperty(element.GetType());
            object value = content == null ? null : content.GetValue(element);
            if (value is System.Collections.IList) return ((System.Collections.IList)value).OfType<DependencyObject>().ToList();
            return value is DependencyObject ? new List<DependencyObject> { (DependencyObject)value } : new List<DependencyObject>();
        }
    }
}

namespace System.Windows.Media.Imaging
{
    public class BitmapSource : ImageSource
    {
        public int PixelWidth { get; protected set; }
        public int PixelHeight { get; protected set; }
    }

    public class BitmapImage : BitmapSource
    {
        public BitmapImage(Uri uriSource) { UriSource = uriSource; }
        public Uri UriSource { get; set; }
    }

    // no renderer here: a bitmap's pixels stay blank
    public class WriteableBitmap : BitmapSource
    {
        public WriteableBitmap(int pixelWidth, int pixelHeight) { PixelWidth = pixelWidth; PixelHeight = pixelHeight; }
        public WriteableBitmap(UIElement element, Transform transform)
            : this((int)((FrameworkElement)element).ActualWidth, (int)((FrameworkElement)element).ActualHeight) { }
        public void Render(UIElement element, Transform transform) { }
        public void Invalidate() { }
    }

    public static class Extensions
    {
        public static void SaveJpeg(this WriteableBitmap bitmap, Stream targetStream, int targetWidth, int targetHeight, int orientation, int quality)
        {
            // The bitmap and orientation arguments are ignored: the JPEG is a blank image of the
            // target size at the given quality, where the phone's SaveJpeg encodes the bitmap's
            // pixels scaled to that size.
            using (var image = new Image<Rgba32>(targetWidth, targetHeight))
            {
                image.SaveAsJpeg(targetStream, new JpegEncoder { Quality = quality });
            }
        }
    }
}

namespace System.Windows.Media.Animation
{
    public class Timeline : DependencyObject
    {
        public TimeSpan Duration { get; set; }
        internal DependencyObject Target;
        internal PropertyPath TargetProperty;
    }

    public class DoubleAnimation : Timeline
    {
        public double? From { get; set; }
        public double? To { get; set; }
    }

    public class Storyboard : Timeline
    {
        public List<Timeline> Children { get; } = new List<Timeline>();
        public static void SetTarget(Timeline element, DependencyObject value) { element.Target = value; }
        public static void SetTargetProperty(Timeline element, PropertyPath path) { element.TargetProperty = path; }

        // no animation clock: each animation lands on its To value at once
        public void Begin()
        {
            foreach (DoubleAnimation animation in Children.OfType<DoubleAnimation>())
            {
                // An animation with no To is skipped here, and From and Duration are never read,
                // where Silverlight would animate from From toward the property's base value.
                if (animation.To == null) continue;
                string name = animation.TargetProperty.Path.Trim('(', ')').Split('.').Last();
                animation.Target.GetType().GetProperty(name).SetValue(animation.Target, animation.To.Value);
            }
        }
    }
}

namespace System.Windows.Shapes
{
    using System.Windows.Media;

    public class Shape : FrameworkElement
    {
        public Brush Fill { get; set; }
    }

    public class Ellipse : Shape { }
}
