/*
 * Holds the message items shown by the main page and the database context they were read from.
 * LoadData, also reached through Search, clears Items, opens a new MessageDataContext, queries
 * messages newest first and wraps each one in an ItemViewModel. DeleteMessage then removes an item
 * from both the list and the database through that same context. A selected message and an
 * auto-navigate flag kept in the phone application state are exposed for the page.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Microsoft.Phone.Shell;
using SMSAssistant.Model;

namespace SMSAssistant
{
    public class MainViewModel : INotifyPropertyChanged
    {
        private MessageDataContext msgDB;
        private Message selectedMessage;

        public bool AutoNavigate
        {
            get
            {
                var state = PhoneApplicationService.Current.State;
                // The state entry must exist and hold a bool; a missing key throws, and any other
                // stored type fails the cast.
                return (bool)state["AUTO_NAVIGATE"];
            }
        }
        public Message SelectedMessage { 
            get { return selectedMessage; }
            set
            {
                selectedMessage = value;
                NotifyPropertyChanged("SelectedMessage");
            }
        }

        /// <summary>
        /// ViewModel constructor
        /// </summary>
        public MainViewModel()
        {
            this.Items = new ObservableCollection<ItemViewModel>();
        }

        /// <summary>
        /// A collection for ItemViewModel objects.
        /// </summary>
        public ObservableCollection<ItemViewModel> Items { get; private set; }

        public bool IsDataLoaded
        {
            get;
            set;
        }

        /// <summary>
        /// Loads the stored messages, newest first, into the Items collection, filtered by the search text if one is given.
        /// </summary>
        public void LoadData(string searchText = "")
        {
            Items.Clear();
            // A fresh context is made on each load, the previous one disposed, and DeleteMessage
            // relies on it, so LoadData must run before any delete.
            if (msgDB != null) msgDB.Dispose();
            msgDB = new MessageDataContext(MessageDataContext.DBConnectionString);
            IQueryable<Message> messages;
            if (string.IsNullOrEmpty(searchText))
            {
                messages = from msg in msgDB.Messages orderby msg.CreateTime descending select msg;
            }
            else
            {
                // A message matches when the text occurs in its title, its content, or its linked
                // contact's name or number; the contact null test lets messages with no contact
                // still match on title or content.
                messages = from msg in msgDB.Messages
                             where msg.Title.Contains(searchText)
                                    || msg.Content.Contains(searchText)
                                    || (msg.Contact != null && (
                                        msg.Contact.DisplayName.Contains(searchText)
                                        || msg.Contact.PhoneNumber.Contains(searchText)))
                             orderby msg.CreateTime descending
                             select msg;
            }
            // The query runs against the database only here, when it is enumerated, and each
            // returned row becomes one ItemViewModel.
            foreach (Message msg in messages)
            {
                this.Items.Add(new ItemViewModel(msg));
            }

            this.IsDataLoaded = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        internal void DeleteMessage(ItemViewModel item)
        {
            this.Items.Remove(item);
            // The message has to be tracked by the current msgDB, so the item should come from the
            // latest load; SubmitChanges then writes the delete to the database.
            this.msgDB.Messages.DeleteOnSubmit(item.Message);
            this.msgDB.SubmitChanges();
        }

        internal void Search(string searchText)
        {
            // Search rebuilds the whole list and the context rather than filtering Items in place.
            LoadData(searchText);
        }
    }
}
