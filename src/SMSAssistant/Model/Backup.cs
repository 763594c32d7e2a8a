/*
 * LINQ to SQL row for one SkyDrive backup, stored in the "backup" table. Each setter raises
 * property changing and changed notifications so change tracking and bindings see edits, and
 * ToString gives the text shown in the list.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Runtime.Serialization.Json;
using SMSAssistant.Resources;
namespace SMSAssistant.Model
{
    [Table(Name = "backup")]
    public class Backup:NotificationObject
    {
        /// <summary>
        /// Identity key assigned by the database; AutoSync on insert copies the generated value
        /// back after SubmitChanges.
        /// </summary>
        [Column(IsPrimaryKey = true, IsDbGenerated = true,
                     DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
        public int Id { get; set; }

        private DateTime? backupTime;
        [Column]
        public DateTime? BackupTime
        {
            get
            {
                return backupTime;
            }
            set
            {
                NotifyPropertyChanging("BackupTime");
                backupTime = value;
                NotifyPropertyChanged("BackupTime");
            }
        }

        /// <summary>
        /// Not a column; converts the stored time, which the upload path sets from UtcNow, to local
        /// time for display, or gives null when no time is set.
        /// </summary>
        public DateTime? BackupTimeLocal
        {
            get { return backupTime.HasValue ? backupTime.Value.ToLocalTime() : (DateTime?)null; }
        }

        private int messageCount;
        [Column]
        public int MessageCount
        {
            get { return messageCount; }
            set
            {
                NotifyPropertyChanging("MessageCount");
                messageCount = value;
                NotifyPropertyChanged("MessageCount");
            }
        }

        private string backupFileUrl;
        [Column]
        public string BackupFileUrl
        {
            get { return backupFileUrl; }
            set
            {
                NotifyPropertyChanging("BackupFileUrl");
                backupFileUrl = value;
                NotifyPropertyChanged("BackupFileUrl");
            }
        }

        private string fileID;
        [Column]
        public string FileID
        {
            get { return fileID; }
            set
            {
                NotifyPropertyChanging("FileID");
                fileID = value;
                NotifyPropertyChanged("FileID");
            }
        }

        //Generate the display text
        public override string ToString()
        {
            // Without a time, falls back to the type name from object.ToString.
            return BackupTime.HasValue ? string.Format(Resource.BackupDisplayText, messageCount, BackupTimeLocal) : base.ToString();
        }
    }
}
