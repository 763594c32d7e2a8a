/*
 * Checks model and view-model rules directly, without pages. These cover text matching, cloning,
 * how contacts, senders and review times are shown, searching, merging backup records, restoring,
 * and the backup serializer round trip. Tests that touch storage first call Phone.NewPhone to seed
 * the database with the given messages or backup records, then read it back through Phone.Db.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SMSAssistant.Model;
using SMSAssistant.ViewModels;
using Xunit;

namespace SMSAssistant.Tests
{
    public class RuleTests
    {
        [Fact]
        public void MatchIsTrueForEmptyTextAndForTextInTitleContentContactNameOrNumber()
        {
            // Match is a substring test over title, content, contact name and number. Part finds
            // Party, 0101 finds 555-0101, and an empty text matches anything.
            var message = new Message { Title = "Party", Content = "at eight", Contact = Phone.Ann };
            Assert.True(message.Match(""));
            Assert.All(new[] { "Part", "eight", "Ann", "0101" }, text => Assert.True(message.Match(text)));
            Assert.False(message.Match("noon"));
        }

        [Fact]
        public void MatchWithoutAContactLooksAtTitleAndContentOnly()
        {
            // With no contact, Match does not fail; it looks at title and content only.
            var message = new Message { Title = "Party", Content = "at eight" };
            Assert.True(message.Match("eight"));
            Assert.False(message.Match("Ann"));
        }

        [Fact]
        public void CloneCopiesTextAndContactWithFreshTimesAndNoId()
        {
            var at = new DateTime(2012, 5, 1, 8, 0, 0, DateTimeKind.Utc);
            var message = new Message { Id = 7, Title = "t", Content = "c", Contact = Phone.Ann, CreateTime = at, ReceiveTime = at, LastReviewTime = at };
            // Clone keeps Title, Content, ReceiveTime and the very same Contact instance. It
            // leaves Id at 0, so the copy can be inserted as a new row, and stamps CreateTime and
            // LastReviewTime afresh.
            var copy = message.Clone();

            Assert.Equal((0, "t", "c", at), (copy.Id, copy.Title, copy.Content, copy.ReceiveTime.Value));
            Assert.Same(Phone.Ann, copy.Contact);
            Assert.True(copy.CreateTime > at && copy.LastReviewTime > at);
        }

        [Fact]
        public void ContactShowsNameAndNumberOrOnlyTheNumberWithoutAName()
        {
            Assert.Equal("Ann Lee#555-0101", Phone.Ann.ToString());
            Assert.Equal("555-0202", new Contact { PhoneNumber = "555-0202" }.ToString());
        }

        [Fact]
        public void LineOneIsMeForOutgoingTheContactOrUnknow()
        {
            // An outgoing message shows Me even when it has a contact. Otherwise it shows the
            // contact's name#number, or Unknow when there is none.
            Assert.Equal("Me", new ItemViewModel(new Message { Category = Category.OUT, Contact = Phone.Ann }).LineOne);
            Assert.Equal("Ann Lee#555-0101", new ItemViewModel(new Message { Contact = Phone.Ann }).LineOne);
            Assert.Equal("Unknow", new ItemViewModel(new Message()).LineOne);
        }

        [Fact]
        public void TimeToDisplayIsTheClockTodayTheDayThisMonthTheMonthOtherwiseAndEmptyWhenNeverReviewed()
        {
            // The invariant culture fixes the formats: HH:mm for today, M/d for another day of
            // this month, and the abbreviated month name otherwise.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            // The other day is yesterday, or the 2nd when today is the 1st, so it never leaves
            // this month. The other month is January 15, or February 15 when today is in January,
            // so it is never this month.
            DateTime today = DateTime.Today, otherDay = today.AddDays(today.Day == 1 ? 1 : -1);
            DateTime otherMonth = new DateTime(today.Year, today.Month == 1 ? 2 : 1, 15);
            // Times are stored as UTC and must be shown in local time: today at 7:05 local comes
            // out as 07:05.
            Func<DateTime?, string> shown = local => new ItemViewModel(new Message { LastReviewTime = local?.ToUniversalTime() }).TimeToDisplay;

            Assert.Equal("07:05", shown(today.AddHours(7).AddMinutes(5)));
            Assert.Equal(otherDay.Month + "/" + otherDay.Day, shown(otherDay));
            Assert.Equal(today.Month == 1 ? "Feb" : "Jan", shown(otherMonth));
            Assert.Equal("", shown(null));
        }

        [Fact]
        public void SearchFindsAMessageWithoutTitleOrContactByItsContent()
        {
            Phone.NewPhone(Phone.Msg("hello"));
            var model = new MainViewModel();
            // Search filters the listed items, and LineTwo carries the content. A message with no
            // title and no contact still matches by content and simply misses on Ann.
            model.Search("ell");
            Assert.Equal("hello", model.Items.Single().LineTwo);
            model.Search("Ann");
            Assert.Empty(model.Items);
        }

        [Fact]
        public void MergeBackupKeepsRecordsOnTheDriveDropsTheGoneAndAddsNewFiles()
        {
            Phone.NewPhone(Phone.Record("kept.TXT", 4), Phone.Record("gone.TXT"));
            var model = new BackupViewModel();
            // The stored records are kept.TXT with 4 messages and gone.TXT. The incoming list has
            // new.TXT and kept.TXT, both with count 0. gone.TXT is dropped, kept.TXT keeps its
            // stored count 4, and new.TXT is added, giving new:0 then kept:4 in the incoming
            // order.
            model.MergeBackup(new List<Backup> { Phone.Record("new.TXT", 0), Phone.Record("kept.TXT", 0, 5) });

            var expected = new[] { "file.smsassistantbackup/new.TXT:0", "file.smsassistantbackup/kept.TXT:4" };
            Assert.Equal(expected, model.Backups.Select(b => b.FileID + ":" + b.MessageCount));
            // The database holds the same two records; their order there is not checked.
            using (var db = Phone.Db()) Assert.Equal(expected.OrderBy(b => b), db.Backups.Select(b => b.FileID + ":" + b.MessageCount).OrderBy(b => b));
        }

        [Fact]
        public void RestoreReplacesEveryMessage()
        {
            Phone.NewPhone(Phone.Msg("a"), Phone.Msg("b", Phone.Ann));
            // Restore removes both existing rows and stores only the given message.
            new BackupViewModel().Restore(new List<Message> { Phone.Msg("restored", Phone.Ann) });

            using (var db = Phone.Db()) Assert.Equal("restored", db.Messages.Single().Content);
        }

        [Fact]
        public void SerializeAndDeserializeGiveTheMessagesBack()
        {
            var sent = Phone.Msg("hi", Phone.Ann);
            sent.Category = Category.OUT;
            sent.CreateTime = new DateTime(2012, 5, 1, 8, 0, 0, DateTimeKind.Utc);
            var stream = new MemoryStream();
            BackUpView.Serialize(stream, new List<Message> { sent, Phone.Msg("hello") });
            // The stream is rewound first; otherwise reading would start at its end.
            stream.Position = 0;
            var back = (List<Message>)BackUpView.Deserialize(stream, typeof(List<Message>));

            Assert.Equal(new[] { "hi", "hello" }, back.Select(m => m.Content));
            // Category, contact and the exact CreateTime survive the round trip, and a message
            // without a contact comes back with a null one.
            Assert.Equal((Category.OUT, "Ann Lee#555-0101", sent.CreateTime), (back[0].Category, back[0].Contact.ToString(), back[0].CreateTime));
            Assert.Null(back[1].Contact);
        }
    }
}
