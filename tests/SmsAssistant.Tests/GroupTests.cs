/*
 * Covers the groups on the main page: adding, naming, renaming, deleting and pinning them, and the
 * pinned tile that opens the composer for a group. Groups are edited through the cvsEdit panel and
 * through context-menu handlers invoked by name. Answers to message boxes are queued by replacing
 * Device.In. Effects are read from the groups, persons and relations tables, from
 * ShellTile.ActiveTiles, and from the tile, toast and message-box lines in Device.Shown. Trial and
 * licensed starts are compared where their behaviour differs.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using StandIn;
using Xunit;

namespace SmsAssistant.Tests
{
    public class GroupTests
    {
        [Fact]
        public void AddedGroupsAreStoredAndListedAndTrialRefusesAThird()
        {
            var host = Phone.Start();
            Phone.ShowGroups(host);
            Phone.AddGroup(host, "Friends");
            Phone.AddGroup(host, "Family");
            using (var db = new ToDataContext(ToDataContext.DBConnectionString))
            {
                // Groups are stored in the order they were added.
                Assert.Equal(new[] { "Friends", "Family" }, db.Groups.Select(g => g.GroupName));
            }
            Assert.Equal(2, host.Find<ListBox>("lbxGroup").Items.Count);

            // Button 1 opens the editor for a new group. With two groups already, the trial
            // refuses a third and the editor stays hidden.
            host.Tap(host.Page.ApplicationBar.Buttons[1]);
            Assert.Equal("MessageBox: " + AppResources.TrialPrompt + " [" + AppResources.GroupCountLimit + "] -> OK", Device.Shown.Last());
            Assert.Equal(Visibility.Collapsed, host.Find<Canvas>("cvsEdit").Visibility);
        }

        [Fact]
        public void GroupNamesMustBeGivenNewAndShort()
        {
            var host = Phone.StartWithGroup("Friends", false, "Bob Stone");
            var friends = Phone.ShowGroups(host, "Friends");
            // With a single group, the editor opens.
            host.Tap(host.Page.ApplicationBar.Buttons[1]);
            // A blank name is refused.
            Phone.EditGroupName(host, " ");
            Assert.StartsWith("MessageBox: " + AppResources.GroupNameError, Device.Shown.Last());
            // friends differs from Friends only in case and is still refused as a repeat.
            Phone.EditGroupName(host, "friends");
            Assert.Equal("MessageBox: " + AppResources.GroupNameRe + " [" + AppResources.Prompt + "] -> OK", Device.Shown.Last());
            // The length check runs as the text changes, and the box is cut back to its first 11
            // characters, Old school followed by a space.
            host.Do(() => host.Find<TextBox>("tbGroupname").Text = "Old school friends");
            Assert.StartsWith("MessageBox: " + AppResources.GroupNameLengthError, Device.Shown.Last());
            Assert.Equal("Old school ", host.Find<TextBox>("tbGroupname").Text);

            host.Tap(host.Find<Button>("btnCancel"));
            host.Tap(new MenuItem { DataContext = friends }, "menuModify_Click");
            int shown = Device.Shown.Count;
            // Confirming a group's own, unchanged name does not count as a repeat: no box is shown
            // and the editor closes.
            host.Tap(host.Find<Button>("btnOk"));
            Assert.Equal(shown, Device.Shown.Count);
            Assert.Equal(Visibility.Collapsed, host.Find<Canvas>("cvsEdit").Visibility);
        }

        [Fact]
        public void RenamingAGroupRenamesItsMembersAndItsTile()
        {
            var host = Phone.StartWithGroup("Friends", true, "Bob Stone");
            var friends = Phone.ShowGroups(host, "Friends");
            host.Tap(new MenuItem { DataContext = friends }, "menuPinToStart_Click");
            host.Tap(new MenuItem { DataContext = friends }, "menuModify_Click");
            // Renaming also renames the members' rows and retitles the pinned tile. The main page
            // reloads in the background until five person rows are listed.
            Phone.EditGroupName(host, "Mates");
            host.Until(() => ((MainPage)host.Page).PersonsList.Count == 5);

            using (var db = new ToDataContext(ToDataContext.DBConnectionString))
            {
                Assert.Equal("Mates", db.Groups.Single().GroupName);
                Assert.Equal(new[] { "Mates", "Mates" }, db.Persons.Where(p => p.PersonName == "Bob Stone").Select(p => p.Groupname));
            }
            // Count=2 is Bob's two rows, now under Mates.
            Assert.Contains("Tile updated /ShellPage.xaml?groupid=" + friends.GroupID + " Title=Mates Count=2", Device.Shown);
            Assert.Equal("Toast: " + AppResources.Prompt + ": " + AppResources.UpShellTitlePrompt, Device.Shown.Last());

            host.Tap(new MenuItem { DataContext = friends }, "menuModify_Click");
            // A second rename through the same menu DataContext still reaches the stored group.
            Phone.EditGroupName(host, "Pals");
            using (var db = new ToDataContext(ToDataContext.DBConnectionString))
            {
                Assert.Equal("Pals", db.Groups.Single().GroupName);
            }
        }

        [Fact]
        public void DeletingAGroupWithMembersAsksFirst()
        {
            var host = Phone.StartWithGroup("Friends", true, "Bob Stone");
            var friends = Phone.ShowGroups(host, "Friends");
            // This tile's id text starts with this group's id (for id 1 it reads 10). It must
            // outlive the delete, so only the tile whose URI matches exactly is removed.
            var other = new System.Uri("/ShellPage.xaml?groupid=" + friends.GroupID + "0", System.UriKind.Relative);
            ShellTile.Create(other, new StandardTileData());
            host.Tap(new MenuItem { DataContext = friends }, "menuPinToStart_Click");
            var delete = new MenuItem { DataContext = friends };
            // Cancel is queued for the confirm box, so the first delete leaves the group and both
            // of its member rows.
            Device.In = new System.IO.StringReader("Cancel");
            host.Tap(delete, "menuDelete_Click");
            using (var db = new ToDataContext(ToDataContext.DBConnectionString))
            {
                Assert.Single(db.Groups);
                Assert.Equal(2, db.Persons.Count(p => p.Groupname == "Friends"));
            }

            // No answer is left for this prompt, and the delete goes through.
            host.Tap(delete);
            host.Until(() => ((MainPage)host.Page).PersonsList.Count == 5);
            using (var db = new ToDataContext(ToDataContext.DBConnectionString))
            {
                Assert.Empty(db.Groups);
                Assert.Empty(db.Relations);
                // Deleting drops the group and its relations and moves every member to Ungrouped.
                Assert.All(db.Persons, p => Assert.Equal(AppResources.Ungrouped, p.Groupname));
            }
            Assert.Empty(((MainPage)host.Page).GroupList);
            Assert.Contains("Tile deleted /ShellPage.xaml?groupid=" + friends.GroupID, Device.Shown);
            Assert.Equal(other, ShellTile.ActiveTiles.Single().NavigationUri);
        }

        [Fact]
        public void PinningIsRefusedInTrial()
        {
            var host = Phone.StartWithGroup("Friends", false, "Bob Stone");
            host.Tap(new MenuItem { DataContext = Phone.ShowGroups(host, "Friends") }, "menuPinToStart_Click");

            Assert.Equal("MessageBox: " + AppResources.TrialPrompt + " [" + AppResources.PinLimitPrompt + "] -> OK", Device.Shown.Last());
            Assert.Empty(ShellTile.ActiveTiles);
        }

        [Fact]
        public void LicensedPinningMakesATileAskingFirstForAnEmptyGroupAndUpdatesItWhenPinnedAgain()
        {
            var host = Phone.StartWithGroup("Friends", true, "Bob Stone");
            var friends = Phone.ShowGroups(host, "Friends");
            Phone.AddGroup(host, "Empty");
            // Cancel answers the prompt for pinning a group with no members, so no tile is made
            // for it; only Friends' tile exists at the end.
            Device.In = new System.IO.StringReader("Cancel");
            host.Tap(new MenuItem { DataContext = ((MainPage)host.Page).GroupList.Last() }, "menuPinToStart_Click");
            Assert.Equal("MessageBox: " + AppResources.PinNoMember + " [" + AppResources.Prompt + "] -> Cancel", Device.Shown.Last());

            var pin = new MenuItem { DataContext = friends };
            host.Tap(pin, "menuPinToStart_Click");
            Assert.Equal("Tile created /ShellPage.xaml?groupid=" + friends.GroupID + " Title=Friends Count=2", Device.Shown.Last());
            // Pinning an already pinned group updates its tile and toasts instead of adding a
            // second tile.
            host.Tap(pin);
            Assert.Equal("Tile updated /ShellPage.xaml?groupid=" + friends.GroupID + " Title=Friends Count=2", Device.Shown.Last());
            Assert.Contains("Toast: " + AppResources.Prompt + ": " + AppResources.UpShellTitlePrompt, Device.Shown);
            Assert.Single(ShellTile.ActiveTiles);
        }

        [Fact]
        public void APinnedTileOpensTheComposerToTheGroupAndRefreshesItsCount()
        {
            var host = Phone.StartWithGroup("Friends", true, "Bob Stone");
            var friends = Phone.ShowGroups(host, "Friends");
            host.Tap(new MenuItem { DataContext = friends }, "menuPinToStart_Click");
            // Closing ends this run, so the next Start launches the app from the tile on the same
            // phone (newPhone: false).
            host.Close();
            using (var db = new ToDataContext(ToDataContext.DBConnectionString))
            {
                // Ann joins Friends only through her person row, with no relation. The tile launch
                // counts her (Count=3) and sends to her too.
                db.Persons.First(p => p.PersonName == "Ann Lee").Groupname = "Friends";
                db.SubmitChanges();
            }

            var tile = Phone.Start(newPhone: false, page: "/ShellPage.xaml?groupid=" + friends.GroupID);
            Assert.Contains("SMS To=555-0101;555-0202;555-0203; Body=", Device.Shown);
            Assert.Equal("Tile updated /ShellPage.xaml?groupid=" + friends.GroupID + " Title=Friends Count=3", Device.Shown.Last());

            // Returning to the app after the composer ends it.
            tile.Resume();
            Assert.True(tile.Ended);
            Assert.StartsWith("App ended", Device.Shown.Last());

            int shown = Device.Shown.Count;
            // An unknown group id neither ends the app nor opens the composer.
            Assert.False(Phone.Start(newPhone: false, page: "/ShellPage.xaml?groupid=99").Ended);
            Assert.DoesNotContain(Device.Shown.Skip(shown), l => l.StartsWith("SMS"));
        }
    }
}
