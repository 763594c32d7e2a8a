/*
 * Base class raising the change events behind every Model setter: PropertyChanging before a value
 * is stored, which LINQ to SQL uses to track edits, and PropertyChanged after, which bindings use.
 * Each helper does nothing when no handler is attached.
 */
using System.ComponentModel;
using System.Runtime.Serialization;

namespace SMSAssistant.Model
{
    [DataContract]
    public class NotificationObject : INotifyPropertyChanging, INotifyPropertyChanged
    {
        #region INotifyPropertyChanging Members

        public event PropertyChangingEventHandler PropertyChanging;

        protected void NotifyPropertyChanging(string propertyName)
        {
            if (this.PropertyChanging != null)
            {
                this.PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        protected void NotifyPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion


    }
}
