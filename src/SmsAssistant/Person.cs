using System;
using System.Data.Linq.Mapping;
using System.ComponentModel;

namespace SmsAssistant
{
		/// <summary>
		/// One phone number of a contact; membership of a group is its Groupname.
		/// </summary>
		[Table]
		public class Person : INotifyPropertyChanged, INotifyPropertyChanging
		{
				private int _personID;
				[Column(IsPrimaryKey = true, IsDbGenerated = true, DbType = "INT NOT NULL Identity", CanBeNull = false, AutoSync = AutoSync.OnInsert)]
				public int PersonID
				{
						get
						{
								return _personID;
						}
						set
						{
								if (_personID != value)
								{
										NotifyPropertyChanging("PersonID");
										_personID = value;
										NotifyPropertyChanged("PersonID");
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
								if (_personName != value)
								{
										NotifyPropertyChanging("PersonName");
										_personName = value;
										NotifyPropertyChanged("PersonName");
								}
						}
				}
				private string _mobileNumber;
				[Column]
				public string MobileNumber
				{
						get
						{
								return _mobileNumber;
						}
						set
						{
								if (_mobileNumber != value)
								{
										NotifyPropertyChanging("MobileNumber");
										_mobileNumber = value;
										NotifyPropertyChanged("MobileNumber");
								}
						}
				}
				private string _pic_uri;
				[Column]
				public string Pic_uri
				{
						get
						{
								return _pic_uri;
						}
						set
						{
								if (_pic_uri != value)
								{
										NotifyPropertyChanging("Pic_uri");
										_pic_uri = value;
										NotifyPropertyChanged("Pic_uri");
								}
						}
				}
				private string _groupname;
				[Column]
				public string Groupname
				{
						get
						{
								return _groupname;
						}
						set
						{
								if (_groupname != value)
								{
										NotifyPropertyChanging("Groupname");
										_groupname = value;
										NotifyPropertyChanged("Groupname");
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
