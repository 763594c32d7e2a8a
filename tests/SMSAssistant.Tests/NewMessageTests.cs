/*
 * Exercises the compose page opened by the main page's new button. The contact chooser is answered
 * from the lines given to Phone.Start. An answer naming someone in the address book that
 * Phone.NewPhone writes (Ann Lee, Bob Stone) picks that person, while Nobody picks no one. Opening
 * the page takes the first answer. Each later chooser launch, from tapping the title or from
 * sending without a contact, takes the next one. Outcomes are read from the page's title and text,
 * from Device.Shown, and from a fresh MessageDataContext.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using SMSAssistant.Model;
using SMSAssistant.Resources;
using StandIn;
using Xunit;

namespace SMSAssistant.Tests
{
    public class NewMessageTests
    {
        /// <summary>App bar new on the main page, the chooser answered from the host's answers.</summary>
        private static NewMessageView New(PhoneHost host)
        {
            host.Tap(host.Page.ApplicationBar.Buttons[0]);
            // Assert.IsType checks that the navigation landed on the compose page and hands the
            // page back already typed.
            return Assert.IsType<NewMessageView>(host.Page);
        }

        [Fact]
        public void NewMessageShowsThePickedContactAndSaveStoresItAndListsIt()
        {
            // Nobody is not in the address book, so the chooser launched on opening picks no one
            // and the title stays the choose-contact prompt.
            var host = Phone.Start("Nobody\nAnn Lee");
            var page = New(host);
            Assert.Equal(Resource.ChooseContact, page.ApplicationTitle.Content);
            // The three buttons are used below as 0 save, 1 emoji list, 2 send.
            Assert.Equal(3, page.ApplicationBar.Buttons.Count);

            // Tapping the title relaunches the chooser, which takes the next answer, Ann Lee.
            host.Tap(page.ApplicationTitle);
            Assert.Equal("Ann Lee", page.ApplicationTitle.Content);
            host.Do(() => page.ContentPanel.Text = "hello");
            host.Tap(page.ApplicationBar.Buttons[0]);

            Assert.IsType<MainPage>(host.Page);
            Assert.Equal(new[] { "hello" }, Phone.Listed());
            using (var db = Phone.Db())
            {
                // The contact is stored with the message and prints as name#number. Only one
                // contact row is made.
                Assert.Equal("Ann Lee#555-0101", db.Messages.Single().Contact.ToString());
                Assert.Single(db.Contacts);
            }
        }

        [Fact]
        public void SendWithAContactOpensTheComposerAndStoresAnOutgoingCopy()
        {
            // The stored before row already carries a copy of Ann, so sending to Ann has to reuse
            // that contact row; a single one is asserted below.
            var host = Phone.Start("Ann Lee", Phone.Msg("before", Phone.Ann, 5));
            var page = New(host);
            host.Do(() => page.ContentPanel.Text = "hi");
            host.Tap(page.ApplicationBar.Buttons[2]);

            Assert.Equal("SMS To=555-0101 Body=hi", Device.Shown.Last());
            using (var db = Phone.Db())
            {
                var sent = db.Messages.Single(m => m.Content == "hi");
                Assert.Equal(Category.OUT, sent.Category);
                Assert.Equal("Ann Lee", sent.Contact.DisplayName);
                Assert.Single(db.Contacts);
            }

            // Coming back from the composer must not relaunch the chooser: only the launch made on
            // opening is in the log.
            host.Resume();
            Assert.Single(Device.Shown, l => l.StartsWith("PhoneNumberChooser"));
        }

        [Fact]
        public void SendWithoutAContactOpensTheChooserFirst()
        {
            // Nobody is taken on opening, Bob Stone by the chooser that send launches for lack of
            // a contact, and Ann Lee by the later title tap.
            var host = Phone.Start("Nobody\nBob Stone\nAnn Lee");
            var page = New(host);
            host.Do(() => page.ContentPanel.Text = "yo");
            host.Tap(page.ApplicationBar.Buttons[2]);

            Assert.Equal(new[] { "PhoneNumberChooser -> Bob Stone 555-0202", "SMS To=555-0202 Body=yo" }, Device.Shown.TakeLast(2));
            Assert.Equal("Bob Stone", page.ApplicationTitle.Content);
            using (var db = Phone.Db()) Assert.Equal(Category.OUT, db.Messages.Single(m => m.Content == "yo" && m.Contact.PhoneNumber == "555-0202").Category);

            // Changing the contact after sending does not send again, so exactly one SMS line
            // stays in the log.
            host.Tap(page.ApplicationTitle);
            Assert.Equal("Ann Lee", page.ApplicationTitle.Content);
            Assert.Single(Device.Shown, l => l.StartsWith("SMS"));
        }

        [Fact]
        public void EditOpensASavedMessageAndSaveUpdatesThatRowAlsoWithoutAContact()
        {
            var host = Phone.Start("Nobody", Phone.Msg("draft", Phone.Ann, 5), Phone.Msg("other"));
            var item = App.ViewModel.Items.Single(i => i.Message.Content == "draft");
            var menu = new ContextMenu { DataContext = item };
            host.Tap(menu, "cMenu_Opened");
            // The Edit item is found by its header, not by its position in the menu.
            host.Tap(menu.Items.Cast<MenuItem>().Single(i => (string)i.Header == Resource.MenuEditHeader));
            var page = Assert.IsType<NewMessageView>(host.Page);
            Assert.Equal("draft", page.ContentPanel.Text);

            host.Do(() => page.ContentPanel.Text = "final");
            host.Tap(page.ApplicationBar.Buttons[0]);

            // The edit is saved into the same row: there are still two rows, and it keeps its Id
            // and contact. The edited row also now lists ahead of other, which was created more
            // recently.
            Assert.Equal(new[] { "final", "other" }, Phone.Listed());
            using (var db = Phone.Db())
            {
                Assert.Equal(2, db.Messages.Count());
                Assert.Equal("Ann Lee", db.Messages.Single(m => m.Id == item.Message.Id && m.Content == "final").Contact.DisplayName);
            }

            // A message saved without a contact is stored too, and reopening it shows the
            // choose-contact prompt as the title with its text intact.
            page = New(host);
            host.Do(() => page.ContentPanel.Text = "no one");
            host.Tap(page.ApplicationBar.Buttons[0]);
            host.Do(() => ((MainPage)host.Page).messageList.SelectedIndex = 0);
            page = Assert.IsType<NewMessageView>(host.Page);
            Assert.Equal(Resource.ChooseContact, page.ApplicationTitle.Content);
            Assert.Equal("no one", page.ContentPanel.Text);
        }

        [Fact]
        public void EmojiButtonShowsTheListATapAppendsItsTagAndAgainClosesIt()
        {
            var host = Phone.Start("Ann Lee");
            var page = New(host);
            // The emoji list is filled in the background, so the host runs until it is set before
            // the button is tapped.
            host.Until(() => EmojiManager.Instance.EmojiList != null);
            host.Do(() => page.ContentPanel.Text = "hi");

            host.Tap(page.ApplicationBar.Buttons[1]);
            Assert.Equal(Visibility.Visible, page.emojiList.Visibility);
            var emojis = page.emojiList.Items.Cast<Emoji>().ToList();
            Assert.Equal(new[] { "[smile]", "[wink]", "[laugh]", "[sad]", "[heart]" }, emojis.Select(e => e.Tag));

            // Invoking Button_Click on a button whose DataContext is an emoji appends that emoji's
            // tag to the text already typed.
            host.Tap(new Button { DataContext = emojis[1] }, "Button_Click");
            Assert.Equal("hi[wink]", page.ContentPanel.Text);
            host.Tap(page.ApplicationBar.Buttons[1]);
            Assert.Equal(Visibility.Collapsed, page.emojiList.Visibility);
        }

        [Fact]
        public void BackFromANewUnsentMessageAsksAndCancelKeepsThePage()
        {
            // The answers go in order: Ann Lee to the chooser, Cancel to the first discard prompt,
            // and OK to the second.
            var host = Phone.Start("Ann Lee\nCancel\nOK");
            New(host);
            host.Back();
            Assert.Equal(Phone.Box(Resource.ConfirmToDiscardMessage, "", "Cancel"), Device.Shown.Last());
            Assert.IsType<NewMessageView>(host.Page);

            // OK on the discard prompt lets back navigation return to the main page.
            host.Back();
            Assert.IsType<MainPage>(host.Page);
        }
    }
}
