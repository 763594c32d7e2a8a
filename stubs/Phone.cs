// Stands in for the Windows Phone 7.1 SDK (Microsoft.Phone.Controls, .Shell, .Tasks, .UserData,
// .Marketplace), the Silverlight for Windows Phone Toolkit's controls and Coding4Fun's
// ToastPrompt: pages, the frame and its navigation, the application bar, tiles, launchers and
// choosers, the address book and the licence. What the phone would show is written as a line
// through StandIn.Device; what the user answers is read from it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using Microsoft.Phone.Shell;
using StandIn;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : Page
    {
        public ApplicationBar ApplicationBar { get; set; }
        protected virtual void OnBackKeyPress(CancelEventArgs e) { }
        internal void RaiseBackKeyPress(CancelEventArgs e) { OnBackKeyPress(e); }
    }

    /// <summary>Navigation is deferred to the dispatcher queue, as on the phone.</summary>
    public class PhoneApplicationFrame : Control
    {
        internal static PhoneApplicationFrame Current;
        private readonly Stack<KeyValuePair<JournalEntry, Page>> back = new Stack<KeyValuePair<JournalEntry, Page>>();
        private Uri source;

        public PhoneApplicationFrame() { Current = this; }

        public Page Content { get; private set; }
        public bool CanGoBack => back.Count > 0;
        internal IEnumerable<JournalEntry> BackStack => back.Select(b => b.Key).ToList();
        public event EventHandler<NavigationEventArgs> Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        public bool Navigate(Uri source)
        {
            Dispatcher.BeginInvoke(() => Show(source, null));
            return true;
        }

        public void GoBack()
        {
            if (!CanGoBack) throw new InvalidOperationException("No back entry.");
            var entry = back.Pop();
            Dispatcher.BeginInvoke(() => Show(entry.Key.Source, entry.Value));
        }

        internal JournalEntry RemoveBackEntry() { return back.Pop().Key; }

        /// <summary>Shows the current page again, as when the user comes back to the app from a
        /// launcher or chooser: OnNavigatedTo, then the page's Loaded.</summary>
        internal void Resume()
        {
            Content.RaiseNavigatedTo(new NavigationEventArgs(Content, source));
            Content.RaiseLoaded();
        }

        private void Show(Uri uri, Page page)
        {
            Device.Show("Navigate " + uri);
            string[] parts = uri.OriginalString.Split('?');
            Type type = page == null ? XamlLoader.PageType(parts[0]) : page.GetType();
            if (type == null)
            {
                var failed = new NavigationFailedEventArgs(uri, new InvalidOperationException("No XAML was found at the location '" + uri + "'."));
                NavigationFailed?.Invoke(this, failed);
                if (!failed.Handled) throw failed.Exception;
                return;
            }
            Page old = Content;
            // The Cancel of NavigatingCancelEventArgs is never read, so a page cannot stop the
            // navigation, unlike on the phone.
            old?.RaiseNavigatingFrom(new NavigatingCancelEventArgs(uri));
            if (page == null)
            {
                page = (Page)Activator.CreateInstance(type);
                page.NavigationService = new NavigationService(this);
                foreach (string pair in parts.Length > 1 ? parts[1].Split('&') : new string[0])
                {
                    string[] kv = pair.Split('=');
                    page.NavigationContext.QueryString[Uri.UnescapeDataString(kv[0])] = kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : "";
                }
                if (old != null) back.Push(new KeyValuePair<JournalEntry, Page>(new JournalEntry { Source = source }, old));
            }
            var args = new NavigationEventArgs(page, uri);
            old?.RaiseNavigatedFrom(args);
            Content = page;
            source = uri;
            page.RaiseNavigatedTo(args);
            Navigated?.Invoke(this, args);
            page.RaiseLoaded();
        }
    }

    public class TransitionFrame : PhoneApplicationFrame { }

    public class Pivot : ListBox { }

    public class PivotItem : ContentControl { }

    public class GroupViewOpenedEventArgs : EventArgs
    {
        internal GroupViewOpenedEventArgs(ItemsControl itemsControl) { ItemsControl = itemsControl; }
        public ItemsControl ItemsControl { get; }
    }

    public class GroupViewClosingEventArgs : CancelEventArgs
    {
        internal GroupViewClosingEventArgs(ItemsControl itemsControl, object selectedGroup)
        {
            ItemsControl = itemsControl;
            SelectedGroup = selectedGroup;
        }

        public ItemsControl ItemsControl { get; }
        public object SelectedGroup { get; }
    }

    /// <summary>The jump list: the group view lists the groups of ItemsSource.</summary>
    public class LongListSelector : Control
    {
        private ItemsControl groupView;
        public IEnumerable ItemsSource { get; set; }
        public event EventHandler<GroupViewOpenedEventArgs> GroupViewOpened;
        public event EventHandler<GroupViewClosingEventArgs> GroupViewClosing;

        public void ScrollToGroup(object group)
        {
            // Only writes the group's Key, or the group itself, as a line; nothing scrolls.
            Device.Show("Scroll to " + (group.GetType().GetProperty("Key")?.GetValue(group) ?? group));
        }

        public void CloseGroupView()
        {
            groupView = null;
            Device.Show("Jump list closed");
        }

        internal void OpenGroupView()
        {
            groupView = new ItemsControl { ItemsSource = ItemsSource };
            Device.Show("Jump list opened");
            GroupViewOpened?.Invoke(this, new GroupViewOpenedEventArgs(groupView));
        }

        internal void PickGroup(object group)
        {
            var e = new GroupViewClosingEventArgs(groupView, group);
            GroupViewClosing?.Invoke(this, e);
            if (!e.Cancel) CloseGroupView();
        }
    }

    public class ContextMenu : ItemsControl
    {
        private bool isOpen;
        public event RoutedEventHandler Opened;

        public bool IsOpen
        {
            get { return isOpen; }
            set
            {
                isOpen = value;
                // Closing raises nothing here; the toolkit's ContextMenu raises Closed.
                if (value) Opened?.Invoke(this, new RoutedEventArgs());
            }
        }
    }

    public class MenuItem : ItemsControl
    {
        public object Header { get; set; }
        public event RoutedEventHandler Click;
        internal void Tap() { Click?.Invoke(this, new RoutedEventArgs()); }
    }

    public class MultiselectList : ItemsControl
    {
        public IList SelectedItems { get; } = new List<object>();

        /// <summary>An item that leaves the list leaves the selection too.</summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            var items = Items;
            foreach (object item in SelectedItems.Cast<object>().Where(i => !items.Contains(i)).ToList()) SelectedItems.Remove(item);
        }
    }

    public class PerformanceProgressBar : ProgressBar { }
}

namespace Microsoft.Phone.Shell
{
    public class ApplicationBar
    {
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
        public bool IsVisible { get; set; } = true;
        public bool IsMenuEnabled { get; set; } = true;
        public double Opacity { get; set; } = 1;
    }

    public class ApplicationBarMenuItem
    {
        public ApplicationBarMenuItem() { }
        public ApplicationBarMenuItem(string text) { Text = text; }
        public string Text { get; set; }
        public bool IsEnabled { get; set; } = true;
        public event EventHandler Click;

        internal void Tap()
        {
            if (IsEnabled) Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public ApplicationBarIconButton() { }
        public ApplicationBarIconButton(Uri iconUri) { IconUri = iconUri; }
        public Uri IconUri { get; set; }
    }

    public enum IdleDetectionMode { Enabled, Disabled }
    public class LaunchingEventArgs : EventArgs { }
    public class ActivatedEventArgs : EventArgs { }
    public class DeactivatedEventArgs : EventArgs { }
    public class ClosingEventArgs : EventArgs { }

    public class PhoneApplicationService
    {
        public PhoneApplicationService() { Current = this; }

        public static PhoneApplicationService Current { get; internal set; }
        public IDictionary<string, object> State { get; } = new Dictionary<string, object>();
        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        internal void RaiseLaunching() { Launching?.Invoke(this, new LaunchingEventArgs()); }
        internal void RaiseActivated() { Activated?.Invoke(this, new ActivatedEventArgs()); }
        internal void RaiseDeactivated() { Deactivated?.Invoke(this, new DeactivatedEventArgs()); }
        internal void RaiseClosing() { Closing?.Invoke(this, new ClosingEventArgs()); }
    }

    public class ShellTileData
    {
        public string Title { get; set; }
    }

    public class StandardTileData : ShellTileData
    {
        public Uri BackgroundImage { get; set; }
        public int? Count { get; set; }
    }

    /// <summary>The tiles pinned to Start; they stay while the phone does.</summary>
    public class ShellTile
    {
        internal static readonly List<ShellTile> Pinned = new List<ShellTile>();
        internal string Title;
        internal int? Count;

        /// <summary>
        /// Holds only tiles created here; on the phone the application's own tile is always present
        /// and comes first.
        /// </summary>
        public static IEnumerable<ShellTile> ActiveTiles => Pinned.ToList();
        public Uri NavigationUri { get; private set; }

        public static void Create(Uri navigationUri, ShellTileData initialData)
        {
            if (Pinned.Any(t => t.NavigationUri.ToString() == navigationUri.ToString())) throw new InvalidOperationException("Tiles can only be created once.");
            var tile = new ShellTile { NavigationUri = navigationUri };
            Pinned.Add(tile);
            // The app keeps running; on the phone, creating a tile sends the user to Start and
            // deactivates the app.
            tile.Apply("created", initialData);
        }

        public void Update(ShellTileData data) { Apply("updated", data); }

        public void Delete()
        {
            Pinned.Remove(this);
            Device.Show("Tile deleted " + NavigationUri);
        }

        private void Apply(string what, ShellTileData data)
        {
            Title = data.Title ?? Title;
            Count = (data as StandardTileData)?.Count ?? Count;
            // Only Title and Count are kept and shown; BackgroundImage and any other tile data are
            // ignored.
            Device.Show("Tile " + what + " " + NavigationUri + " Title=" + Title + " Count=" + Count);
        }
    }
}

namespace Microsoft.Phone.Tasks
{
    public class SmsComposeTask
    {
        public string To { get; set; }
        public string Body { get; set; }
        /// <summary>
        /// Like the other tasks here, Show only writes a line and the app keeps running, where the
        /// phone would leave the app for the task.
        /// </summary>
        public void Show() { Device.Show("SMS To=" + To + " Body=" + Body); }
    }

    public class EmailComposeTask
    {
        public string To { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
        public void Show() { Device.Show("Email To=" + To + " Subject=" + Subject + " Body=" + Body); }
    }

    public class WebBrowserTask
    {
        public Uri Uri { get; set; }
        public string URL { get; set; }
        public void Show() { Device.Show("Browser " + (Uri != null ? Uri.ToString() : URL)); }
    }

    public class MarketplaceReviewTask
    {
        public void Show() { Device.Show("Marketplace review"); }
    }

    public class PhoneCallTask
    {
        public string PhoneNumber { get; set; }
        public string DisplayName { get; set; }
        public void Show() { Device.Show("Call " + DisplayName + " " + PhoneNumber); }
    }

    public enum TaskResult { None, OK, Cancel }

    public class TaskEventArgs : EventArgs
    {
        public Exception Error { get; internal set; }
        public TaskResult TaskResult { get; internal set; }
    }

    public class PhoneNumberResult : TaskEventArgs
    {
        public string DisplayName { get; internal set; }
        public string PhoneNumber { get; internal set; }
    }

    /// <summary>The user's pick, a name or a number of the address book, is read as a line;
    /// anything else cancels. Completed follows through the dispatcher.</summary>
    public class PhoneNumberChooserTask
    {
        public event EventHandler<PhoneNumberResult> Completed;

        public void Show()
        {
            // The answer is read at once, blocking the caller, and the app is not deactivated as
            // it would be on the phone.
            string pick = Device.Answer();
            var result = Device.AddressBook()
                .SelectMany(c => c.PhoneNumbers.Select(n => new PhoneNumberResult { TaskResult = TaskResult.OK, DisplayName = c.DisplayName, PhoneNumber = n.PhoneNumber }))
                .FirstOrDefault(r => pick == r.DisplayName || pick == r.PhoneNumber) ?? new PhoneNumberResult { TaskResult = TaskResult.Cancel };
            Device.Show("PhoneNumberChooser -> " + (result.TaskResult == TaskResult.OK ? result.DisplayName + " " + result.PhoneNumber : "Cancel"));
            Dispatcher.UI.BeginInvoke(() => Completed?.Invoke(this, result));
        }
    }
}

namespace Microsoft.Phone.UserData
{
    public enum FilterKind { None, DisplayName, PhoneNumber, EmailAddress, PinnedToStart }

    public class ContactPhoneNumber
    {
        public string PhoneNumber { get; internal set; }
    }

    public class Contact
    {
        internal string PicturePath;
        public string DisplayName { get; internal set; }
        public IEnumerable<ContactPhoneNumber> PhoneNumbers { get; internal set; }
        public Stream GetPicture() { return PicturePath == null ? null : new MemoryStream(File.ReadAllBytes(PicturePath)); }
    }

    public class ContactsSearchEventArgs : EventArgs
    {
        internal ContactsSearchEventArgs(IEnumerable<Contact> results) { Results = results; }
        public IEnumerable<Contact> Results { get; }
    }

    /// <summary>Searches the address book file; the results follow through the dispatcher.</summary>
    public class Contacts
    {
        public event EventHandler<ContactsSearchEventArgs> SearchCompleted;

        public void SearchAsync(string filter, FilterKind filterKind, object state)
        {
            // The filter, its kind and the state are ignored: every contact in the file is
            // returned, where the phone returns only matches.
            var results = Device.AddressBook();
            Dispatcher.UI.BeginInvoke(() => SearchCompleted?.Invoke(this, new ContactsSearchEventArgs(results)));
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    public class LicenseInformation
    {
        /// <summary>A trial, unless a test has set the stand-in licensed.</summary>
        public bool IsTrial() { return !Device.Licensed; }
    }
}

namespace Coding4Fun.Phone.Controls
{
    public class ToastPrompt : Control
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public int MillisecondsUntilHidden { get; set; }
        /// <summary>
        /// MillisecondsUntilHidden is not used; the toast is just written as a line.
        /// </summary>
        public void Show() { Device.Show("Toast: " + (Title == null ? "" : Title + ": ") + Message); }
    }
}
