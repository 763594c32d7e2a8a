/*
 * Checks the first import from the address book file into the database and isolated storage, and
 * that a later start reads the contacts back without the file. It also covers what the user sees
 * when the address book is empty.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using Microsoft.Phone.Controls;
using StandIn;
using Xunit;

namespace SmsAssistant.Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartImportsTheAddressBookAndTheNextStartReadsItBack()
        {
            string picture = Path.Combine(Path.GetTempPath(), "ann.jpg");
            File.WriteAllBytes(picture, new byte[] { 1, 2, 3 });
            // Each line is name;numbers;optional picture, with several numbers separated by
            // commas.
            string book = Phone.AddressBook("Ann Lee;555-0101;" + picture, "Bob Stone;555-0202,555-0203", "张伟;138-0000-1111");
            var host = Phone.Start(addressBook: book);

            using (var db = new ToDataContext(ToDataContext.DBConnectionString))
            {
                // There are four rows because Bob's two numbers become two rows.
                Assert.Equal(4, db.Persons.Count());
                Assert.All(db.Persons, p => Assert.Equal(AppResources.Ungrouped, p.Groupname));
                // The picture is copied into storage as Images\<name>.jpg.
                Assert.Equal("Images\\Ann Lee.jpg", db.Persons.First(p => p.PersonName == "Ann Lee").Pic_uri);
            }
            Assert.True(IsolatedStorageFile.GetUserStoreForApplication().FileExists("Images\\Ann Lee.jpg"));
            AssertListed(host);

            host.Close();
            // The storage is kept and the address book is empty, so the listed contacts can only
            // come from the database.
            AssertListed(Phone.Start(addressBook: Phone.AddressBook(), newPhone: false));
        }

        private static void AssertListed(PhoneHost host)
        {
            var list = (ContactsData)host.Find<LongListSelector>("PeopleListSelector").ItemsSource;
            Assert.Equal(27, list.Count);
            Assert.Equal(new[] { "Ann Lee" }, list.Single(g => g.Key == "A").Select(p => p.DisplayName));
            // Both of Bob's rows fall under B.
            Assert.Equal(2, list.Single(g => g.Key == "B").Count);
            Assert.Equal("张伟", list.Single(g => g.Key == "Z").Single().DisplayName);
        }

        [Fact]
        public void AnEmptyAddressBookShowsNoContact()
        {
            var host = Phone.Start(addressBook: Phone.AddressBook());

            // Contains is used because the message need not be the last line. The caption here is
            // empty.
            Assert.Contains("MessageBox: " + AppResources.NoContact + " [] -> OK", Device.Shown);
            Assert.Equal(AppResources.NoContact, host.Find<System.Windows.Controls.TextBlock>("LoadTbk").Text);
        }
    }
}
