// Stands in for Silverlight's controls and page navigation on Windows Phone 7.1
// (System.Windows.Controls, System.Windows.Navigation): plain objects with the properties and
// events the apps use. Nothing is drawn; item templates are not realized.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Navigation;
using StandIn;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        public Brush Background { get; set; }
        public double FontSize { get; set; }
        public VerticalAlignment VerticalContentAlignment { get; set; }
        public event RoutedEventHandler GotFocus;

        public bool Focus()
        {
            GotFocus?.Invoke(this, new RoutedEventArgs());
            return true;
        }

        protected virtual void OnKeyUp(KeyEventArgs e) { }
    }

    public class Panel : FrameworkElement
    {
        public List<UIElement> Children { get; } = new List<UIElement>();
        public Brush Background { get; set; }
    }

    public class Grid : Panel { }
    public class StackPanel : Panel { }
    public class Canvas : Panel { }

    public class Border : FrameworkElement { }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class UserControl : Control
    {
        public UIElement Content { get; set; }
    }

    public class ButtonBase : ContentControl
    {
        public event RoutedEventHandler Click;
        internal virtual void Tap() { Click?.Invoke(this, new RoutedEventArgs()); }
    }

    public class Button : ButtonBase { }

    public class CheckBox : ButtonBase
    {
        public bool? IsChecked { get; set; } = false;

        internal override void Tap()
        {
            IsChecked = IsChecked != true;
            base.Tap();
        }
    }

    public delegate void TextChangedEventHandler(object sender, TextChangedEventArgs e);
    public class TextChangedEventArgs : RoutedEventArgs { }

    public class TextBox : Control
    {
        private string text = "";
        public int SelectionStart { get; set; }
        public event TextChangedEventHandler TextChanged;

        /// <summary>Setting a new text raises TextChanged, as typing does.</summary>
        public string Text
        {
            get { return text; }
            set
            {
                if (text == value) return;
                text = value;
                TextChanged?.Invoke(this, new TextChangedEventArgs());
            }
        }

        public void Select(int start, int length) { SelectionStart = start; }
    }

    public class ProgressBar : Control
    {
        public bool IsIndeterminate { get; set; }
    }

    /// <summary>An element added as an item gets the control as its parent.</summary>
    public class ItemCollection : Collection<object>
    {
        private readonly FrameworkElement owner;

        internal ItemCollection(FrameworkElement owner, IEnumerable items)
        {
            this.owner = owner;
            foreach (object item in items ?? new object[0]) Add(item);
        }

        protected override void InsertItem(int index, object item)
        {
            if (item is FrameworkElement element) element.Parent = owner;
            base.InsertItem(index, item);
        }
    }

    public class ItemContainerGenerator
    {
        public DependencyObject ContainerFromItem(object item) { return null; }
    }

    public class ItemsControl : Control
    {
        private ItemCollection items;
        private IEnumerable itemsSource;
        /// <summary>A change of an observable ItemsSource goes to OnItemsChanged.</summary>
        public IEnumerable ItemsSource
        {
            get { return itemsSource; }
            set
            {
                if (itemsSource is INotifyCollectionChanged old) old.CollectionChanged -= SourceChanged;
                itemsSource = value;
                if (value is INotifyCollectionChanged source) source.CollectionChanged += SourceChanged;
            }
        }
        private void SourceChanged(object sender, NotifyCollectionChangedEventArgs e) { OnItemsChanged(e); }
        protected virtual void OnItemsChanged(NotifyCollectionChangedEventArgs e) { }
        /// <summary>Shows the items of ItemsSource when it is set.</summary>
        public ItemCollection Items => ItemsSource != null ? new ItemCollection(this, ItemsSource) : items ?? (items = new ItemCollection(this, null));
        public ItemContainerGenerator ItemContainerGenerator { get; } = new ItemContainerGenerator();
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; }
        public IList RemovedItems { get; }
    }

    /// <summary>Setting a selection raises SelectionChanged.</summary>
    public class ListBox : ItemsControl
    {
        private int selectedIndex = -1;
        private object selectedItem;
        public event EventHandler<SelectionChangedEventArgs> SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set { Select(value, value >= 0 && value < Items.Count ? Items[value] : null); }
        }

        public object SelectedItem
        {
            get { return selectedItem; }
            set { Select(Items.IndexOf(value), value); }
        }

        private void Select(int index, object item)
        {
            var removed = selectedItem == null ? new object[0] : new[] { selectedItem };
            selectedIndex = index;
            selectedItem = item;
            SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(removed, item == null ? new object[0] : new[] { item }));
        }
    }

    public class Page : UserControl
    {
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; internal set; } = new NavigationContext();

        protected virtual void OnNavigatedTo(NavigationEventArgs e) { }
        protected virtual void OnNavigatedFrom(NavigationEventArgs e) { }
        protected virtual void OnNavigatingFrom(NavigatingCancelEventArgs e) { }

        internal void RaiseNavigatedTo(NavigationEventArgs e) { OnNavigatedTo(e); }
        internal void RaiseNavigatedFrom(NavigationEventArgs e) { OnNavigatedFrom(e); }
        internal void RaiseNavigatingFrom(NavigatingCancelEventArgs e) { OnNavigatingFrom(e); }
    }
}

namespace System.Windows.Navigation
{
    using Microsoft.Phone.Controls;

    public class NavigationContext
    {
        public IDictionary<string, string> QueryString { get; } = new Dictionary<string, string>();
    }

    public class JournalEntry
    {
        public Uri Source { get; internal set; }
    }

    public class NavigationEventArgs : EventArgs
    {
        public NavigationEventArgs(object content, Uri uri)
        {
            Content = content;
            Uri = uri;
        }

        public object Content { get; }
        public Uri Uri { get; }
    }

    public class NavigatingCancelEventArgs : System.ComponentModel.CancelEventArgs
    {
        public NavigatingCancelEventArgs(Uri uri) { Uri = uri; }
        public Uri Uri { get; }
    }

    public delegate void NavigationFailedEventHandler(object sender, NavigationFailedEventArgs e);

    public class NavigationFailedEventArgs : EventArgs
    {
        public NavigationFailedEventArgs(Uri uri, Exception exception)
        {
            Uri = uri;
            Exception = exception;
        }

        public Uri Uri { get; }
        public Exception Exception { get; }
        public bool Handled { get; set; }
    }

    public class NavigationService
    {
        private readonly PhoneApplicationFrame frame;

        internal NavigationService(PhoneApplicationFrame frame) { this.frame = frame; }

        public bool CanGoBack => frame.CanGoBack;
        public IEnumerable<JournalEntry> BackStack => frame.BackStack;
        public bool Navigate(Uri source) { return frame.Navigate(source); }
        public void GoBack() { frame.GoBack(); }
        public JournalEntry RemoveBackEntry() { return frame.RemoveBackEntry(); }
    }
}
