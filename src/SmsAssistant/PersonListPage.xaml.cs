/*
 * Lets the user tick people who are not yet in the group held in the page state under "groupname",
 * then moves them into that group. On each Loaded event the page reads people from the database,
 * keeps one entry per name and binds them through ContactsData to the jump list. Each checkbox
 * click edits a ';'-separated list of ticked names. Save walks that list, sets each matching
 * Person row's group and its Relation, submits, refreshes the pinned group tile and goes back. The
 * swivel handlers animate the jump list's group picker in and out.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Linq;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data.Linq;

namespace SmsAssistant
{
    public partial class PersonListPage : PhoneApplicationPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Ticked display names in click order, each followed by ';', for example "Ann;Bob;".
        /// </summary>
        private StringBuilder StrBdContacts;
        /// <summary>
        /// Created by LoadData and reused by the save handler, so saving relies on the page having
        /// loaded first.
        /// </summary>
        private ToDataContext toDoDB;
        /// <summary>
        /// Set when the group picker opens and cleared once the closing animation has closed it.
        /// </summary>
        private LongListSelector currentSelector;
        private ContactsData data;
        private List<PersonEntity> _personsList;
        /// <summary>
        /// Raises PropertyChanged only when a different list is assigned; items added to the list
        /// later raise nothing.
        /// </summary>
        public List<PersonEntity> PersonsList
        {
            get { return _personsList; }
            set
            {
                if (_personsList != value)
                {
                    _personsList = value;
                    NotifyPropertyChanged("PersonsList");
                }
            }
        }
        public PersonListPage()
        {
            InitializeComponent();
            InitialAppBar();
            Loaded += new RoutedEventHandler(PersonListPage_Loaded);
            StrBdContacts = new StringBuilder();
        }
        private void PersonListPage_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }
        private void LoadData()
        {
            // The progress panel shows while the query runs and is collapsed once the list is
            // bound.
            ProcStackp.Visibility = Visibility.Visible;
            PersonsList = new List<PersonEntity>();
            // The list is rebuilt unticked, also on coming back to the page, so no name stays
            // picked either.
            StrBdContacts.Clear();
            toDoDB = new ToDataContext(ToDataContext.DBConnectionString);
            // Rows already in the current group are left out, and the rest are grouped by name.
            // Rows are filtered one by one: with current group "Work" and rows Ann/Home, Ann/Work
            // and Bob/Work, Ann still appears from her Home row and Bob not at all.
            var items = from a in toDoDB.Persons
                        where a.Groupname != (PhoneApplicationService.Current.State["groupname"] as Group).GroupName
                        group a by a.PersonName;
            // PersonID numbers the entries from zero as they are loaded. ContactsData sorts the
            // list in place, so CbSelected_Click finds an entry by its PersonID.
            int personID = 0;
            foreach (var item in items)
            {
                // Takes only the first row of each name and breaks, so a name with rows in several
                // groups is listed once.
                foreach (Person p in item)
                {
                    PersonEntity pEntity = new PersonEntity(p);
                    pEntity.PersonID = personID++;
                    PersonsList.Add(pEntity);
                    break;
                }
            }
            data = new ContactsData(PersonsList);
            PeopleListSelector.ItemsSource = data;
            ProcStackp.Visibility = Visibility.Collapsed;
            LoadTbk.Text = AppResources.LoadContacts;
        }
        private void InitialAppBar()
        {
            ApplicationBar = new ApplicationBar();
            AppBarBtnSave = new ApplicationBarIconButton();
            AppBarBtnSave.IsEnabled = true;
            AppBarBtnSave.Text = AppResources.Save;
            AppBarBtnSave.Click += new EventHandler(AppBarBtnSave_Click);
            AppBarBtnSave.IconUri = new System.Uri("/Images/dark/appbar.save.rest.png", UriKind.Relative);
            // The page background follows the theme flag: opaque white for a light theme, opaque
            // black otherwise.
            if (MainPage.isLightTheme)
            {
                Color color = Color.FromArgb(255, 255, 255, 255);
                SolidColorBrush myBrush = new SolidColorBrush(color);
                LayoutRoot.Background = myBrush;
            }
            else
            {
                Color color = Color.FromArgb(255, 0, 0, 0);
                SolidColorBrush myBrush = new SolidColorBrush(color);
                LayoutRoot.Background = myBrush;
            }
            ApplicationBar.Buttons.Add(AppBarBtnSave);
        }
        private ApplicationBarIconButton AppBarBtnSave;
        private void AppBarBtnSave_Click(object sender, EventArgs e)
        {
            // The trailing ';' leaves an empty last element, so "Ann;Bob;" splits into three parts
            // of which two are names; hence Count() - 1 and the loop bound Length - 1.
            string[] contacts = StrBdContacts.ToString().Split(';');
            // In the trial, the number of ticked names is checked against the member limit before
            // any row changes; if refused, the page stays open and nothing is saved.
            if (((App)App.Current).IsTrial && !GroupPersonsPage.AddMemberByTrial(contacts.Count() - 1))
            {
                MessageBox.Show(AppResources.TrialPrompt, AppResources.GroupMemberLimit, MessageBoxButton.OK);
                return;
            }
            pgbLoad.Visibility = Visibility.Visible;
            Group group = PhoneApplicationService.Current.State["groupname"] as Group;
            for (int i = 0; i < contacts.Length - 1; i++)
            {
                // Every Person row with this name is moved to the group, not only the row that was
                // listed.
                var persons = from todo in toDoDB.Persons
                              where todo.PersonName == contacts[i]
                              select todo;
                foreach (Person p in persons)
                {
                    p.Groupname = group.GroupName;
                    // The Relation is matched by name alone, so an existing one is moved to this
                    // group's ID rather than a second one being added.
                    var findRel = from re in toDoDB.Relations
                                  where p.PersonName == re.PersonName
                                  select re;
                    if (findRel.Count() == 0)
                    {
                        Relation Rel = new Relation();
                        Rel.GroupID = group.GroupID;
                        Rel.PersonName = p.PersonName;
                        toDoDB.Relations.InsertOnSubmit(Rel);
                        // Submitted at once, so the name's next row finds this Relation.
                        toDoDB.SubmitChanges();
                    }
                    else
                        findRel.First().GroupID = group.GroupID;
                }
            }
            // Commits the Groupname and GroupID changes made on rows that were already loaded.
            toDoDB.SubmitChanges();
            // KeepChanges refreshes the tracked rows from the database while keeping any values
            // changed in memory, before the tile count is read.
            toDoDB.Refresh(RefreshMode.KeepChanges);
            UpdateTitle(group);
            App.isChanges = true;
            // GoBack throws when there is no page to go back to; the group members page is then
            // opened directly.
            try
            {
                NavigationService.GoBack();
            }
            catch
            {
                NavigationService.Navigate(new Uri("/GroupPersonsPage.xaml", UriKind.Relative));
            }
        }
        public void UpdateTitle(Group gp)
        {
            // Finds the pinned tile by the "groupid=" ending of its URI; if none is pinned,
            // nothing is updated.
            var tile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().EndsWith("groupid=" + gp.GroupID));
            if (tile != null)
            {
                var ps = from todo in toDoDB.Persons
                         where todo.Groupname == gp.GroupName
                         select todo;
                // The badge count is the number of Person rows now carrying the group's name, so a
                // name with two rows in the group counts twice.
                StandardTileData NewTileData = new StandardTileData
                {
                    Title = gp.GroupName,
                    Count = ps != null ? ps.Count() : 0,
                };
                tile.Update(NewTileData);
            }
        }
        private void PeopleListSelector_GroupViewClosing(object sender, GroupViewClosingEventArgs e)
        {
            // Closing is cancelled so the items can swivel out first; the view is actually closed
            // in _swivelHide_Completed.
            e.Cancel = true;
            if (e.SelectedGroup != null)
                currentSelector.ScrollToGroup(e.SelectedGroup);
            // The storyboard is built on a later dispatcher pass, after the scroll to the picked
            // group.
            base.Dispatcher.BeginInvoke(() =>
            {
                var quadraticEase = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
                Storyboard _swivelHide = new Storyboard();
                var _itemsControl = e.ItemsControl;
                foreach (var item in _itemsControl.Items)
                {
                    var container = _itemsControl.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                    if (container != null)
                    {
                        // Only items whose container's first visual child is a Border are
                        // animated, through that Border's projection; other items are skipped.
                        Border _itemBorder = VisualTreeHelper.GetChild(container, 0) as Border;
                        if (_itemBorder != null)
                        {
                            //create rotation animation
                            DoubleAnimationUsingKeyFrames _itemRotationX = new DoubleAnimationUsingKeyFrames();
                            EasingDoubleKeyFrame _itemRotationXKeyStart = new EasingDoubleKeyFrame
                            {
                                KeyTime = TimeSpan.FromMilliseconds(0),
                                Value = 0,
                                EasingFunction = quadraticEase
                            };
                            // Each item turns from flat to 90 degrees, edge-on, over 125 ms,
                            // hiding it before the view closes.
                            EasingDoubleKeyFrame _itemRotationXKeyEnd = new EasingDoubleKeyFrame
                            {
                                KeyTime = TimeSpan.FromMilliseconds(125),
                                Value = 90,
                                EasingFunction = quadraticEase
                            };

                            _itemRotationX.KeyFrames.Add(_itemRotationXKeyStart);
                            _itemRotationX.KeyFrames.Add(_itemRotationXKeyEnd);
                            Storyboard.SetTargetProperty(_itemRotationX, new PropertyPath(PlaneProjection.RotationXProperty));
                            Storyboard.SetTarget(_itemRotationX, _itemBorder.Projection);
                            _swivelHide.Children.Add(_itemRotationX);
                        }
                    }
                }
                _swivelHide.Completed += _swivelHide_Completed;
                _swivelHide.Begin();
            });
        }
        void _swivelHide_Completed(object sender, EventArgs e)
        {
            // currentSelector is null if no opening was recorded, and then nothing is closed.
            if (currentSelector != null)
            {
                currentSelector.CloseGroupView();
                currentSelector = null;
            }
        }
        private void PeopleListSelector_GroupViewOpened(object sender, GroupViewOpenedEventArgs e)
        {
            // The sender is kept so the closing handler can scroll and close this same selector.
            currentSelector = sender as LongListSelector;
            var quadraticEase = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
     
            Storyboard _swivelShow = new Storyboard();
            var _itemsControl = e.ItemsControl;
            foreach (var item in _itemsControl.Items)
            {
                var container = _itemsControl.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                if (container != null)
                {
                    Border _itemBorder = VisualTreeHelper.GetChild(container, 0) as Border;
                    if (_itemBorder != null)
                    {
                        DoubleAnimationUsingKeyFrames _itemRotationX = new DoubleAnimationUsingKeyFrames();
                        // Items start tilted by -60 degrees and settle flat in 85 ms, a quicker
                        // swivel than the 125 ms hide.
                        EasingDoubleKeyFrame _itemRotationXKeyStart = new EasingDoubleKeyFrame
                        {
                            KeyTime = TimeSpan.FromMilliseconds(0),
                            Value = -60,
                            EasingFunction = quadraticEase
                        };
                        EasingDoubleKeyFrame _itemRotationXKeyEnd = new EasingDoubleKeyFrame
                        {
                            KeyTime = TimeSpan.FromMilliseconds(85),
                            Value = 0.0,
                            EasingFunction = quadraticEase
                        };

                        _itemRotationX.KeyFrames.Add(_itemRotationXKeyStart);
                        _itemRotationX.KeyFrames.Add(_itemRotationXKeyEnd);
                        Storyboard.SetTargetProperty(_itemRotationX, new PropertyPath(PlaneProjection.RotationXProperty));
                        Storyboard.SetTarget(_itemRotationX, _itemBorder.Projection);
                        _swivelShow.Children.Add(_itemRotationX);
                    }
                }
            }
            _swivelShow.Begin();
        }
        private void CbSelected_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            // The checkbox Tag must hold the entry's int PersonID; First throws if no entry has
            // it.
            PersonEntity p = PersonsList.First(a => a.PersonID == (int)cb.Tag);
            // Checking appends "name;", and unchecking removes that one entry again.
            if (cb.IsChecked == true)
                StrBdContacts.Append(p.DisplayName + ";");
            else
                StrBdContacts = MainPage.RemoveEntry(StrBdContacts, p.DisplayName);
        }

        #region INotifyPropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            // The handler is copied first so a subscriber leaving between the null check and the
            // call cannot cause a call on null.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion
    }
}
