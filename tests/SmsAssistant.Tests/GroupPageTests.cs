/*
 * Exercises the page listing one group's members and the picker for adding members, both reached
 * from a group on the main page. Each test starts from a group made by Phone.StartWithGroup and
 * located with Phone.ShowGroups. Pages are driven by invoking named event handlers on controls
 * built in the test. Results are read from the persons, groups and relations tables through
 * ToDataContext, from the composer and tile lines in Device.Shown, and from the pages' own lists.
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
    public class GroupPageTests
    {
        private static GroupPersonsPage Open(PhoneHost host, Group group)
        {
            // Tapping a group's name through TextBlock_MouseLeftButtonUp opens that group's member
            // page.
            host.Tap(new TextBlock { DataContext = group }, "TextBlock_MouseLeftButtonUp");
            return (GroupPersonsPage)host.Page;
        }

        [Fact]
        public void AGroupPageListsItsMembersAndSendsToTheTickedOnes()
        {
            var host = Phone.StartWithGroup("Friends", false, "Bob Stone", "Ann Lee");
            using (var db = new ToDataContext(ToDataContext.DBConnectionString))
            {
                // Dan Ray is written straight into the persons table with the group's name, and
                // the page below lists him, so membership is read from that column.
                db.Persons.InsertOnSubmit(new Person { PersonName = "Dan Ray", MobileNumber = "0203", Groupname = "Friends", Pic_uri = MainPage.DefaultImge });
                db.SubmitChanges();
            }
            var page = Open(host, Phone.ShowGroups(host, "Friends"));
            var list = (ContactsData)host.Find<LongListSelector>("PeopleListSelector").ItemsSource;
            // Members are grouped by their first letter. Bob Stone appears twice, once per number;
            // the tile test's composer line shows both 555-0202 and 555-0203.
            Assert.Equal(new[] { "A:Ann Lee", "B:Bob Stone", "B:Bob Stone", "D:Dan Ray" }, list.SelectMany(g => g.Select(p => g.Key + ":" + p.DisplayName)));
            var send = (ApplicationBarIconButton)page.ApplicationBar.Buttons[0];
            // Send stays disabled until a box is ticked.
            Assert.False(send.IsEnabled);

            // A checkbox's Tag carries the number to send to, and the composer gets each number
            // followed by a semicolon.
            var bob = new CheckBox { Tag = "555-0203" };
            host.Tap(bob, "CbSelected_Click");
            host.Tap(send);
            Assert.Equal("SMS To=555-0203; Body=", Device.Shown.Last());
            var dan = new CheckBox { Tag = "0203" };
            host.Tap(dan, "CbSelected_Click");
            // A second tap unticks Dan, so 0203 leaves the recipients while Bob's 555-0203 stays;
            // the two differ only in the prefix, and only the exact number is removed.
            host.Tap(dan);
            host.Tap(send);
            Assert.Equal("SMS To=555-0203; Body=", Device.Shown.Last());
            // Unticking the last box disables send again.
            host.Tap(bob);
            Assert.False(send.IsEnabled);
            host.Tap(bob);
            // Bob is ticked again before Resume, yet send is disabled afterwards, so reactivation
            // clears the ticks.
            host.Resume();
            Assert.False(send.IsEnabled);

            host.Back();
            Phone.AddGroup(host, "Empty");
            Open(host, ((MainPage)host.Page).GroupList.Last());
            // An empty group's page shows the tbkEmpty text.
            Assert.Equal(Visibility.Visible, host.Find<TextBlock>("tbkEmpty").Visibility);
        }

        [Fact]
        public void RemovingAMemberUngroupsItsRowsAndTheMainPageReloads()
        {
            var host = Phone.StartWithGroup("Friends", true, "Bob Stone", "Ann Lee");
            using (var db = new ToDataContext(ToDataContext.DBConnectionString))
            {
                // old gets its GroupID only when the first SubmitChanges runs, so its relation is
                // added in a second batch. Bob ends up related to both Old and Friends.
                var old = new Group { GroupName = "Old" };
                db.Groups.InsertOnSubmit(old);
                db.Relations.DeleteOnSubmit(db.Relations.Single(r => r.PersonName == "Bob Stone"));
                db.SubmitChanges();
                db.Relations.InsertOnSubmit(new Relation { GroupID = old.GroupID, PersonName = "Bob Stone" });
                db.Relations.InsertOnSubmit(new Relation { GroupID = db.Groups.First().GroupID, PersonName = "Bob Stone" });
                db.SubmitChanges();
            }
            var friends = Phone.ShowGroups(host, "Friends");
            host.Tap(new MenuItem { DataContext = friends }, "menuPinToStart_Click");
            var page = Open(host, friends);
            // Removing Bob from Friends deletes only that relation, so Old keeps him, while both
            // of his person rows are set to Ungrouped.
            host.Tap(new MenuItem { DataContext = page.PersonsList.First(p => p.DisplayName == "Bob Stone") }, "menuDelete_Click");

            using (var db = new ToDataContext(ToDataContext.DBConnectionString))
            {
                Assert.All(db.Persons.Where(p => p.PersonName == "Bob Stone"), p => Assert.Equal(AppResources.Ungrouped, p.Groupname));
                Assert.Equal(new[] { "Ann Lee:Friends", "Bob Stone:Old" }, db.Relations.Select(r => r.PersonName + ":" + db.Groups.Single(g => g.GroupID == r.GroupID).GroupName));
            }
            // The pinned tile is updated to the remaining member count, 1, which is Ann.
            Assert.Equal("Tile updated /ShellPage.xaml?groupid=" + friends.GroupID + " Title=Friends Count=1", Device.Shown.Last());
            Assert.Single(page.PersonsList);

            host.Back();
            var main = (MainPage)host.Page;
            // The main page reloads in the background, so the host runs until all five person rows
            // are back.
            host.Until(() => main.PersonsList.Count == 5);
            Assert.All(main.PersonsList.Where(p => p.DisplayName == "Bob Stone"), p => Assert.Equal(AppResources.Ungrouped, p.GroupName));
        }

        [Fact]
        public void AddedMembersJoinTheGroupAndAreListedBackOnItsPage()
        {
            var host = Phone.StartWithGroup("Friends", true, "Ann Lee");
            var friends = Phone.ShowGroups(host, "Friends");
            host.Tap(new MenuItem { DataContext = friends }, "menuPinToStart_Click");
            var page = Open(host, friends);
            // Button 1 opens the picker, which lists people outside the group, each name once.
            host.Tap(page.ApplicationBar.Buttons[1]);
            var pick = (PersonListPage)host.Page;
            Assert.Equal(new[] { "Bob Stone", "Carl Wu", "张伟" }, pick.PersonsList.Select(p => p.DisplayName));
            host.Tap(new CheckBox { Tag = pick.PersonsList.Single(p => p.DisplayName == "Carl Wu").PersonID }, "CbSelected_Click");
            // Carl Wu is ticked before Resume. The tile count of 4 below comes from Ann, Bob's two
            // rows and the one other person added, which shows that Carl's tick was dropped.
            host.Resume();

            foreach (string name in new[] { "张伟", "Bob Stone" })
            {
                host.Tap(new CheckBox { Tag = pick.PersonsList.Single(p => p.DisplayName == name).PersonID }, "CbSelected_Click");
            }
            // Button 0 adds the ticked people. It sets their group name, adds their relations,
            // updates the tile, and returns to the same group page, which now lists them.
            host.Tap(pick.ApplicationBar.Buttons[0]);

            using (var db = new ToDataContext(ToDataContext.DBConnectionString))
            {
                Assert.Equal("Friends", db.Persons.Single(p => p.PersonName == "张伟").Groupname);
                Assert.Equal(friends.GroupID, db.Relations.Single(r => r.PersonName == "张伟").GroupID);
                Assert.Equal(friends.GroupID, db.Relations.Single(r => r.PersonName == "Bob Stone").GroupID);
            }
            Assert.Contains("Tile updated /ShellPage.xaml?groupid=" + friends.GroupID + " Title=Friends Count=4", Device.Shown);
            Assert.Same(page, host.Page);
            Assert.Contains(page.PersonsList, p => p.DisplayName == "张伟");
        }

        [Fact]
        public void TrialRefusesMoreThanTenNewMembers()
        {
            // Eleven address book entries, P1 to P11, with numbers 555-0 to 555-10.
            var names = Enumerable.Range(1, 11).Select(i => "P" + i).ToArray();
            var host = Phone.Start(addressBook: Phone.AddressBook(names.Select((n, i) => n + ";555-" + i).ToArray()));
            Phone.ShowGroups(host);
            Phone.AddGroup(host, "Many");
            Open(host, ((MainPage)host.Page).GroupList.Single());
            host.Tap(host.Page.ApplicationBar.Buttons[1]);
            var pick = (PersonListPage)host.Page;
            foreach (var p in pick.PersonsList) host.Tap(new CheckBox { Tag = p.PersonID }, "CbSelected_Click");
            // Adding all eleven is refused with the member-limit box, and the picker stays open.
            host.Tap(pick.ApplicationBar.Buttons[0]);

            Assert.Equal("MessageBox: " + AppResources.TrialPrompt + " [" + AppResources.GroupMemberLimit + "] -> OK", Device.Shown.Last());
            Assert.Same(pick, host.Page);
        }

        [Fact]
        public void TheJumpListScrollsToThePickedLetterAndCloses()
        {
            var host = Phone.StartWithGroup("Friends", false, "Bob Stone");
            // The same jump check runs on the main page, on a group page and on the picker.
            foreach (var step in new System.Action[]
            {
                () => { },
                () => Open(host, Phone.ShowGroups(host, "Friends")),
                () => host.Tap(host.Page.ApplicationBar.Buttons[1])
            })
            {
                step();
                var selector = host.Find<LongListSelector>("PeopleListSelector");
                // Index 2 is B on every page, even the group page that holds only Bob, so the
                // letter groups do not depend on which names are present. A jump logs open, scroll
                // and close in that order.
                host.JumpTo(selector, ((ContactsData)selector.ItemsSource)[2]);
                Assert.Equal(new[] { "Jump list opened", "Scroll to B", "Jump list closed" }, Device.Shown.Skip(Device.Shown.Count - 3));
            }
        }
    }
}
