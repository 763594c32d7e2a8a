/*
 * Maps messages and their contacts both to LINQ to SQL tables and to data contract serialization.
 * Each setter raises PropertyChanging before the store and PropertyChanged after it, so the data
 * context can track edits. Message links to Contact through the nullable _contactId column, which
 * the Contact setter keeps in step, and both tables carry a version column. Match supports text
 * filtering over one message, and Clone makes an unsaved copy with fresh timestamps.
 */
using System;
using System.ComponentModel;
using System.Data.Linq.Mapping;

namespace SMSAssistant.Model
{
    using System.Data.Linq;
    using System.Runtime.Serialization;

    [DataContract]
    [Table(Name = "message")]
    public class Message : NotificationObject
    {
        /// <summary>
        /// The database assigns the key on insert and AutoSync copies it back into the object then;
        /// the key is not serialized, so a deserialized message reads 0 until it is stored.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        [IgnoreDataMember]
        public int Id { get; set; }

        private string title;
        [DataMember]
        [Column]
        public string Title
        {
            get
            {
                return title;
            }
            set
            {
                NotifyPropertyChanging("Title");
                title = value;
                NotifyPropertyChanged("Title");
            }
        }

        private string content;
        [DataMember]
        [Column]
        public string Content
        {
            get
            {
                return content;
            }
            set
            {
                NotifyPropertyChanging("Content");
                content = value;
                NotifyPropertyChanged("Content");
            }
        }

        private DateTime? createTime;
        [DataMember]
        [Column]
        public DateTime? CreateTime
        {
            get
            {
                return createTime;
            }
            set
            {
                NotifyPropertyChanging("CreateTime");
                createTime = value;
                NotifyPropertyChanged("CreateTime");
            }
        }
        private DateTime? receiveTime;
        [Column]
        [DataMember]
        public DateTime? ReceiveTime
        {
            get
            {
                return receiveTime;
            }
            set
            {
                NotifyPropertyChanging("ReceiveTime");
                receiveTime = value;
                NotifyPropertyChanged("ReceiveTime");
            }
        }

        private DateTime? lastReviewTime;
        [DataMember]
        [Column]
        public DateTime? LastReviewTime
        {
            get
            {
                return lastReviewTime;
            }
            set
            {
                NotifyPropertyChanging("LastReviewTime");
                lastReviewTime = value;
                NotifyPropertyChanged("LastReviewTime");
            }
        }

        [Column]
        [DataMember]
        public Category Category
        {
            get
            {
                return category;
            }
            set
            {
                NotifyPropertyChanging("Category");
                category = value;
                NotifyPropertyChanged("Category");
            }
        }
        private Category category;

        /// <summary>
        /// This column holds the foreign key. It stays null until a contact is assigned, and
        /// assigning null to Contact clears it again.
        /// </summary>
        [Column]
        internal int? _contactId;
        /// <summary>
        /// Holds the related contact for LINQ to SQL; the Association maps _contactId to
        /// Contact.Id.
        /// </summary>
        private EntityRef<Contact> contact;
        [Association(Storage = "contact", ThisKey = "_contactId", OtherKey = "Id", IsForeignKey = true)]
        [DataMember]
        public Contact Contact
        {
            get
            {
                return this.contact.Entity;
            }
            // Setting the entity also copies its current Id into _contactId, so a contact needs
            // its database Id before it is assigned for the link to reach the right row.
            set
            {
                NotifyPropertyChanging("Contact");
                this.contact.Entity = value;
                if (value != null)
                {
                    this._contactId = value.Id;
                }
                else
                {
                    this._contactId = null;
                }
                NotifyPropertyChanged("Contact");
            }
        }

        /// <summary>
        /// Row version that LINQ to SQL compares on update and delete to detect that the row
        /// changed since it was read.
        /// </summary>
        [Column(IsVersion = true)]
        private Binary _version;

        /// <summary>
        /// Null or empty text matches every message. Otherwise the text must occur, compared
        /// case-sensitively, in the title, the content, or the contact's name or number; for
        /// example "pay" matches content "Repay soon" but not "Pay day".
        /// </summary>
        public bool Match(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return true;
            }
            if ((Title.Contains(text)) ||
                Content.Contains(text) ||
                (Contact != null &&
                (Contact.DisplayName.Contains(text) ||
                Contact.PhoneNumber.Contains(text))))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// The copy has no Id, so inserting it creates a new row. It shares the same Contact object
        /// and category, keeps the receive time, and stamps creation and review times with the
        /// current UTC time.
        /// </summary>
        public Message Clone()
        {
            return new Message
            {
                Content = this.content,
                CreateTime = DateTime.UtcNow,
                Contact = this.Contact,
                Category = this.category,
                Title = this.title,
                ReceiveTime = this.receiveTime,
                LastReviewTime = DateTime.UtcNow,
            };
        }
    }

    /// <summary>
    /// Stored in a table named contract; like Message.Id, its Id is generated by the database and
    /// left out of serialization.
    /// </summary>
    [DataContract]
    [Table(Name = "contract")]
    public class Contact : NotificationObject
    {
        private string _displayName;
        [DataMember]
        [Column]
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                NotifyPropertyChanging("DisplayName");
                _displayName = value;
                NotifyPropertyChanged("DisplayName");
            }
        }

        [Column(IsVersion = true)]
        private Binary _version;

        [Column(IsPrimaryKey = true, DbType = "INT NOT NULL IDENTITY", IsDbGenerated = true)]
        [IgnoreDataMember]
        public int Id { get; set; }

        private string phoneNumber;
        [DataMember]
        [Column]
        public string PhoneNumber
        {
            get
            {
                return phoneNumber;
            }
            set
            {
                NotifyPropertyChanging("PhoneNumber");
                phoneNumber = value;
                NotifyPropertyChanged("PhoneNumber");
            }
        }

        /// <summary>
        /// Returns only the number when there is no display name, otherwise joins the two with '#',
        /// so name Home and number 555 give "Home#555".
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(DisplayName))
            {
                return PhoneNumber;
            }
            return string.Format("{0}#{1}", DisplayName, PhoneNumber);
        }
    }
}
