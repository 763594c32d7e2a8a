/*
 * Wraps the message database for the backup page. It loads stored backups newest first into an
 * observable collection and keeps that collection, the HasBack flag and the table in step on
 * insert, delete and merge with a remote listing; Restore replaces the whole message table.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using SMSAssistant.Model;

namespace SMSAssistant.ViewModels
{
    public class NewMessageViewModel
    {
    }
    public class BackupViewModel : NotificationObject
    {

        private MessageDataContext msgDB;
        public MessageDataContext MsgDB
        {
            get { return msgDB; }
            set { msgDB = value; }
        }

        private ObservableCollection<Backup> backups;

        private bool loading;

        public bool Loading
        {
            get { return loading; }
            set
            {
                loading = value;
                NotifyPropertyChanged("Loading");
            }
        }

        public ObservableCollection<Backup> Backups
        {
            get { return backups; }
            set
            {
                backups = value;
                // The field is set directly and both names are raised afterward, so bindings see
                // the new list and HasBack together.
                hasBack = backups.Count > 0;
                NotifyPropertyChanged("Backups");
                NotifyPropertyChanged("HasBack");
            }
        }

        private bool hasBack;
        public bool HasBack
        {
            get { return hasBack; }
            set
            {
                hasBack = value;
                NotifyPropertyChanged("HasBack");
            }
        }
        public BackupViewModel()
        {
            msgDB = new MessageDataContext(MessageDataContext.DBConnectionString);
            LoadBacks();
        }

        /// <summary>
        /// Rebuilds the collection in descending BackupTime order, which Insert keeps by placing
        /// each new backup at index 0.
        /// </summary>
        private void LoadBacks()
        {
            if (msgDB.Backups.Count() > 0)
            {
                Backups = new ObservableCollection<Backup>(msgDB.Backups.OrderByDescending(b => b.BackupTime));
            }
            else
            {
                Backups = new ObservableCollection<Backup>();
            }
        }

        public void Insert(Backup backup)
        {
            msgDB.Backups.InsertOnSubmit(backup);
            msgDB.SubmitChanges();
            Backups.Insert(0, backup);
            HasBack = true;
        }

        internal void Delete(Backup backup)
        {
            msgDB.Backups.DeleteOnSubmit(backup);
            msgDB.SubmitChanges();
            Backups.Remove(backup);
            HasBack = Backups.Count > 0;
        }

        /// <summary>
        /// Deleting all rows and inserting the new list in one SubmitChanges replaces the contents
        /// of the message table.
        /// </summary>
        internal void Restore(List<Message> messages)
        {
            msgDB.Messages.DeleteAllOnSubmit(msgDB.Messages);
            msgDB.Messages.InsertAllOnSubmit(messages);
            msgDB.SubmitChanges();
        }

        /// <summary>
        /// Matches remote and local backups by FileID: local rows with no remote match are deleted,
        /// matched entries are dropped from the list, and the rest are inserted. With local {A, B}
        /// and remote {B, C}, A is deleted, C is added and the list reloads.
        /// </summary>
        internal void MergeBackup(List<Backup> backups)
        {
            //Delete if not exist
            foreach (Backup back in msgDB.Backups)
            {
                Backup b = backups.FirstOrDefault(t => t.FileID == back.FileID);
                if (b != null)
                {
                    backups.Remove(b);
                }
                else
                {
                    msgDB.Backups.DeleteOnSubmit(back);
                }
            }
            if(backups.Count>0)
            {
                msgDB.Backups.InsertAllOnSubmit(backups);
            }
            msgDB.SubmitChanges();
            LoadBacks();
        }
    }
}
