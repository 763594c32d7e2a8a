using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using SMSAssistant.Model;
using SMSAssistant.Resources;
using SMSAssistant.ViewModels;
using StandIn;
using Xunit;

namespace SMSAssistant.Tests
{
    public class BackupTests
    {
        /// <summary>The backup page opened from the main page's menu, signed in or not.</summary>
        private static BackUpView Open(PhoneHost host, bool signIn = true)
        {
            // Menu item 1 of the main page leads to the backup page; IsType fails the test if the
            // tap landed on any other page.
            host.Tap(host.Page.ApplicationBar.MenuItems[1]);
            var page = Assert.IsType<BackUpView>(host.Page);
            if (signIn) host.Tap(page.signinBtn);
            return page;
        }

        private static BackupViewModel Model(BackUpView page)
        {
            // The page's DataContext is expected to be the BackupViewModel, so the tests read the
            // backup list and flags from it.
            return (BackupViewModel)page.DataContext;
        }

        [Fact]
        public void BackupPageListsBackupsNewestFirstAndSigningInGreetsTheUser()
        {
            // Only a.TXT gets this early UTC time, so b.TXT, listed first, is the newer record.
            var at = new DateTime(2012, 5, 1, 8, 0, 0, DateTimeKind.Utc);
            var old = Phone.Record("a.TXT", 3);
            old.BackupTime = at;
            var host = Phone.Start("", old, Phone.Record("b.TXT", 5));
            var page = Open(host, false);
            Assert.Equal(new[] { "b.TXT", "a.TXT" }, Model(page).Backups.Select(b => b.BackupFileUrl));
            // The text shows the backup time in local time, so the expected string converts the
            // same instant with ToLocalTime and holds in any time zone.
            Assert.Equal("All your 3 messages were backuped at " + at.ToLocalTime() + ".", Model(page).Backups[1].ToString());
            Assert.True(Model(page).HasBack);
            // Before sign-in the application bar is hidden; the tap below must make it visible.
            Assert.False(page.ApplicationBar.IsVisible);

            host.Tap(page.signinBtn);
            Assert.Equal("Hi," + Environment.UserName, page.userName.Text);
            Assert.True(page.ApplicationBar.IsVisible);
        }

        [Fact]
        public void CreatingABackupNeedsSignInAndMessages()
        {
            var host = Phone.Start();
            var page = Open(host, false);
            // Without sign-in, the create button is refused first; after sign-in, an app with no
            // messages is refused for that reason instead.
            host.Tap(page.ApplicationBar.Buttons[0]);
            Assert.Equal(Phone.Box(Resource.SigninRequired), Device.Shown.Last());

            host.Tap(page.signinBtn);
            host.Tap(page.ApplicationBar.Buttons[0]);
            Assert.Equal(Phone.Box("No message to backup"), Device.Shown.Last());
        }

        [Fact]
        public void CreatingABackupWritesAllMessagesToANewDriveFileAndListsItFirst()
        {
            // The old record has no drive file, so after the backup the drive folder holds exactly
            // the one new file, which Single checks.
            var host = Phone.Start("", Phone.Msg("one", Phone.Ann), Phone.Msg("two"), Phone.Record("old.TXT", daysAgo: 1));
            var page = Open(host);
            host.Tap(page.ApplicationBar.Buttons[0]);

            Assert.Equal("Toast: " + Resource.BackupCreated, Device.Shown.Last());
            var made = Model(page).Backups[0];
            Assert.Equal(2, made.MessageCount);
            string file = Assert.Single(Directory.GetFiles(Path.Combine(Device.DriveFolder, "smsassistantbackup")));
            Assert.Equal("file.smsassistantbackup/" + Path.GetFileName(file), made.FileID);
            using (var stream = File.OpenRead(file))
                Assert.Equal(new[] { "one", "two" }, ((List<Message>)BackUpView.Deserialize(stream, typeof(List<Message>))).Select(m => m.Content).OrderBy(c => c));
            // The database keeps the old record and adds the new one, giving 2.
            using (var db = Phone.Db()) Assert.Equal(2, db.Backups.Count());
        }

        [Fact]
        public void SyncMergesTheDriveFilesAndWithoutFolderOrFilesShowsNoBackup()
        {
            var host = Phone.Start("", Phone.Record("kept.TXT", 4, 2), Phone.Record("gone.TXT", 1, 1));
            var page = Open(host);
            // The first sync runs with no drive folder, the second with an empty folder; each must
            // give the NoBackup toast.
            host.Tap(page.ApplicationBar.Buttons[2]);
            Directory.CreateDirectory(Path.Combine(Device.DriveFolder, "smsassistantbackup"));
            host.Tap(page.ApplicationBar.Buttons[2]);
            Assert.Equal(new[] { "Toast: " + Resource.NoBackup, "Toast: " + Resource.NoBackup }, Device.Shown.Where(l => l.StartsWith("Toast")));

            Phone.DriveFile("kept.TXT");
            Phone.DriveFile("new.TXT");
            host.Tap(page.ApplicationBar.Buttons[2]);
            // kept.TXT keeps the count 4 from its record, new.TXT has no record and gets 0, and
            // gone.TXT, having no drive file, drops out of the list.
            Assert.Equal(new[] { "file.smsassistantbackup/kept.TXT:4", "file.smsassistantbackup/new.TXT:0" },
                page.backupList.Items.Cast<Backup>().Select(b => b.FileID + ":" + b.MessageCount).OrderBy(b => b));
        }

        [Fact]
        public void DeleteRemovesTheSelectedBackupsAfterConfirmationAlsoWhenTheFileIsGone()
        {
            var host = Phone.Start("", Phone.Record("a.TXT"), Phone.Record("gone.TXT"), Phone.Record("c.TXT"));
            string a = Phone.DriveFile("a.TXT");
            var page = Open(host);
            host.Tap(page.ApplicationBar.Buttons[1]);
            Assert.Equal(Phone.Box(Resource.SelectABackupRequired), Device.Shown.Last());

            // a.TXT has a drive file and gone.TXT has none, so the delete is checked both with and
            // without a file to remove.
            foreach (var b in page.backupList.Items.Cast<Backup>().Where(b => b.BackupFileUrl != "c.TXT")) page.backupList.SelectedItems.Add(b);
            host.Tap(page.ApplicationBar.Buttons[1]);
            // The first tap confirmed and deleted the selection; this second tap finds nothing
            // selected and is refused again.
            host.Tap(page.ApplicationBar.Buttons[1]);
            Assert.Equal(Phone.Box(Resource.SelectABackupRequired), Device.Shown.Last());

            Assert.Contains(Phone.Box(Resource.ConfirmToDelete), Device.Shown);
            Assert.False(File.Exists(a));
            Assert.Equal(new[] { "c.TXT" }, Model(page).Backups.Select(b => b.BackupFileUrl));
            using (var db = Phone.Db()) Assert.Equal("c.TXT", db.Backups.Single().BackupFileUrl);
        }

        [Fact]
        public void RestoreNeedsSignInThenReplacesAllMessagesWithTheBackup()
        {
            var host = Phone.Start("", Phone.Msg("current"), Phone.Record("r.TXT"));
            Phone.DriveFile("r.TXT", Phone.Msg("saved", Phone.Ann), Phone.Msg("kept"));
            var page = Open(host, false);
            // A free-standing Button whose DataContext is the first backup stands in for that
            // backup's restore button; the first tap names the page's Button_Click handler.
            var restore = new Button { DataContext = Model(page).Backups[0] };
            host.Tap(restore, "Button_Click");
            Assert.Equal(Phone.Box(Resource.SigninRequired), Device.Shown.Last());

            host.Tap(page.signinBtn);
            host.Tap(restore);
            // The confirmation is the line before the last, because the restore toast follows it.
            Assert.Equal(Phone.Box(Resource.ConfirmToRestore), Device.Shown[Device.Shown.Count - 2]);
            Assert.Equal("Toast: " + Resource.RestroedToBackup, Device.Shown.Last());
            // The message that existed before, "current", must be gone; the restored messages keep
            // their contact, whose display name is appended for comparison.
            using (var db = Phone.Db()) Assert.Equal(new[] { "kept", "saved:Ann Lee" }, db.Messages.Select(m => m.Content + (m.Contact == null ? "" : ":" + m.Contact.DisplayName)).OrderBy(c => c));
        }
    }
}
