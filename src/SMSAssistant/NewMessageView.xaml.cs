using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using SMSAssistant.Model;
using Microsoft.Phone.Shell;

namespace SMSAssistant
{
    public partial class NewMessageView : PhoneApplicationPage
    {
        /// <summary>
        /// Filled from EmojiManager, either right away when it is already loaded or later by
        /// Instance_EmojiLoaded; stays null until then, so the emoji list can open empty.
        /// </summary>
        List<Emoji> emojis;
        ApplicationBarIconButton appBarEmojiButton;

        SmsComposeTask smsTask;
        MessageDataContext msgDB;
        PhoneNumberChooserTask numberChooserTask;
        Message message;    //Message saved in database
        /// <summary>
        /// A clone of message with the typed text and Category.OUT; once set, leaving the page no
        /// longer asks to discard the draft.
        /// </summary>
        Message msgToSend;  //Message to send, the differences with message: Category and Time
        Contact contact;
        bool isNew;
        

        enum ViewType
        {
            INIT,
            SEND,
        }

        public NewMessageView()
        {
            InitializeComponent();
            // contact is never assigned in this class, so a new page starts with no contact and
            // send falls back to the number chooser.
            message = new Message { Contact = contact };
            numberChooserTask = new PhoneNumberChooserTask();
            ApplicationTitle.Content = SMSAssistant.Resources.Resource.ChooseContact;
            Loaded+=new RoutedEventHandler(NewMessageView_Loaded);
            msgDB = new MessageDataContext(MessageDataContext.DBConnectionString);
        }

        void NewMessageView_Loaded(object sender, RoutedEventArgs e)
        {
            if (NavigationContext.QueryString.ContainsKey("id"))
            {
                // int.Parse throws on a non-numeric id; an id that matches no row (a deleted draft)
                // gives a new copy of the message, which save inserts again.
                int id = int.Parse(NavigationContext.QueryString["id"]);
                message = msgDB.Messages.FirstOrDefault(m => m.Id == id) ?? message.Clone();
                if (message != null)
                {
                    if (message.Contact != null) ApplicationTitle.Content = message.Contact.DisplayName;
                    if (string.IsNullOrEmpty(message.Content))
                    {
                        ContentPanel.Text = string.Empty;
                    }
                    else
                    {
                        ContentPanel.Text = message.Content;
                    }
                }

                BuildApplicationBar();
                // Puts the caret after the existing text so typing continues the saved draft.
                ContentPanel.SelectionStart = ContentPanel.Text.Length;
                ContentPanel.Focus();

                if (EmojiManager.Instance.IsLoaded)
                {
                    //do not load again, it wastes too much time.
                    emojis = EmojiManager.Instance.EmojiList;
                }
                else
                {
                    EmojiManager.Instance.EmojiLoaded+=new EventHandler(Instance_EmojiLoaded);
                    EmojiManager.Instance.Load();
                }
            }
            else if (!isNew)
            {
                isNew = true;
                numberChooserTask.Completed+=new EventHandler<PhoneNumberResult>(numberChooserTask_Completed);
                // A page opened without an id is a new message, so the contact is picked before
                // anything else is shown; Loaded again, on coming back from a chooser or the
                // composer, does not open it again.
                numberChooserTask.Show();
            }
        }

        /// <summary>
        /// Load view with choosen number
        /// </summary>
        void numberChooserTask_Completed(object sender, PhoneNumberResult e)
        {
            // Unsubscribing first keeps a later chooser run, such as the one started by send, from
            // firing this handler again.
            numberChooserTask.Completed-=new EventHandler<PhoneNumberResult>(numberChooserTask_Completed);
            if (e.Error == null && e.TaskResult == TaskResult.OK)
            {
                // A contact is reused only when both name and number match; any other pick inserts
                // a new row that is written on the next SubmitChanges.
                Contact c = msgDB.Contacts.FirstOrDefault(cont => cont.DisplayName == e.DisplayName && cont.PhoneNumber == e.PhoneNumber);
                if (c == null)
                {
                    c = new Contact { DisplayName = e.DisplayName, PhoneNumber = e.PhoneNumber };
                    msgDB.Contacts.InsertOnSubmit(c);
                }
                ApplicationTitle.Content = c.DisplayName;
                message.Contact = c;
                ContentPanel.Focus();
                
            }

            // Runs even when the chooser was cancelled, so the page still gets its emojis and app
            // bar without a contact.
            if (EmojiManager.Instance.IsLoaded)
            {
                //do not load again, it wastes too much time.
                emojis = EmojiManager.Instance.EmojiList;
            }
            else
            {
                EmojiManager.Instance.EmojiLoaded+=new EventHandler(Instance_EmojiLoaded);
                EmojiManager.Instance.Load();
            }

            BuildApplicationBar();
        }

        /// <summary>
        /// Send message to the choosen number.
        /// </summary>
        void numberChooserTask_SendCompleted(object sender, PhoneNumberResult e)
        {
            // Unsubscribed at once, so a later chooser run, such as the title's, sends nothing.
            numberChooserTask.Completed-=new EventHandler<PhoneNumberResult>(numberChooserTask_SendCompleted);
            if (e.Error == null && e.TaskResult == TaskResult.OK)
            {
                Contact c = msgDB.Contacts.FirstOrDefault(cont => cont.DisplayName == e.DisplayName && cont.PhoneNumber == e.PhoneNumber);
                if (c == null)
                {
                    c = new Contact { DisplayName = e.DisplayName, PhoneNumber = e.PhoneNumber };
                    msgDB.Contacts.InsertOnSubmit(c);
                }

                // Works on a clone so the draft in message keeps its own contact and category; the
                // sent copy is a separate row.
                Message msg = message.Clone();
                msg.Contact = c;
                msg.Content = ContentPanel.Text;
                msg.Category = Category.OUT;
                msgToSend = msg;
                ApplicationTitle.Content = c.DisplayName;
                smsTask = new SmsComposeTask() { Body = msg.Content, To = c.PhoneNumber };
                // The log row is written while the composer is shown, so it records the handoff
                // and not whether the user actually sent it.
                smsTask.Show();              
                msgDB.Messages.InsertOnSubmit(msg);
                msgDB.SubmitChanges();

            }
            else if (e.Error != null)
            {
                MessageBox.Show(e.Error.Message, SMSAssistant.Resources.Resource.ErrorMessgeBoxTitle, MessageBoxButton.OK);
            }
        }

        void ApplicationBarIconButton_save(object sender, EventArgs e)
        {

            message.Content = ContentPanel.Text;
            // Both times are reset on every save, so re-saving an old draft marks it as newly
            // created.
            message.CreateTime = DateTime.UtcNow;
            message.LastReviewTime = DateTime.UtcNow;

            // Id 0 means the row is not in the database yet; rows already loaded are tracked by
            // the context and only need SubmitChanges.
            if (message.Id == 0)
            {
                msgDB.Messages.InsertOnSubmit(message);
            }
           
            msgDB.SubmitChanges();

            NavigationService.Navigate(new Uri("/MainPage.xaml", UriKind.Relative));
        }

        void ApplicationBarIconButton_send(object sender, EventArgs e)
        {
            //if user havn't selected contact in defult task, popup chooser and load new message then send it when loaded,
            //else just send the message.
            if (message.Contact != null)
            {
                msgToSend = message.Clone();
                msgToSend.Content = ContentPanel.Text;
                msgToSend.Category = Category.OUT;
                smsTask = new SmsComposeTask() { Body = msgToSend.Content, To = msgToSend.Contact.PhoneNumber };
                smsTask.Show();
                msgDB.Messages.InsertOnSubmit(msgToSend);
                msgDB.SubmitChanges();

            }
            else
            {
                // Swaps the handler so the chosen number is sent instead of merely shown; dropping
                // the first handler avoids both of them running.
                numberChooserTask.Completed-=new EventHandler<PhoneNumberResult>(numberChooserTask_Completed);
                numberChooserTask.Completed+=new EventHandler<PhoneNumberResult>(numberChooserTask_SendCompleted);
                numberChooserTask.Show();
            }
            
        }

        void appBarEmojiButton_emoji(object sender, EventArgs e)
        {
            emojiList.ItemsSource = emojis;
            emojiList.Visibility = System.Windows.Visibility.Visible;
            appBarEmojiButton.Click-=new EventHandler(appBarEmojiButton_emoji);
            // The emoji button toggles by swapping its Click handler, so the next tap runs
            // appBarEmojiButton_hideEmoji and closes the list.
            appBarEmojiButton.Click+=new EventHandler(appBarEmojiButton_hideEmoji);
            //focus is needed in order to get selected thumbnail tapped.
            Deployment.Current.Dispatcher.BeginInvoke(() => {
                emojiList.Focus();
            });            
        }

        void appBarEmojiButton_hideEmoji(object sender, EventArgs e)
        {
            // The caret is moved to the end because emojis are always appended there, not at the
            // cursor.
            ContentPanel.Select(ContentPanel.Text.Length, 0);
            ContentPanel.Focus();
            //when lost focus, listbox of emojis get unvisable
            emojiList.Visibility = System.Windows.Visibility.Collapsed;
            // Restores the opening handler so the button toggles back; these two must stay paired
            // or the button ends up with two handlers or none.
            appBarEmojiButton.Click+=new EventHandler(appBarEmojiButton_emoji);
            appBarEmojiButton.Click-=new EventHandler(appBarEmojiButton_hideEmoji);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
            // Only a new message that was never handed to the composer asks before leaving; a
            // saved draft opened by id leaves without asking.
            if (msgToSend == null && isNew)
            {
                MessageBoxResult result = MessageBox.Show(SMSAssistant.Resources.Resource.ConfirmToDiscardMessage,
                    string.Empty, MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.OK)
                {
                    return;
                }
                else
                {
                    // Cancelling the back key keeps the user on the page with the text intact.
                    e.Cancel = true;
                }
            }
        }

        void ApplicationTitle_Click(object sender, RoutedEventArgs e)
        {
            numberChooserTask.Completed+=new EventHandler<PhoneNumberResult>(numberChooserTask_Completed);
            numberChooserTask.Show();
        }

        /// <summary>
        /// Rebuilt after each load or chooser result; appBarEmojiButton is replaced each time, so
        /// the toggle handlers follow the new button.
        /// </summary>
        private void BuildApplicationBar()
        {
            // Set the page's ApplicationBar to a new instance of ApplicationBar.
            ApplicationBar = new ApplicationBar();
            // Half opacity lets the emoji list under the bar stay partly visible.
            ApplicationBar.Opacity = 0.5;

            // Create a new button and set the text value to the localized string from the resources.
            ApplicationBarIconButton saveMessageButton = new ApplicationBarIconButton(new Uri("/Images/AppBarIcons/appbar.save.rest.png", UriKind.Relative));
            saveMessageButton.Click += new EventHandler(ApplicationBarIconButton_save);
            saveMessageButton.Text = SMSAssistant.Resources.Resource.Save;
            ApplicationBar.Buttons.Add(saveMessageButton);

            //Create emoji button
            appBarEmojiButton = new ApplicationBarIconButton(new Uri("/Images/AppBarIcons/ApplicationIcon_Expression.png", UriKind.Relative));
            appBarEmojiButton.Click += new EventHandler(appBarEmojiButton_emoji);
            appBarEmojiButton.Text = SMSAssistant.Resources.Resource.Emoji;
            ApplicationBar.Buttons.Add(appBarEmojiButton);
            // Create a new button and set the text value to the localized string from the resources.
            ApplicationBarIconButton sendMessageButton = new ApplicationBarIconButton(new Uri("/Images/AppBarIcons/appbar.messaging.rest.png", UriKind.Relative));
            sendMessageButton.Click += new EventHandler(ApplicationBarIconButton_send);
            sendMessageButton.Text = SMSAssistant.Resources.Resource.Send;
            ApplicationBar.Buttons.Add(sendMessageButton);
           
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
        }

        void Instance_EmojiLoaded(object sender, EventArgs e)
        {
            // The handler is removed first so later EmojiLoaded events raised by the shared
            // manager do not reach this page.
            EmojiManager.Instance.EmojiLoaded-=new EventHandler(Instance_EmojiLoaded);
            emojis = EmojiManager.Instance.EmojiList;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Button btn = sender as Button;
            if (btn != null)
            {
                Emoji emoji = btn.DataContext as Emoji;
                if (emoji!=null)
                {
                    this.ContentPanel.Text += emoji.Tag;
                    // Focus moves back to the tapped button so the list stays open for the next
                    // pick.
                    btn.Focus();
                }
            }
        }
    }
}
