using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using System.Text;

namespace SmsAssistant
{
    public partial class GroupPersonsPage : PhoneApplicationPage,INotifyPropertyChanged
    {
        private LongListSelector currentSelector;
        private ContactsData data;

        private List<PersonEntity> _personsList;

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

        ToDataContext toDoDB;

        ApplicationBarIconButton appBarBtnSend;
        ApplicationBarIconButton appBarBtnAdd;

        StringBuilder PhoneNums = new StringBuilder();

        // 构造函数  
        public GroupPersonsPage()
        {
            InitializeComponent();

            InitialAppBar();
        }

        /// <summary>
        /// 添加应用程序栏图标按钮
        /// </summary>
        private void InitialAppBar()
        {
            // Set the page's ApplicationBar to a new instance of ApplicationBar.
            ApplicationBar = new ApplicationBar();

            // Create a new button and set the text value to the localized string
            // from AppResources.
            appBarBtnSend = new ApplicationBarIconButton();
            appBarBtnSend.IsEnabled = false;
            appBarBtnSend.Text = AppResources.SendSMS;
            appBarBtnSend.Click += appBarBtnSend_Click;

            //Create a button for adding members
            appBarBtnAdd = new ApplicationBarIconButton();
            appBarBtnAdd.IsEnabled = true;
            appBarBtnAdd.Text = AppResources.btnAdd;
            appBarBtnAdd.Click += appBarBtnAdd_Click;

            // Set the icons for the buttons.
            appBarBtnSend.IconUri = new Uri("/Images/dark/appbar.feature.email.rest.png", UriKind.Relative);
            appBarBtnAdd.IconUri = new Uri("/Images/dark/appbar.add.rest.png", UriKind.Relative);

            if (MainPage.isLightTheme)
            {
                // Set the page's background color to White.
                Color pColor = Color.FromArgb(255, 255, 255, 255);
                SolidColorBrush backBrush = new SolidColorBrush(pColor);

                LayoutRoot.Background = backBrush;
            }
            else
            {
                // Set the page's background color to Black.
                Color pColor = Color.FromArgb(255, 0, 0, 0);
                SolidColorBrush backBrush = new SolidColorBrush(pColor);

                LayoutRoot.Background = backBrush;
            }

            // Add the button to the ApplicationBar.
            ApplicationBar.Buttons.Add(appBarBtnSend);

            ApplicationBar.Buttons.Add(appBarBtnAdd);
        }

        #region ApplicationBar

        /// <summary>
        /// 转到添加联系人页
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void appBarBtnAdd_Click(object sender, EventArgs e)
        {
            // The count checked is the size after adding one, so a trial group with 10 members
            // already is refused and 9 is the last that can grow.
            if ((Application.Current as App).IsTrial && !AddMemberByTrial(PersonsList.Count+1))
            {
                MessageBox.Show(AppResources.TrialPrompt, AppResources.GroupMemberLimit, MessageBoxButton.OK);
                return;
            }
            // Selections are dropped before leaving so the list rebuilt on return starts with no
            // numbers ticked.
            PhoneNums.Clear();
            NavigationService.Navigate(new Uri("/PersonListPage.xaml", UriKind.Relative));
        }

        /// <summary>
        /// Returns true for any count up to and including 10.
        /// </summary>
        public static bool AddMemberByTrial(int personCount)
        {
            if (personCount > 10)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 发送短信
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void appBarBtnSend_Click(object sender, EventArgs e)
        {
            // With nothing ticked the tap does nothing; the button is normally disabled in that
            // state anyway.
            if (PhoneNums.Length > 0)
            {
                SmsComposeTask smsTask = new SmsComposeTask();
                smsTask.To = PhoneNums.ToString();
                smsTask.Show();
            }
        }
        #endregion

        // 显示当前组的成员。
        private void LoadData()
        {
            pbLoad.Visibility = Visibility.Collapsed;
            ProcStackp.Visibility = Visibility.Visible;

            PersonsList = new List<PersonEntity>();
            // Every checkbox is rebuilt unticked, also on coming back to the page, so no number
            // stays ticked either.
            PhoneNums.Clear();
            appBarBtnSend.IsEnabled = false;

            // Create data context and obtain the persons of the current group.
            toDoDB = new ToDataContext(ToDataContext.DBConnectionString);
            // Members are matched by the displayed title, so a group is identified by its name
            // rather than its ID.
            var toDoResults = from todo in toDoDB.Persons
                              where todo.Groupname == ApplicationTitle.Text
                              select todo;
            // Count() sends one query and the foreach below sends it again, so the database is
            // read twice per load.
            if (toDoResults.Count() == 0)
            {
                tbkEmpty.Visibility = Visibility.Visible;
                PeopleListSelector.ItemsSource = null;
            }
            else
            {
                tbkEmpty.Visibility = Visibility.Collapsed;
                int index = 0;
                foreach (var todo in toDoResults)
                {
                    PersonEntity en = new PersonEntity(todo);
                    // PersonID is a position in this list (0, 1, 2...), renumbered on every load,
                    // not a stored key.
                    en.PersonID = index++;
                    PersonsList.Add(en);
                }

                data = new ContactsData(PersonsList);
                PeopleListSelector.ItemsSource = data;
            }
            ProcStackp.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// The send button is enabled again only from the checkbox handler; LoadData, run on every
        /// Loaded, drops the numbers with the ticks.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            if (PhoneNums.Length == 0)
            {
                appBarBtnSend.IsEnabled = false;
            }
            // The group passed in application state under "groupname" must be present; the cast
            // result is used directly, so a missing or wrong-typed entry fails here. The title
            // text set here is also the filter LoadData uses, so this must run before the page's
            // Loaded event.
            ApplicationTitle.Text = (PhoneApplicationService.Current.State["groupname"] as Group).GroupName;
            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // The context is created only in LoadData, so this relies on Loaded having run before
            // the page is left.
            toDoDB.SubmitChanges();
            base.OnNavigatedFrom(e);
        }

        protected override void OnBackKeyPress(System.ComponentModel.CancelEventArgs e)
        {
            base.OnBackKeyPress(e);
        }

        private void CbSelected_Click(object sender, RoutedEventArgs e)
        {
            var cb = (CheckBox)sender;
            // Members are found by phone number, so two members sharing a number resolve to the
            // first one.
            var pe = PersonsList.Where(a => a.PhoneNumbers == cb.Tag.ToString()).FirstOrDefault();
            if (cb.IsChecked == true)
            {
                // Numbers are joined with a trailing ";" each, e.g. "123;456;", which is the
                // separator passed as the SMS recipient list.
                PhoneNums.Append(pe.PhoneNumbers + ";");
            }
            else
            {
                // Only this one "number;" entry goes, so a longer number ending in it (e.g. "23;"
                // and "123;") stays.
                PhoneNums = MainPage.RemoveEntry(PhoneNums, pe.PhoneNumbers);
            }
            if (PhoneNums.Length > 0)
            {
                appBarBtnSend.IsEnabled = true;
            }
            else
            {
                appBarBtnSend.IsEnabled = false;
            }
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        // Used to notify Silverlight that a property has changed.
        private void NotifyPropertyChanged(String propertyName)
        {
            if (null != PropertyChanged)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion

        // Handler for the GroupViewClosing event.
        private void PeopleListSelector_GroupViewClosing(object sender, GroupViewClosingEventArgs e)
        {
            // Avoid the platform closing animation.
            e.Cancel = true;

            // Scroll the current selector to the newly selected group.
            if (null != e.SelectedGroup)
            {
                currentSelector.ScrollToGroup(e.SelectedGroup);
            }

            // Close the group view as the next UI operation.
            // This allows the list animation to update for the newly visible items.
            this.Dispatcher.BeginInvoke(() =>
            {
                // Animate each group item separately.
                IEasingFunction ease = new QuadraticEase { EasingMode = EasingMode.EaseOut };
                Storyboard storyboard = new Storyboard();
                foreach (var group in e.ItemsControl.Items)
                {
                    var container = e.ItemsControl.ItemContainerGenerator.ContainerFromItem(group) as UIElement;
                    if (null != container)
                    {
                        // The first visual child of each container is the template's Border, whose
                        // PlaneProjection is the animation target.
                        var border = VisualTreeHelper.GetChild(container, 0) as Border;
                        if (null != border)
                        {
                            DoubleAnimationUsingKeyFrames anim = new DoubleAnimationUsingKeyFrames();

                            EasingDoubleKeyFrame kfStart = new EasingDoubleKeyFrame();
                            kfStart.KeyTime = TimeSpan.FromMilliseconds(0);
                            // Starts flat (0 degrees) and swivels to 90 so each tile turns edge-on
                            // before the close.
                            kfStart.Value = 0;
                            kfStart.EasingFunction = ease;

                            EasingDoubleKeyFrame kf1 = new EasingDoubleKeyFrame();
                            kf1.KeyTime = TimeSpan.FromMilliseconds(125); // Must be less than closing animation
                            kf1.Value = 90; // swivel back
                            kf1.EasingFunction = ease;

                            anim.KeyFrames.Add(kfStart);
                            anim.KeyFrames.Add(kf1);

                            Storyboard.SetTargetProperty(anim, new PropertyPath(PlaneProjection.RotationXProperty));
                            Storyboard.SetTarget(anim, border.Projection);
                            storyboard.Children.Add(anim);
                        }
                    }
                }
                storyboard.Completed += _swivelHide_Completed;
                storyboard.Begin();
            });
        }

        // Swivel animation completion handler.
        private void _swivelHide_Completed(object sender, EventArgs e)
        {
            // Do the actual close.
            if (null != currentSelector)
            {
                // The null check guards against closing twice; currentSelector is set only when
                // the group view opens.
                currentSelector.CloseGroupView();
                currentSelector = null;
            }
        }

        // Handler for GroupViewOpened event.
        private void PeopleListSelector_GroupViewOpened(object sender, GroupViewOpenedEventArgs e)
        {
            // Store which selector we are using.
            currentSelector = sender as LongListSelector;

            // Animate each group item separately.
            IEasingFunction ease = new QuadraticEase { EasingMode = EasingMode.EaseOut };
            Storyboard storyboard = new Storyboard();
            foreach (var group in e.ItemsControl.Items)
            {
                var container = e.ItemsControl.ItemContainerGenerator.ContainerFromItem(group) as UIElement;
                if (null != container)
                {
                    var border = VisualTreeHelper.GetChild(container, 0) as Border;
                    if (null != border)
                    {
                        DoubleAnimationUsingKeyFrames anim = new DoubleAnimationUsingKeyFrames();

                        EasingDoubleKeyFrame kfStart = new EasingDoubleKeyFrame();
                        kfStart.KeyTime = TimeSpan.FromMilliseconds(0);
                        // Matches the RotationX of -60 set in the group item template, so tiles
                        // start from their resting angle.
                        kfStart.Value = -60; // Part-swivel
                        kfStart.EasingFunction = ease;

                        EasingDoubleKeyFrame kf1 = new EasingDoubleKeyFrame();
                        kf1.KeyTime = TimeSpan.FromMilliseconds(85); // 33% animation for initial tick forward
                        kf1.Value = 0; // Front
                        kf1.EasingFunction = ease;

                        anim.KeyFrames.Add(kfStart);
                        anim.KeyFrames.Add(kf1);

                        Storyboard.SetTargetProperty(anim, new PropertyPath(PlaneProjection.RotationXProperty));
                        Storyboard.SetTarget(anim, border.Projection);
                        storyboard.Children.Add(anim);
                    }
                }
            }
            storyboard.Begin();
        }

        /// <summary>
        /// 联系人数据加载处理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
            LoadData();
        }

        //数据库中将此分配成员的分组名修改为未分组，且删除关系集合中的此关系对
        private void menuDelete_Click(object sender, RoutedEventArgs e)
        {
            MenuItem mi = (MenuItem)sender;
            PersonEntity p = mi.DataContext as PersonEntity;
            pbLoad.Visibility = Visibility.Visible;
            //移出分组
                var todoPerson = from todo in toDoDB.Persons
                                 where todo.PersonName == p.DisplayName
                                 select todo;
                foreach (Person pp in todoPerson)
                {
                    pp.Groupname = AppResources.Ungrouped;
                }
                var relationResults = from rl in toDoDB.Relations
                                      join g in toDoDB.Groups on rl.GroupID equals g.GroupID
                                      where rl.PersonName == p.DisplayName && g.GroupName == p.GroupName
                                      select rl;
                // Only the name's relation to this group is deleted; one to another group stays.
                if (relationResults.Count() > 0)
                {
                    toDoDB.Relations.DeleteOnSubmit(relationResults.First());
                }
                Group findgroup = toDoDB.Groups.Where(g => g.GroupName == p.GroupName).FirstOrDefault();
                // The tile whose link ends in "groupid=" plus this group's ID is updated; a group
                // with no matching group row fails here when its ID is read.
                var tile = ShellTile.ActiveTiles.FirstOrDefault(a => a.NavigationUri.ToString().EndsWith("groupid="+findgroup.GroupID));
                if (tile != null)
                {
                    StandardTileData NewTileData = new StandardTileData()
                    {
                        Count = PersonsList.Count(a => a.DisplayName != p.DisplayName)
                    };

                    tile.Update(NewTileData);
                }
                toDoDB.SubmitChanges();

                // Reloading rebuilds every checkbox unticked and drops the ticked numbers.
                LoadData();
                pbLoad.Visibility = Visibility.Collapsed;
                // Tells other pages that group data changed and needs refreshing.
                App.isChanges = true;
        }
    }
}
