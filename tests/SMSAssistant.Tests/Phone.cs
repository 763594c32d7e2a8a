using System;
using System.IO;
using System.Linq;
using SMSAssistant.Model;
using StandIn;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace SMSAssistant.Tests
{
    /// <summary>Starts the message app on a new stand-in phone, as the phone does.</summary>
    internal static class Phone
    {
        public static readonly Contact Ann = new Contact { DisplayName = "Ann Lee", PhoneNumber = "555-0101" };

        /// <summary>The app's own isolated storage, as on the phone: the test host is the same
        /// program for both apps' tests, so the store is put under this test's output.</summary>
        static Phone()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(AppContext.BaseDirectory, "phone"));
        }

        /// <summary>A new phone holding these messages and backup records; the user's answers are read in turn.</summary>
        public static PhoneHost Start(string answers = "", params object[] stored)
        {
            NewPhone(stored);
            Device.In = new StringReader(answers);
            var host = new PhoneHost(typeof(App).Assembly);
            host.Start();
            return host;
        }

        /// <summary>A new phone, its address book, a fresh drive and a database holding these rows.</summary>
        public static void NewPhone(params object[] stored)
        {
            Device.Reset();
            Device.Out = TextWriter.Null;
            Device.AddressBookFile = Path.Combine(Path.GetTempPath(), "sms-contacts.txt");
            File.WriteAllLines(Device.AddressBookFile, new[] { "Ann Lee;555-0101", "Bob Stone;555-0202" });
            Device.DriveFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "drive-" + Guid.NewGuid())).FullName;
            using (var db = Db())
            {
                db.Messages.InsertAllOnSubmit(stored.OfType<Message>());
                db.Backups.InsertAllOnSubmit(stored.OfType<Backup>());
                db.SubmitChanges();
            }
        }

        public static MessageDataContext Db()
        {
            var db = new MessageDataContext(MessageDataContext.DBConnectionString);
            if (!db.DatabaseExists()) db.CreateDatabase();
            return db;
        }

        /// <summary>A message of the given contact (copied, so each phone gets its own row), created minutes ago.</summary>
        public static Message Msg(string content, Contact contact = null, int minutesAgo = 0)
        {
            return new Message
            {
                Content = content,
                CreateTime = DateTime.UtcNow.AddMinutes(-minutesAgo),
                Contact = contact == null ? null : new Contact { DisplayName = contact.DisplayName, PhoneNumber = contact.PhoneNumber }
            };
        }

        public static Backup Record(string file, int count = 1, int daysAgo = 0)
        {
            return new Backup { FileID = "file.smsassistantbackup/" + file, BackupFileUrl = file, MessageCount = count, BackupTime = DateTime.UtcNow.AddDays(-daysAgo) };
        }

        /// <summary>Messages in a drive file of the backup folder, as the app writes them.</summary>
        public static string DriveFile(string name, params Message[] messages)
        {
            string folder = Directory.CreateDirectory(Path.Combine(Device.DriveFolder, "smsassistantbackup")).FullName;
            using (var file = File.Create(Path.Combine(folder, name))) BackUpView.Serialize(file, messages.ToList());
            return Path.Combine(folder, name);
        }

        public static string[] Listed()
        {
            return App.ViewModel.Items.Select(i => i.Message.Content).ToArray();
        }

        public static string Box(string text, string caption = "", string answer = "OK")
        {
            return "MessageBox: " + text + " [" + caption + "] -> " + answer;
        }
    }
}
