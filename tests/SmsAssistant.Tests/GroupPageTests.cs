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
            host.Tap(new TextBlock { DataContext = group }, "TextBlock_MouseLeftButtonUp");
            return (GroupPersonsPage)host.Page;
        }

        [Fact]
        public void AGroupPageListsItsMembersAndSendsToTheTickedOnes()
        {
            var host = Phone.StartWithGroup("Friends", false, "Bob Stone", "Ann Lee");
            var page = Open(host, Phone.ShowGroups(host, "Friends"));
            var list = (ContactsData)host.Find<LongListSelector>("PeopleListSelector").ItemsSource;
            Assert.Equal(new[] { "A:Ann Lee", "B:Bob Stone", "B:Bob Stone" }, list.SelectMany(g => g.Select(p => g.Key + ":" + p.DisplayName)));
            var send = (ApplicationBarIconButton)page.ApplicationBar.Buttons[0];
            Assert.False(send.IsEnabled);

            var bob = new CheckBox { Tag = "555-0203" };
            host.Tap(bob, "CbSelected_Click");
            host.Tap(send);
            Assert.Equal("SMS To=555-0203; Body=", Device.Shown.Last());
            host.Tap(bob);
            Assert.False(send.IsEnabled);

            host.Back();
            Phone.AddGroup(host, "Empty");
            Open(host, ((MainPage)host.Page).GroupList.Last());
            Assert.Equal(Visibility.Visible, host.Find<TextBlock>("tbkEmpty").Visibility);
        }

        [Fact]
        public void RemovingAMemberUngroupsItsRowsAndTheMainPageReloads()
        {
            var host = Phone.StartWithGroup("Friends", true, "Bob Stone", "Ann Lee");
            var friends = Phone.ShowGroups(host, "Friends");
            host.Tap(new MenuItem { DataContext = friends }, "menuPinToStart_Click");
            var page = Open(host, friends);
            host.Tap(new MenuItem { DataContext = page.PersonsList.First(p => p.DisplayName == "Ann Lee") }, "menuDelete_Click");

            using (var db = new ToDataContext(ToDataContext.DBConnectionString))
            {
                Assert.Equal(AppResources.Ungrouped, db.Persons.Single(p => p.PersonName == "Ann Lee").Groupname);
                Assert.Equal("Bob Stone", db.Relations.Single().PersonName);
            }
            Assert.Equal("Tile updated /ShellPage.xaml?groupid=" + friends.GroupID + " Title=Friends Count=2", Device.Shown.Last());
            Assert.Equal(2, page.PersonsList.Count);

            host.Back();
            var main = (MainPage)host.Page;
            host.Until(() => main.PersonsList.Count == 5);
            Assert.Equal(AppResources.Ungrouped, main.PersonsList.Single(p => p.DisplayName == "Ann Lee").GroupName);
        }

        [Fact]
        public void AddedMembersJoinTheGroupAndAreListedBackOnItsPage()
        {
            var host = Phone.StartWithGroup("Friends", true, "Bob Stone");
            var friends = Phone.ShowGroups(host, "Friends");
            host.Tap(new MenuItem { DataContext = friends }, "menuPinToStart_Click");
            var page = Open(host, friends);
            host.Tap(page.ApplicationBar.Buttons[1]);
            var pick = (PersonListPage)host.Page;
            Assert.Equal(new[] { "Ann Lee", "Carl Wu", "张伟" }, pick.PersonsList.Select(p => p.DisplayName));

            host.Tap(new CheckBox { Tag = pick.PersonsList.Single(p => p.DisplayName == "张伟").PersonID }, "CbSelected_Click");
            host.Tap(pick.ApplicationBar.Buttons[0]);

            using (var db = new ToDataContext(ToDataContext.DBConnectionString))
            {
                Assert.Equal("Friends", db.Persons.Single(p => p.PersonName == "张伟").Groupname);
                Assert.Equal(friends.GroupID, db.Relations.Single(r => r.PersonName == "张伟").GroupID);
            }
            Assert.Contains("Tile updated /ShellPage.xaml?groupid=" + friends.GroupID + " Title=Friends Count=3", Device.Shown);
            Assert.Same(page, host.Page);
            Assert.Contains(page.PersonsList, p => p.DisplayName == "张伟");
        }

        [Fact]
        public void TrialRefusesMoreThanTenNewMembers()
        {
            var names = Enumerable.Range(1, 11).Select(i => "P" + i).ToArray();
            var host = Phone.Start(addressBook: Phone.AddressBook(names.Select((n, i) => n + ";555-" + i).ToArray()));
            Phone.ShowGroups(host);
            Phone.AddGroup(host, "Many");
            Open(host, ((MainPage)host.Page).GroupList.Single());
            host.Tap(host.Page.ApplicationBar.Buttons[1]);
            var pick = (PersonListPage)host.Page;
            foreach (var p in pick.PersonsList) host.Tap(new CheckBox { Tag = p.PersonID }, "CbSelected_Click");
            host.Tap(pick.ApplicationBar.Buttons[0]);

            Assert.Equal("MessageBox: " + AppResources.TrialPrompt + " [" + AppResources.GroupMemberLimit + "] -> OK", Device.Shown.Last());
            Assert.Same(pick, host.Page);
        }

        [Fact]
        public void TheJumpListScrollsToThePickedLetterAndCloses()
        {
            var host = Phone.StartWithGroup("Friends", false, "Bob Stone");
            foreach (var step in new System.Action[]
            {
                () => { },
                () => host.Tap(new TextBlock { DataContext = Phone.ShowGroups(host, "Friends") }, "TextBlock_MouseLeftButtonUp"),
                () => host.Tap(host.Page.ApplicationBar.Buttons[1])
            })
            {
                step();
                var selector = host.Find<LongListSelector>("PeopleListSelector");
                host.JumpTo(selector, ((ContactsData)selector.ItemsSource)[2]);
                Assert.Equal(new[] { "Jump list opened", "Scroll to B", "Jump list closed" }, Device.Shown.Skip(Device.Shown.Count - 3));
            }
        }
    }
}
