// Stand-in for Silverlight's System.Windows.Controls and the Windows Phone Toolkit's ListPicker:
// plain controls that hold what the app sets on them, with no rendering or layout.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public bool IsEnabled { get; set; } = true;
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class Button : ContentControl
    {
        public event RoutedEventHandler Click;

        // The user taps the button
        public void Tap()
        {
            Click?.Invoke(this, new RoutedEventArgs());
        }
    }

    public class ScrollViewer : ContentControl
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; } = "";
        public TextWrapping TextWrapping { get; set; }
        public double FontSize { get; set; } = 20;
    }

    public class TextBox : Control
    {
        public string Text { get; set; } = "";
    }

    public class Panel : FrameworkElement
    {
        public List<FrameworkElement> Children { get; } = new List<FrameworkElement>();
    }

    public class StackPanel : Panel
    {
    }

    public class Grid : Panel
    {
    }

    public class ItemsControl : Control
    {
        public IEnumerable ItemsSource
        {
            get { return Source; }
            set
            {
                Source = value;
                SelectedIndex = fAlwaysSelected && value != null && value.Cast<object>().Any() ? 0 : -1;
            }
        }

        public DataTemplate ItemTemplate { get; set; }
        public int SelectedIndex { get; set; } = -1;

        // What each item shows: through the item template, or its ToString() without one
        public List<string> ShownItems()
        {
            return (Source ?? new object[0]).Cast<object>()
                .Select(I => ItemTemplate != null ? ItemTemplate.Show(I) : I.ToString()).ToList();
        }

        // Member variables
        private IEnumerable Source;
        protected bool fAlwaysSelected;
    }

    public class ListBox : ItemsControl
    {
    }
}

namespace Microsoft.Phone.Controls
{
    // The toolkit's picker always holds a selection once it has items
    public class ListPicker : System.Windows.Controls.ItemsControl
    {
        public ListPicker()
        {
            fAlwaysSelected = true;
        }

        public int ItemCountThreshold { get; set; }
        public DataTemplate FullModeItemTemplate { get; set; }
    }
}
