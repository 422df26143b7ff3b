// Stands in for the phone's runtime: Silverlight's XAML reader behind Application.LoadComponent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace System.Windows.Markup
{
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public sealed class ContentPropertyAttribute : Attribute
    {
        public ContentPropertyAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }

    // fills a component from its XAML: elements, attributes, name scope and the component's own handlers
    internal class XamlLoader
    {
        private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
        private const string XamlLanguage = "http://schemas.microsoft.com/winfx/2006/xaml";
        /// <summary>
        /// The presentation namespace finds types only in these four CLR namespaces, so an element
        /// such as Storyboard or BitmapImage fails as unknown here, though Silverlight also maps
        /// that namespace to Media.Animation and Media.Imaging.
        /// </summary>
        private static readonly string[] DefaultNamespaces =
            { "System.Windows", "System.Windows.Controls", "System.Windows.Media", "System.Windows.Shapes" };

        private readonly object root;
        private readonly Dictionary<string, object> names = new Dictionary<string, object>();

        public XamlLoader(object root) { this.root = root; }

        public void Load(XElement xaml)
        {
            Fill(root, xaml);
            FrameworkElement element = root as FrameworkElement;
            if (element != null) element.NameScope = names;
        }

        internal static PropertyInfo ContentProperty(Type type)
        {
            var attribute = type.GetCustomAttribute<ContentPropertyAttribute>(true);
            return attribute == null ? null : type.GetProperty(attribute.Name);
        }

        private Type ResolveType(string xmlns, string name)
        {
            IEnumerable<string> namespaces = xmlns.StartsWith("clr-namespace:")
                ? new[] { xmlns.Substring("clr-namespace:".Length).Split(';')[0] }
                : xmlns == Presentation ? DefaultNamespaces : new string[0];
            foreach (string ns in namespaces)
            {
                // The assembly= part of a clr-namespace is dropped, and only the stub's and the
                // root's assemblies are searched, so a type from any other assembly fails as an
                // unknown element, where Silverlight loads it from the named assembly.
                Type type = typeof(XamlLoader).Assembly.GetType(ns + "." + name) ?? root.GetType().Assembly.GetType(ns + "." + name);
                if (type != null) return type;
            }
            throw new XamlParseException("unknown element " + name + " (" + xmlns + ")");
        }

        private object Create(XElement xaml)
        {
            object element = Activator.CreateInstance(ResolveType(xaml.Name.NamespaceName, xaml.Name.LocalName));
            Fill(element, xaml);
            return element;
        }

        private void Fill(object element, XElement xaml)
        {
            Type type = element.GetType();
            foreach (XAttribute attribute in xaml.Attributes().Where(a => !a.IsNamespaceDeclaration))
            {
                string name = attribute.Name.LocalName;
                if (attribute.Name.NamespaceName == XamlLanguage)
                {
                    if (name == "Name") Register(element, attribute.Value);
                    continue;
                }
                if (name.Contains('.'))
                {
                    // attached property: its owner must exist, the value stays on the element
                    string xmlns = attribute.Name.NamespaceName == "" ? Presentation : attribute.Name.NamespaceName;
                    ResolveType(xmlns, name.Split('.')[0]);
                    ((DependencyObject)element).Attached[name] = attribute.Value;
                    continue;
                }
                EventInfo handled = type.GetEvent(name);
                if (handled != null)
                {
                    MethodInfo handler = root.GetType().GetMethod(attribute.Value, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    if (handler == null) throw new XamlParseException("unknown handler " + attribute.Value + " for " + type.Name + "." + name);
                    handled.AddEventHandler(element, Delegate.CreateDelegate(handled.EventHandlerType, root, handler));
                    continue;
                }
                PropertyInfo property = type.GetProperty(name);
                if (property == null) throw new XamlParseException("unknown attribute " + type.Name + "." + name);
                property.SetValue(element, Convert(attribute.Value, property.PropertyType, xaml));
            }

            // Only child elements are read: text inside an element, as in
            // <TextBlock>Hello</TextBlock>, is dropped, where Silverlight would set it as content.
            foreach (XElement child in xaml.Elements())
            {
                PropertyInfo property;
                List<object> values;
                if (child.Name.LocalName.Contains('.'))
                {
                    // property element: Grid.RowDefinitions, Image.RenderTransform, ...
                    string name = child.Name.LocalName.Split('.')[1];
                    property = type.GetProperty(name);
                    if (property == null) throw new XamlParseException("unknown property element " + child.Name.LocalName);
                    values = child.Elements().Select(Create).ToList();
                }
                else
                {
                    property = ContentProperty(type);
                    if (property == null) throw new XamlParseException(type.Name + " takes no content");
                    values = new List<object> { Create(child) };
                }
                IList list = property.GetValue(element) as IList;
                if (list != null) foreach (object value in values) list.Add(value);
                else property.SetValue(element, values.Single());
            }
        }

        private void Register(object element, string name)
        {
            names[name] = element;
            FrameworkElement framework = element as FrameworkElement;
            if (framework != null) framework.Name = name;
        }

        private object Convert(string text, Type type, XElement xaml)
        {
            // Only the application's resources are searched, where Silverlight first looks through
            // the resources of the element and its ancestors.
            if (text.StartsWith("{StaticResource "))
                return Application.Current.Resources[text.Substring(16).TrimEnd('}').Trim()];
            type = Nullable.GetUnderlyingType(type) ?? type;
            double[] numbers = null;
            if (type == typeof(Thickness) || type == typeof(Point))
                numbers = text.Split(',').Select(n => double.Parse(n, CultureInfo.InvariantCulture)).ToArray();

            if (type == typeof(string) || type == typeof(object)) return text;
            if (type.IsEnum) return Enum.Parse(type, text);
            if (type == typeof(double)) return double.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(int)) return int.Parse(text, CultureInfo.InvariantCulture);
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(Point)) return new Point(numbers[0], numbers[1]);
            if (type == typeof(Thickness))
                return numbers.Length == 1 ? new Thickness(numbers[0], numbers[0], numbers[0], numbers[0])
                    : numbers.Length == 2 ? new Thickness(numbers[0], numbers[1], numbers[0], numbers[1])
                    : new Thickness(numbers[0], numbers[1], numbers[2], numbers[3]);
            if (type == typeof(GridLength))
                return text == "Auto" ? new GridLength(1, GridUnitType.Auto)
                    : text.EndsWith("*") ? new GridLength(text == "*" ? 1 : double.Parse(text.TrimEnd('*'), CultureInfo.InvariantCulture), GridUnitType.Star)
                    : new GridLength(double.Parse(text, CultureInfo.InvariantCulture), GridUnitType.Pixel);
            // Only the colour names that Colors defines here are read, where Silverlight's
            // converter also takes the #AARRGGBB form.
            if (type == typeof(Brush))
            {
                PropertyInfo color = typeof(Colors).GetProperty(text);
                if (color == null) throw new XamlParseException("unknown colour " + text);
                return new SolidColorBrush((Color)color.GetValue(null));
            }
            if (type == typeof(ImageSource)) return new BitmapImage(new Uri(text, UriKind.RelativeOrAbsolute));
            if (type == typeof(Type))
            {
                string[] parts = text.Split(':');
                return parts.Length == 1 ? ResolveType(Presentation, text) : ResolveType(xaml.GetNamespaceOfPrefix(parts[0]).NamespaceName, parts[1]);
            }
            throw new XamlParseException("cannot read " + text + " as " + type.Name);
        }
    }
}
