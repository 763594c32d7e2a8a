using System;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace SmsAssistant
{
		/// <summary>
		/// A named group of contacts.
		/// </summary>
		[Table]
		public class Group : INotifyPropertyChanged, INotifyPropertyChanging
		{
				private int _groupID;
				[Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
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
				private string _groupName;
				[Column]
				public string GroupName
				{
						get
						{
								return _groupName;
						}
						set
						{
								if (_groupName != value)
								{
										NotifyPropertyChanging("GroupName");
										_groupName = value;
										NotifyPropertyChanged("GroupName");
								}
						}
				}

				#region INotifyPropertyChanged 

				public event PropertyChangedEventHandler PropertyChanged;
				private void NotifyPropertyChanged(String propertyName)
				{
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
