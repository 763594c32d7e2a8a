using System;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using StandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SmsAssistant.Tests
{
    /// <summary>Starts the group app on the stand-in phone, as the phone does.</summary>
    internal static class Phone
    {
        public static PhoneHost Start(string answers = "", string addressBook = "Contacts.txt", bool newPhone = true, string page = "/MainPage.xaml", bool licensed = false)
        {
            if (newPhone) Device.Reset();
            if (licensed) Device.Licensed = true;
            Device.Out = TextWriter.Null;
            Device.In = new StringReader(answers);
            Device.AddressBookFile = Path.Combine(AppContext.BaseDirectory, addressBook);
            var host = new PhoneHost(typeof(App).Assembly);
            host.Start(page);
            return host;
        }

        /// <summary>A started app (on the sample address book) with a group of these members,
        /// stored as the app stores them.</summary>
        public static PhoneHost StartWithGroup(string group, bool licensed, params string[] members)
        {
            Start(licensed: licensed).Close();
            using (var db = new ToDataContext(ToDataContext.DBConnectionString))
            {
                var g = new Group { GroupName = group };
                db.Groups.InsertOnSubmit(g);
                db.SubmitChanges();
                foreach (Person p in db.Persons.Where(p => members.Contains(p.PersonName))) p.Groupname = group;
                foreach (string m in members) db.Relations.InsertOnSubmit(new Relation { GroupID = g.GroupID, PersonName = m });
                db.SubmitChanges();
            }
            return Start(newPhone: false);
        }

        public static T Find<T>(this PhoneHost host, string name)
        {
            return (T)host.Page.FindName(name);
        }

        /// <summary>Shows the group pivot and returns the named group of its list.</summary>
        public static Group ShowGroups(PhoneHost host, string name = null)
        {
            host.Do(() => host.Find<Pivot>("PtSMS").SelectedIndex = 1);
            return ((MainPage)host.Page).GroupList.FirstOrDefault(g => g.GroupName == name);
        }

        /// <summary>Adds a group on the group pivot: add button, name, OK.</summary>
        public static void AddGroup(PhoneHost host, string name)
        {
            host.Tap(host.Page.ApplicationBar.Buttons[1]);
            EditGroupName(host, name);
        }

        /// <summary>Types the name into the open group editor and taps OK.</summary>
        public static void EditGroupName(PhoneHost host, string name)
        {
            host.Do(() => host.Find<TextBox>("tbGroupname").Text = name);
            host.Tap(host.Find<Button>("btnOk"));
        }

        /// <summary>An address book file of the given lines.</summary>
        public static string AddressBook(params string[] lines)
        {
            string file = Path.Combine(Path.GetTempPath(), "contacts-" + Guid.NewGuid() + ".txt");
            File.WriteAllLines(file, lines);
            return file;
        }
    }
}
