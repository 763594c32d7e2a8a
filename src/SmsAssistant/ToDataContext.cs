using System.Data.Linq;

namespace SmsAssistant
{
    /// <summary>
    /// The local database: people, groups and the relations that give a name its group back when
    /// the contacts are imported again.
    /// </summary>
    public class ToDataContext : DataContext
    {
        public static string DBConnectionString = "Data Source=isostore:/ToDo.sdf";
        public Table<Person> Persons;
        public Table<Group> Groups;
        public Table<Relation> Relations;
        public ToDataContext(string connectionString) : base(connectionString) { }
    }
}
