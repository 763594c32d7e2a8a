/*
 * Drives the message list page through a PhoneHost, starting each test with Phone.Start on a phone
 * seeded with Phone.Msg rows. The first argument to Phone.Start queues the user's answers. Results
 * are read three ways: the items the shared App.ViewModel lists, the page the host lands on, and
 * the lines in Device.Shown for clipboard, toast, composer, call, tile and store actions.
 * App.ViewModel is static and shared, so these tests depend on running one at a time, as the
 * assembly setting in Phone arranges.
 */
using System.Linq;
using Microsoft.Phone.Controls;
using SMSAssistant.Resources;
using StandIn;
using Xunit;

namespace SMSAssistant.Tests
{
    public class MainPageTests
    {
        [Fact]
        public void StartListsSavedMessagesNewestFirstAndActivatedReloadsAnEmptyList()
        {
            // The rows are made 5, 0 and 9 minutes ago, so newest first gives new, old, older, not
            // the insert order.
            var host = Phone.Start("", Phone.Msg("old", minutesAgo: 5), Phone.Msg("new"), Phone.Msg("older", minutesAgo: 9));
            Assert.Equal(new[] { "new", "old", "older" }, Phone.Listed());

            // Button 0 leaves for the new-message page. Wiping the shared items and clearing
            // IsDataLoaded before Resume shows that reactivation reloads the list from the
            // database rather than keeping the old items.
            host.Tap(host.Page.ApplicationBar.Buttons[0]);
            App.ViewModel.Items.Clear();
            App.ViewModel.IsDataLoaded = false;
            host.Resume();
            Assert.IsType<NewMessageView>(host.Page);
            Assert.Equal(new[] { "new", "old", "older" }, Phone.Listed());
        }

        [Fact]
        public void SearchMatchesTitleContentContactNameOrNumberAndFocusClearsTheBox()
        {
            var party = Phone.Msg("at eight", minutesAgo: 1);
            party.Title = "Party";
            var host = Phone.Start("", Phone.Msg("lunch at noon", Phone.Ann), party);
            var page = (MainPage)host.Page;
            // Matching ignores case (NOON, ann) and also covers the contact's number. The text at
            // hits both rows, newer first, and an empty text lists everything again.
            foreach (var (text, found) in new[] { ("NOON", "lunch at noon"), ("ann", "lunch at noon"), ("0101", "lunch at noon"), ("Party", "at eight"), ("at", "lunch at noon,at eight"), ("", "lunch at noon,at eight") })
            {
                host.Do(() => page.searchBox.Text = text);
                host.Tap(page.btnSearch);
                Assert.Equal(found, string.Join(",", Phone.Listed()));
            }

            host.Do(() => page.searchBox.Text = "noon");
            // Focusing the box empties it, so the last query is not left in place.
            host.Do(() => page.searchBox.Focus());
            Assert.Equal("", page.searchBox.Text);
        }

        [Fact]
        public void TappingAMessageOpensItWithItsContactAndText()
        {
            var host = Phone.Start("", Phone.Msg("see you", Phone.Ann));
            // Selecting a row navigates with that message's id in the query, and the opened page
            // shows the row's contact and text.
            host.Do(() => ((MainPage)host.Page).messageList.SelectedIndex = 0);

            var page = Assert.IsType<NewMessageView>(host.Page);
            Assert.Equal("Navigate /NewMessageView.xaml?id=1", Device.Shown.Last(l => l.StartsWith("Navigate")));
            Assert.Equal("Ann Lee", page.ApplicationTitle.Content);
            Assert.Equal("see you", page.ContentPanel.Text);
        }

        [Fact]
        public void LongPressMenuCopiesForwardsCallsAndDeletes()
        {
            var host = Phone.Start("", Phone.Msg("see you", Phone.Ann), Phone.Msg("hello", minutesAgo: 1));
            // Each item's menu is built here and filled by invoking the cMenu_Opened handler by
            // name. menus[0] belongs to the newest row, see you with Ann.
            var menus = App.ViewModel.Items.Select(item => new ContextMenu { DataContext = item }).ToList();
            foreach (var menu in menus) host.Tap(menu, "cMenu_Opened");
            Assert.Equal(new object[] { "Copy", "Forward", "Delete", "Call", "Edit" }, menus[0].Items.Cast<MenuItem>().Select(i => i.Header));

            // Items 0, 1 and 3 are Copy, Forward and Call. Forward opens the composer with no
            // recipient and the message as its body.
            foreach (int i in new[] { 0, 1, 3 }) host.Tap(menus[0].Items[i]);
            Assert.Equal(new[] { "Clipboard: see you", "Toast: Copied", "SMS To= Body=see you", "Call Ann Lee 555-0101" }, Device.Shown.TakeLast(4));
            // The same item on the contactless hello row records no device action, so the log
            // length must not change.
            int shown = Device.Shown.Count;
            host.Tap(menus[1].Items[3]);
            Assert.Equal(shown, Device.Shown.Count);

            // Delete toasts, then removes the row both from the list and from the database.
            host.Tap(menus[0].Items[2]);
            Assert.Equal("Toast: " + Resource.DeleteMessageSucceed, Device.Shown.Last());
            Assert.Equal(new[] { "hello" }, Phone.Listed());
            using (var db = Phone.Db()) Assert.Equal("hello", db.Messages.Single().Content);
        }

        [Fact]
        public void PinningNewMessageMakesATileOnceThenOnlyToasts()
        {
            var host = Phone.Start();
            // The first pin creates the new-message tile, and a second pin finds that tile and
            // only toasts.
            host.Tap(host.Page.ApplicationBar.MenuItems[0]);
            Assert.Equal("Tile created /NewMessageView.xaml Title=new message Count=0", Device.Shown.Last());

            host.Tap(host.Page.ApplicationBar.MenuItems[0]);
            Assert.Equal("Toast: " + Resource.NewMessageAlreadyPined, Device.Shown.Last());
        }

        [Fact]
        public void RateTheAppOpensTheMarketplaceReview()
        {
            var host = Phone.Start();
            host.Tap(host.Page.ApplicationBar.MenuItems[2]);

            Assert.Equal("Marketplace review", Device.Shown.Last());
        }
    }
}
