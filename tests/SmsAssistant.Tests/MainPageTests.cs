/*
 * Each test drives the main page through the host's taps and then checks the last lines that
 * Device.Shown records: composed SMS recipients, message boxes, browser addresses and the review
 * launch. Phone.Start resets the shared static Device and loads the sample address book, so every
 * test begins from the same contacts. StartWithGroup first seeds a group into the database and
 * then restarts the app on that stored data. Parallel runs are turned off for the assembly because
 * all tests share Device.
 */
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using StandIn;
using Xunit;

namespace SmsAssistant.Tests
{
    public class MainPageTests
    {
        [Fact]
        public void TickedContactsGoToTheComposerAndUntickingTakesThemOut()
        {
            var host = Phone.Start();
            var page = (MainPage)host.Page;
            // Only the Tag is set, holding Carl's PersonID; the handler named in the next call
            // receives this checkbox and works from that ID.
            var carl = new CheckBox { Tag = page.PersonsList.Single(p => p.DisplayName == "Carl Wu").PersonID };
            host.Tap(carl, "CbSelected_Click");
            host.Tap(new CheckBox { Tag = page.PersonsList.Single(p => p.DisplayName == "Ann Lee").PersonID }, "CbSelected_Click");
            host.Tap(page.ApplicationBar.Buttons[0]);
            // Numbers follow the order the contacts were ticked, Carl's 555-0404 before Ann's
            // 555-0101, and each number ends with ';'.
            Assert.Equal("SMS To=555-0404;555-0101; Body=", Device.Shown.Last());

            // A second tap on Carl's checkbox unticks him, so only Ann's number is left.
            host.Tap(carl);
            host.Tap(page.ApplicationBar.Buttons[0]);

            Assert.Equal("SMS To=555-0101; Body=", Device.Shown.Last());
        }

        [Fact]
        public void SelectAllPutsEveryNumberInAndAgainEmptiesIt()
        {
            var host = Phone.Start();
            var page = (MainPage)host.Page;
            host.Tap(page.ApplicationBar.Buttons[1]);
            host.Tap(page.ApplicationBar.Buttons[0]);
            // The recipients are cut out by taking the "To=..." word, dropping "To=" and splitting
            // on ';'. The trailing ';' leaves an empty entry that sorts first, and sorting makes
            // the check independent of order.
            Assert.Equal(new[] { "", "138-0000-1111", "555-0101", "555-0202", "555-0203", "555-0404" },
                Device.Shown.Last().Split(' ')[1].Substring(3).Split(';').OrderBy(n => n));

            // A second tap on select all clears every tick, so the recipient list is empty.
            host.Tap(page.ApplicationBar.Buttons[1]);
            host.Tap(page.ApplicationBar.Buttons[0]);
            Assert.Equal("SMS To= Body=", Device.Shown.Last());
        }

        [Fact]
        public void ResyncImportsTheAddressBookAgainAndGivesNamesTheirGroupBack()
        {
            var host = Phone.StartWithGroup("Friends", false, "Bob Stone");
            // The address book is replaced after the app has started, so only the resync picks up
            // Bob's two numbers and the new Dan Ray.
            Device.AddressBookFile = Phone.AddressBook("Bob Stone;555-0202,555-0203", "Dan Ray;555-0505");
            host.Tap(host.Page.ApplicationBar.MenuItems[0]);

            using (var db = new ToDataContext(ToDataContext.DBConnectionString))
            {
                // Each number becomes its own row. Both of Bob's rows get Friends back from the
                // stored relation, and Dan, who has none, is Ungrouped.
                Assert.Equal(new[] { "Bob Stone:Friends", "Bob Stone:Friends", "Dan Ray:" + AppResources.Ungrouped },
                    db.Persons.Select(p => p.PersonName + ":" + p.Groupname));
            }
            // The page list is rebuilt with one entry per row.
            Assert.Equal(3, ((MainPage)host.Page).PersonsList.Count);
        }

        [Fact]
        public void TickedGroupsSendToEveryMemberAndNothingTickedShowsNoContact()
        {
            var host = Phone.StartWithGroup("Friends", false, "Bob Stone", "Ann Lee");
            var friends = Phone.ShowGroups(host, "Friends");
            host.Tap(host.Page.ApplicationBar.Buttons[0]);
            // With no group ticked, composing shows the NoContact text under the Prompt caption,
            // answered with OK.
            Assert.Equal("MessageBox: " + AppResources.NoContact + " [" + AppResources.Prompt + "] -> OK", Device.Shown.Last());

            // The group is taken from the checkbox's DataContext, not from its Tag.
            host.Tap(new CheckBox { DataContext = friends }, "CheckBox_Click");
            host.Tap(host.Page.ApplicationBar.Buttons[0]);
            Assert.Equal("SMS To=555-0101;555-0202;555-0203; Body=", Device.Shown.Last());
        }

        [Fact]
        public void AboutOpensTheComposersAndTheBrowser()
        {
            var host = Phone.Start();
            host.Tap(host.Page.ApplicationBar.MenuItems[2]);
            Assert.IsType<About>(host.Page);
            // The count is taken first so that only lines recorded by the About page's buttons are
            // checked.
            int before = Device.Shown.Count;
            foreach (string button in new[] { "ShareThis", "CommentUs", "MoreRALTADOR", "csmmmooo", "immmooo", "button1", "button2", "button3", "button4", "button5" })
            {
                host.Tap(host.Page.FindName(button));
            }

            var shown = Device.Shown.Skip(before).ToList();
            Assert.StartsWith("Email To= Subject=Share Game Body=Dear friends", shown[0]);
            Assert.Equal("Email To=cs@raltador.example Subject= Body=", shown[3]);
            // Only "Browser " lines are compared, with that eight-character prefix removed, in the
            // order they were opened.
            Assert.Equal(new[] { "http://www.immmooo.example/", "http://www.immmooo.example", "http://www.immmooo.example", "http://www.flickr.com/photos/immmooo/",
                "http://feeds.feedburner.com/raltador", "http://www.youtube.com/user/iRALTADOR", "http://www.facebook.com/pages/RALTADOR/27647920465", "http://www.twitter.com/immmooo" },
                shown.Where(l => l.StartsWith("Browser ")).Select(l => l.Substring(8)));
        }

        [Fact]
        public void RateTheAppOpensTheMarketplaceReview()
        {
            var host = Phone.Start();
            // The second menu item is rate the app.
            host.Tap(host.Page.ApplicationBar.MenuItems[1]);

            Assert.Equal("Marketplace review", Device.Shown.Last());
        }
    }
}
