/*
 * Wraps one stored Message for display in a list as a sender line, a content line and a short time
 * label. Each display getter reads the wrapped message directly, so it always reflects the current
 * Message, while the setters only raise PropertyChanged so bound views refresh.
 * MainViewModel.LoadData builds one instance per loaded message. The parameterless constructor
 * leaves no message, so Message must be set before any display getter is read.
 */
using System;
using System.ComponentModel;
using SMSAssistant.Model;
using SMSAssistant.Resources;

namespace SMSAssistant
{
    public class ItemViewModel : INotifyPropertyChanged
    {
        private Message _message;
        private string _lineOne;
        private string _lineTwo;
        
        /// <summary>
        /// Replacing the wrapped message raises a change only for Message itself, not for the lines
        /// derived from it.
        /// </summary>
        public Message Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyPropertyChanged("Message");
            }
        }
        public ItemViewModel() { }
        public ItemViewModel(Message message)
        {
            _message = message;
        }

        public string LineOne 
        {
            get 
            {
                // Outgoing messages show the localized "me" resource; incoming ones show the
                // contact's text, or a fixed fallback when no contact is linked.
                if (_message.Category == Category.OUT)
                {
                    return Resource.Me;
                }
                else if (_message.Contact != null)
                {
                    return _message.Contact.ToString();
                }
                return "Unknow";
            }
            set
            {
                if (value != _lineOne)
                {
                    _lineOne = value;
                    NotifyPropertyChanged("LineOne");
                }
            }
        }

        public string LineTwo
        {
            get { return _message.Content; }
            set
            {
                if (value != _lineTwo)
                {
                    _lineTwo = value;
                    NotifyPropertyChanged("LineTwo");
                }
            }
        }
        
        private string timeToDisplay;
        public string TimeToDisplay
        {
            get  
            {
                // LastReviewTime is nullable; an unset value yields an empty label.
                if (_message.LastReviewTime != null)
                {
                    // The stored time is converted to local time before comparing with
                    // DateTime.Now, so the day test uses the phone's local day.
                    DateTime lastView = _message.LastReviewTime.Value.ToLocalTime();
                    // Same local day shows the clock time, e.g. 14:05; a different day in the same
                    // month of this year shows 3/7; otherwise only the month name is shown.
                    if (lastView.Date == DateTime.Now.Date)
                    {
                        return lastView.ToString("HH:mm");
                    }
                    else if (lastView.Month == DateTime.Now.Month && lastView.Year == DateTime.Now.Year)
                    {
                        return lastView.ToString("M/d");
                    }
                    else
                    {
                        return lastView.ToString("MMM");
                    }
                }
                return string.Empty;
            }
            set { timeToDisplay = value; NotifyPropertyChanged("TimeToDisplay"); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            // Copying the delegate first means a handler removed after the null check cannot cause
            // a call on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
