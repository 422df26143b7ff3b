// Stands in for the phone's runtime: Silverlight's controls, keeping their state as Silverlight does (no layout, no drawing).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public enum Orientation { Vertical, Horizontal }

    [ContentProperty("VisualTree")]
    public class ControlTemplate : DependencyObject
    {
        public Type TargetType { get; set; }
        public UIElement VisualTree { get; set; }
    }

    public class Control : FrameworkElement
    {
        public Brush Foreground { get; set; }
        public FontFamily FontFamily { get; set; }
        public double FontSize { get; set; }
        public bool IsEnabled { get; set; } = true;
        public ControlTemplate Template { get; set; }
    }

    [ContentProperty("Content")]
    public class ContentControl : Control { public object Content { get; set; } }

    public class Button : ButtonBase { }
    public class CheckBox : ToggleButton { }
    public class ScrollViewer : ContentControl { }

    public class RadioButton : ToggleButton
    {
        private static readonly List<RadioButton> all = new List<RadioButton>();
        public RadioButton() { all.Add(this); }
        public string GroupName { get; set; }

        // a checked radio button unchecks the others of its group
        protected override void OnChecked()
        {
            // Radio buttons with no GroupName all form one group here, across every page, since
            // the static list keeps each instance ever made; Silverlight groups buttons without a
            // GroupName by their parent panel.
            foreach (RadioButton other in all.Where(r => r != this && r.GroupName == GroupName)) other.IsChecked = false;
        }
    }

    [ContentProperty("Children")]
    public class Panel : FrameworkElement
    {
        public Brush Background { get; set; }
        public List<UIElement> Children { get; } = new List<UIElement>();
    }

    public class StackPanel : Panel { public Orientation Orientation { get; set; } }

    public class RowDefinition : DependencyObject { public GridLength Height { get; set; } }
    public class Grid : Panel { public List<RowDefinition> RowDefinitions { get; } = new List<RowDefinition>(); }

    [ContentProperty("Child")]
    public class Border : FrameworkElement
    {
        public Brush BorderBrush { get; set; }
        public Thickness BorderThickness { get; set; }
        public UIElement Child { get; set; }
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public TextWrapping TextWrapping { get; set; }
        public Brush Foreground { get; set; }
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
        public System.Windows.Input.InputScope InputScope { get; set; }
    }

    public class Image : FrameworkElement
    {
        public ImageSource Source { get; set; }
        public Stretch Stretch { get; set; }
    }

    [ContentProperty("Items")]
    public class ItemsControl : Control { public ObservableCollection<object> Items { get; } = new ObservableCollection<object>(); }

    public class ListBox : Selector { }

    public class SelectionChangedEventArgs : RoutedEventArgs { }
    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);
}

namespace System.Windows.Controls.Primitives
{
    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        /// <summary>
        /// Raising Click here leaves IsChecked as it is, unlike Silverlight, where a click on a
        /// ToggleButton toggles it before Click is raised.
        /// </summary>
        internal void RaiseClick() { Click?.Invoke(this, new RoutedEventArgs()); }
    }

    public class ToggleButton : ButtonBase
    {
        private bool? isChecked = false;
        public bool? IsChecked
        {
            get { return isChecked; }
            // Setting IsChecked raises no Checked or Unchecked event in this stub, unlike
            // Silverlight.
            set { isChecked = value; if (value == true) OnChecked(); }
        }
        protected virtual void OnChecked() { }
    }

    public class Selector : ItemsControl
    {
        internal int selectedIndex = -1;
        public event SelectionChangedEventHandler SelectionChanged;

        public Selector() { Items.CollectionChanged += Items_CollectionChanged; }

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                if (value == selectedIndex) return;
                selectedIndex = value;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs());
            }
        }

        public object SelectedItem
        {
            get { return selectedIndex >= 0 && selectedIndex < Items.Count ? Items[selectedIndex] : null; }
            set { SelectedIndex = Items.IndexOf(value); }
        }

        // removing the selected item clears the selection
        private void Items_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove && e.OldStartingIndex <= selectedIndex)
            {
                if (e.OldStartingIndex == selectedIndex) SelectedIndex = -1;
                else selectedIndex--;
            }
        }
    }
}
