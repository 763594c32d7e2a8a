/*
 * LINQ to SQL context over a local database file in isolated storage, exposing message, contact
 * and backup tables; MainViewModel creates one on each load.
 */
using System.Data.Linq;
using System.IO.IsolatedStorage;
using SMSAssistant.Resources;

namespace SMSAssistant.Model
{
    public class MessageDataContext : DataContext
    {
        public static string DBConnectionString = "Data Source=isostore:/Message.sdf";
        public Table<Message> Messages;
        public Table<Contact> Contacts;
        public Table<Backup> Backups;
        public MessageDataContext(string connectionString) : base(connectionString) { }
    }
}
