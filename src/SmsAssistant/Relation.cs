/*
 * A LINQ to SQL entity row that links a person name to a group ID. Each setter ignores values
 * equal to the current one. Otherwise it raises PropertyChanging before storing the value and
 * PropertyChanged after, so the data context and any bound UI see the change.
 */
using System;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace SmsAssistant
{
		[Table]
		public class Relation : INotifyPropertyChanged, INotifyPropertyChanging
		{
				private int _relationID;
				/// <summary>
				/// The database generates this key. AutoSync.OnInsert reads the new identity back
				/// into the property after the row is inserted.
				/// </summary>
				[Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
				public int RelationID { 
						get
						{
								return _relationID;
						}
						set
						{
								if (_relationID != value)
								{
										NotifyPropertyChanging("RelationID");
										_relationID = value;
										NotifyPropertyChanged("RelationID");
								}
						}
				}
				private int _groupID;
				[Column]
				public int GroupID
				{
						get
						{
								return _groupID;
						}
						set
						{
								if (_groupID != value)
								{
										NotifyPropertyChanging("GroupID");
										_groupID = value;
										NotifyPropertyChanged("GroupID");
								}
						}
				}
				private string _personName;
				[Column]
				public string PersonName
				{
						get
						{
								return _personName;
						}
						set
						{
								// String != compares contents, so assigning an equal string raises
								// no events.
								if (_personName != value)
								{
										NotifyPropertyChanging("PersonName");
										_personName = value;
										NotifyPropertyChanged("PersonName");
								}
						}
				}

				#region INotifyPropertyChanged 

				public event PropertyChangedEventHandler PropertyChanged;
				private void NotifyPropertyChanged(String propertyName)
				{
						// The event is null when nothing subscribes, so this check avoids a
						// NullReferenceException.
						if (null != PropertyChanged)
						{
								PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
						}
				}

				#endregion

				#region INotifyPropertyChanging 

				public event PropertyChangingEventHandler PropertyChanging;
				private void NotifyPropertyChanging(string propertyName)
				{
						if (null != PropertyChanging)
						{
								PropertyChanging(this, new PropertyChangingEventArgs(propertyName));
						}
				}


				#endregion
		}
}
