using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;

using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using Microsoft.Phone.UserData;
using Microsoft.Phone.Shell;
using Coding4Fun.Phone.Controls;

using System.ComponentModel;

namespace SmsAssistant
{
    public partial class MainPage : PhoneApplicationPage, INotifyPropertyChanged
    {
        /// <summary>
        /// Trial limit on groups: AddGroupByTrial refuses a new group once the group list already
        /// holds this many.
        /// </summary>
        public const int TrailGroupCount = 2;
        public const int TrailGroupMemberCount = 10;

        /// <summary>
        /// Picture path given to imported contacts that have no picture. InitialAppBar sets it to
        /// the light or dark image to match the phone theme.
        /// </summary>
        public static string DefaultImge="/Images/people_dark.png";
        /// <summary>
        /// Set by InitialAppBar from the theme resource and kept static, so it holds the last
        /// detected theme.
        /// </summary>
        public static bool isLightTheme = false;

        /// <summary>
        /// Each entry's PersonID is the number it was loaded with. ContactsData sorts this list in
        /// place, so CbSelected_Click finds an entry by its PersonID, read from a checkbox Tag.
        /// </summary>
        public List<PersonEntity> PersonsList
        {
            get { return _personsList;}
            set
            {
                // The event is raised only when a different list object is assigned. Adding to or
                // clearing the same list raises nothing, which is why the code reassigns
                // PeopleListSelector.ItemsSource itself after such changes.
                if (_personsList != value)
                {
                    _personsList = value;
                    NotifyPropertyChanged("PersonsList");
                }
            }
        }

        /// <summary>
        /// Stays null until the group pivot item is first shown; PtSMS_SelectionChanged then fills
        /// it from the Groups table and binds lbxGroup to it.
        /// </summary>
        public ObservableCollection<Group> GroupList
        {
            get { return _groupList; }
            set
            {
                if (_groupList != value)
                {
                    _groupList = value;
                    NotifyPropertyChanged("GroupList");
                }
            }
        }

        // INotifyPropertyChanged:PropertyChanged事件
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// INotifyPropertyChanged:属性更改通知
        /// </summary>
        /// <param name="propertyName"></param>
        private void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers the notification is skipped.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Group checkboxes ticked so far. PtSMS_SelectionChanged uses this list to untick them
        /// when the group pivot is shown again; cbPersonList does the same for contact checkboxes.
        /// </summary>
        private List<CheckBox> cbGroupList = new List<CheckBox>();
        private List<CheckBox> cbPersonList = new List<CheckBox>();

        #region 变量
        /// <summary>
        /// Group name as it was when the edit dialog opened, or empty when adding. btnOk_Click
        /// compares the typed name with it, and an unchanged name closes the dialog without
        /// touching the database.
        /// </summary>
        private string selectGroupName = "";
        #endregion


        /// <summary>
        /// The contact data is not loaded here but in OnNavigatedTo. InitialAppBar must run after
        /// InitializeComponent because it reads page resources and sets the LayoutRoot background.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            InitialAppBar();
         
            // phoneNums holds the current recipients as "number;" pieces, for example "123;456;".
            // Unchecking removes that one piece again.
            phoneNums = new StringBuilder();
            phoneNums.Clear();      
        }

        /// <summary>
        /// 装载数据
        /// </summary>
        private void LoadData()
        {
            // A new list each time, so the Id numbering below starts again from zero.
            PersonsList = new List<PersonEntity>();

            toDoDB = new ToDataContext(ToDataContext.DBConnectionString);
            // Take(1) followed by Count only tests whether the table is empty, without reading
            // every row.
            var query = (from Person todo in toDoDB.Persons select todo).Take(1);
            // An empty Persons table is treated as a first run. The import text is shown instead
            // of the progress bar, and the list is filled later when the asynchronous search
            // completes.
            if (query.Count() == 0)
            {
                pbLoad.Visibility = Visibility.Collapsed;
                LoadTbk.Text = AppResources.LoadContacts;
                ProcStackp.Visibility = Visibility.Visible;

                LoadCotacts();
            }
            else
            {
                pbLoad.Visibility = Visibility.Visible;
   
                var persons =  from Person todo in toDoDB.Persons select todo;
                // Ids follow the table's read order. For example, three stored rows get PersonID
                // 0, 1 and 2, and these are the values the contact checkboxes carry as their Tag.
                int Id=0;
                foreach (Person p in persons)
                {
                    PersonEntity pe = new PersonEntity(p);
                    pe.PersonID = Id++;
                    PersonsList.Add(pe);
                }
                // The grouped view is rebuilt from the flat list and replaces the selector's
                // source.
                data = new ContactsData(PersonsList);
                this.PeopleListSelector.ItemsSource = data;
                ProcStackp.Visibility = Visibility.Collapsed;
                LoadTbk.Text = AppResources.LoadSyn;
                pbLoad.Visibility = Visibility.Collapsed;
            }               
        }
        
        /// <summary>
        /// 加载导航菜单
        /// </summary>
        private void InitialAppBar()
        {
            // The bar is built in code, with the send and select-all buttons and the sync, review
            // and about menu items.
            this.ApplicationBar = new ApplicationBar();
            this.ApplicationBar.IsMenuEnabled = true;
            this.ApplicationBar.IsVisible = true;

            IconSend = new ApplicationBarIconButton();
            IconSend.Text =AppResources.SendSMS;
            IconSend.IsEnabled = true;
            IconSend.Click += new EventHandler(IconSend_Click);

            IconSynchro = new ApplicationBarMenuItem(AppResources.SynchContacts);
            IconSynchro.Click += new EventHandler(IconSynchro_Click);
            IconSynchro.IsEnabled = true;

            TxtAbout = new ApplicationBarMenuItem(AppResources.About);
            TxtAbout.IsEnabled = true;
            TxtAbout.Click += new EventHandler(TxtAbout_Click);

            AppBarMenuItemComment = new ApplicationBarMenuItem(AppResources.Needcomment);
            AppBarMenuItemComment.IsEnabled = true;
            // Opens the store review page for the app.
            AppBarMenuItemComment.Click += (sender, e) =>
            {
                MarketplaceReviewTask marketplaceReviewTask = new MarketplaceReviewTask();
                marketplaceReviewTask.Show();
            };

            IconSend.IconUri = new Uri("/Images/dark/appbar.feature.email.rest.png", UriKind.Relative);
            //偏色处理
            Visibility visible = (Visibility)this.Resources["PhoneLightThemeVisibility"];
            if (visible == Visibility.Visible)
            {
                isLightTheme = true;
                DefaultImge = "/Images/people_light.png";
                Color color = Color.FromArgb(255, 255, 255, 255);
                SolidColorBrush myBrush = new SolidColorBrush(color);
                LayoutRoot.Background = myBrush;
               
            }
            else
            {
                isLightTheme = false;
                DefaultImge = "/Images/people_dark.png";
                Color color = Color.FromArgb(255, 0, 0, 0);
                SolidColorBrush myBrush = new SolidColorBrush(color);
                LayoutRoot.Background = myBrush;      
            }

            // The send button is added first. PtSMS_SelectionChanged later swaps the select-all
            // button for the add-group button, and back again, after it.
            this.ApplicationBar.Buttons.Add(IconSend);
            AddAllSeletBtn();

            this.ApplicationBar.MenuItems.Add(IconSynchro);
            this.ApplicationBar.MenuItems.Add(AppBarMenuItemComment);
            this.ApplicationBar.MenuItems.Add(TxtAbout);
        }
       
        /// <summary>
        /// Each call creates a new button and stores it in AppBtnAddGroup, replacing the previous
        /// instance. PtSMS_SelectionChanged removes that instance when the contacts pivot is shown.
        /// </summary>
        private void AddAddGroup()
        {
            AppBtnAddGroup = new ApplicationBarIconButton();
            AppBtnAddGroup.Click += new EventHandler(AppBtnAddGroup_Click);
            AppBtnAddGroup.IsEnabled = true;
            AppBtnAddGroup.Text = AppResources.btnAdd;
            AppBtnAddGroup.IconUri = new Uri("/Images/dark/appbar.add.rest.png", UriKind.Relative);
            this.ApplicationBar.Buttons.Add(AppBtnAddGroup);
        }

        /// <summary>
        /// Like AddAddGroup, this makes a new instance on each call. It starts with the unselected
        /// icon, matching isSelectAll being false.
        /// </summary>
        private void AddAllSeletBtn()
        {
            TxtAllSelect = new ApplicationBarIconButton();
            TxtAllSelect.IsEnabled = true;
            TxtAllSelect.Text = AppResources.SelectAll;
            TxtAllSelect.Click += new EventHandler(TxtAllSelect_Click);
            TxtAllSelect.IconUri = new Uri("/Images/dark/All_unselect_dark.png", UriKind.Relative);
            this.ApplicationBar.Buttons.Add(TxtAllSelect);
        }

        private void AppBtnAddGroup_Click(object sender, EventArgs e)
        {
            // In a trial build a full group list stops the dialog from opening.
            if ((Application.Current as App).IsTrial && !AddGroupByTrial())
            {
                MessageBox.Show(AppResources.TrialPrompt, AppResources.GroupCountLimit, MessageBoxButton.OK);
                return;
            }
            // Add mode: isEdit is false and selectGroupName is empty, so in btnOk_Click any
            // non-empty name counts as changed and becomes a new group.
            isEdit = false;
            selectGroupName = "";
            tbTitle.Text = AppResources.btnAdd;
            cvsEdit.Visibility = Visibility.Visible;
            tbGroupname.Focus();
            // The app bar stays hidden while the edit canvas is open; btnOk_Click and
            // btnCancel_Click show it again.
            ApplicationBar.IsVisible = false;
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            // isLoaded makes LoadData run once per page instance, so coming back from another page
            // does not reload or re-import.
            if (!isLoaded)
            {
                LoadData();
                isLoaded = true;
            }
            // When App.isChanges is set, the list is rebuilt from the database in the background.
            if (App.isChanges)
            {
	         UpdateThread();
            }
        }
      
        private void UpdateThread()
        {
            // The list is emptied on the calling thread before the worker starts; Update refills
            // the same list object inside its dispatcher call.
            PersonsList.Clear();
            // The worker thread does nothing but post the reload to the UI dispatcher.
            Thread myThread = new Thread(Update);
            myThread.Start();
        }

        /// <summary>
        /// Runs on a worker thread. The context is recreated and read inside the dispatcher call on
        /// the UI thread, where the other handlers use it, so rows changed elsewhere are read fresh.
        /// </summary>
        private void Update()
        {
            // Captured by the delegate, so the reloaded entries are numbered again from zero in
            // the new read order.
            int index=0;
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(delegate()
            {
                toDoDB.Dispose();                    
                toDoDB = new ToDataContext(ToDataContext.DBConnectionString);
                var Perlist = from Person todo in toDoDB.Persons select todo;
                foreach (Person p in Perlist)
                {
                    PersonEntity pe = new PersonEntity(p);
                    pe.PersonID = index++;
                    this.PersonsList.Add(pe);
                }
                data = new ContactsData(this.PersonsList);
                this.PeopleListSelector.ItemsSource = data;
            });

            // This line runs on the worker thread right after posting, so the flag is cleared
            // before the reload itself has necessarily run.
            App.isChanges = false;
        }

        /// <summary>
        /// 加载联系人
        /// </summary>
        private void LoadCotacts()
        {
            //使用异步搜索联系人
            searchPeple = new Contacts();
            // An empty search string with FilterKind.None asks the phone for all contacts. The
            // string "Contacts" is only the state object handed back in the event arguments.
            searchPeple.SearchCompleted += new EventHandler<ContactsSearchEventArgs>(searchPeple_SearchCompleted);//加载完毕
            searchPeple.SearchAsync(string.Empty, FilterKind.None, "Contacts");
        }

        void searchPeple_SearchCompleted(object sender, ContactsSearchEventArgs e)
        {
            // Running counter for PersonID across all imported numbers.
            int id=0;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Contact pictures are written under an Images folder in isolated storage, which
                // must exist first.
                if (!store.DirectoryExists("Images"))
                {
                    store.CreateDirectory("Images");
                }
            
            foreach (Contact peple in e.Results)
            {
                // GetPicture returns null for a contact without a picture; such contacts get
                // DefaultImge as their Pic_uri.
                Stream picture = peple.GetPicture();
                if (picture != null)
                {
                    var picBytes = new byte[picture.Length];
                    // The whole picture is read with a single Read call sized to the stream
                    // length.
                    picture.Read(picBytes, 0, (int)picture.Length);
                    picture.Close();
                try
                {
                    // The file is named after the display name and FileMode.Create overwrites an
                    // existing file, so two contacts with the same display name end up sharing one
                    // picture file.
                    BinaryWriter bw = new BinaryWriter(new IsolatedStorageFileStream("Images\\" + peple.DisplayName + ".jpg", FileMode.Create, store));
                    bw.Write(picBytes);
                    bw.Close();
                }
                catch (Exception ex)
                {
                    // A failed write is reported and the import goes on; the row's Pic_uri still
                    // points at the picture path because picture is not null.
                    MessageBox.Show(ex.Message);            
                }
                }

                try
                {
                    // Contacts without a phone number are skipped. Each number becomes its own
                    // row, so a contact with two numbers yields two entries with consecutive
                    // PersonIDs, the same name and the same picture.
                    if (peple.PhoneNumbers.ToArray().Length > 0)
                {
                    #region old
                    // On the first import every row is Ungrouped. After a sync, isUpdateContacts
                    // is true and stays true for the page's life, and the group is restored from
                    // Relations instead.
                    if (!isUpdateContacts)
                    {
                        for (int index = 0; index < peple.PhoneNumbers.ToArray().Length; index++)
                        {
                            Person p = new Person()
                            {
                                Groupname =AppResources.Ungrouped ,
                                PersonName = peple.DisplayName,
                                MobileNumber = peple.PhoneNumbers.ToArray().ElementAt(index).PhoneNumber,
                                Pic_uri = ((picture != null) ? "Images\\" + peple.DisplayName + ".jpg" : DefaultImge)
                            };

                            PersonEntity pentity = new PersonEntity(p);
                            pentity.PersonID = id++;
                            PersonsList.Add(pentity);
                            toDoDB.Persons.InsertOnSubmit(p);//添加联系人数据到数据表
                        }
                    }
                    #endregion
                    else
                    {
                        for (int index = 0; index < peple.PhoneNumbers.ToArray().Length; index++)
                        {
                            Person p = new Person()
                            {
                                PersonName = peple.DisplayName,
                                MobileNumber = peple.PhoneNumbers.ToArray().ElementAt(index).PhoneNumber,
                                Pic_uri = ((picture != null) ? "Images\\" + peple.DisplayName + ".jpg" : DefaultImge)
                            };

                            // Membership is recovered by matching the relation's PersonName with
                            // the contact's display name and joining to Groups on GroupID. If
                            // several relations match, the first group found is used.
                            var query = from rl in toDoDB.Relations
                                        join  g in toDoDB.Groups
                                        on rl.GroupID equals g.GroupID
                                        where rl.PersonName == peple.DisplayName
                                        select g;
                            if (query.Count() > 0)
                            {
                                p.Groupname = query.First().GroupName;//分组名
                            }
                            else
                            {
                                p.Groupname =AppResources.Ungrouped;
                            }

                            PersonEntity pe = new PersonEntity(p);
                            pe.PersonID = id++;
                            PersonsList.Add(pe);
                            toDoDB.Persons.InsertOnSubmit(p);//添加联系人数据到数据表     
                        }                  
                    }
                }
                }
                catch (Exception ex)
                {
                    // An error for one contact is shown, and the loop goes on with the next
                    // contact.
                    MessageBox.Show(ex.Message);
                }
            }
            }

            // All inserted rows are saved in a single submission after the loop.
            toDoDB.SubmitChanges();
            
            ProcStackp.Visibility = Visibility.Collapsed;
            LoadTbk.Text = AppResources.LoadSyn;
            LoadTbk.Visibility = Visibility.Collapsed;
            // With no contacts imported, the list source is left as it was and a no-contacts text
            // and message are shown.
            if (PersonsList.Count != 0)
            {
                data = new ContactsData(PersonsList);

                // 设置LongListSelector控件的数据源
                PeopleListSelector.ItemsSource = data;
            }
            else
            {
                LoadTbk.Text = AppResources.NoContact;
                LoadTbk.Visibility = Visibility.Visible;
                MessageBox.Show(AppResources.NoContact);
            }

        }

        /// <summary>
        /// 进入关于对话框
        /// </summary>
        private void TxtAbout_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(
                    new System.Uri("/About.xaml", System.UriKind.Relative));
        }

        /// <summary>
        /// 全选反选联系人
        /// </summary>
        private void TxtAllSelect_Click(object sender, EventArgs e)
        {
            // An empty list leaves the button, its icon and isSelectAll unchanged.
            if (PersonsList.Count == 0)
            {
                return;
            }
            pbLoad.Visibility = Visibility.Visible;
            // Recipients are rebuilt from scratch in both branches.
            phoneNums.Clear();


            // isSelectAll toggles on each click and decides whether this click ticks everything or
            // unticks everything. The icon and text are switched to offer the opposite action
            // next.
            if (!isSelectAll)
            {
                for (int i = 0; i < PersonsList.Count; i++)
                {
                    if (!PersonsList[i].IsCheck)
                    {
                        PersonsList[i].IsCheck = true;
                    }
                    // Every contact is appended, as the recipients were cleared above.
                    phoneNums.Append(PersonsList[i].PhoneNumbers + ";");
                }
                TxtAllSelect.IconUri = new Uri("/Images/dark/All_select_dark.png", UriKind.Relative);
                TxtAllSelect.Text = AppResources.NotSelectAll;
                isSelectAll = true;
            }
            else
            {
                for (int i = 0; i < PersonsList.Count; i++)
                {
                    if (PersonsList[i].IsCheck)
                    {
                        PersonsList[i].IsCheck = false;
                        phoneNums = phoneNums.Replace(PersonsList[i].PhoneNumbers + ";", "");
                    }
                }
                // Deselecting all leaves no recipients at all.
                phoneNums.Clear();
                TxtAllSelect.Text = AppResources.SelectAll;
                TxtAllSelect.IconUri = new Uri("/Images/dark/All_unselect_dark.png", UriKind.Relative);
                isSelectAll = false;
            }
            // The source is replaced so that the selector redraws its items with their new IsCheck
            // values.
            data = new ContactsData(PersonsList);
            // 设置LongListSelector控件的数据源
            PeopleListSelector.ItemsSource = data;
            
             pbLoad.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// 短信群发
        /// </summary>
        private void IconSend_Click(object sender, EventArgs e)
        {
            try
            {
                // Index 1 is the group pivot item. With no group ticked there, a prompt is shown
                // instead of an empty compose screen; on the contacts pivot an empty To is still
                // passed on.
                if (PtSMS.SelectedIndex == 1 && phoneNums.Length == 0)
                {
                    MessageBox.Show(AppResources.NoContact, AppResources.Prompt, MessageBoxButton.OK);
                    return;
                }
                SmsComposeTask sct = new SmsComposeTask();
                // The semicolon-joined list goes straight to the compose task, for example
                // "123;456;".
                sct.To = phoneNums.ToString();
                sct.Show();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// A sync deletes every Persons row and imports the phone contacts again. Groups and
        /// Relations are kept, and isUpdateContacts makes the import restore each contact's group
        /// from Relations.
        /// </summary>
        private void IconSynchro_Click(object sender, EventArgs e)
        {
            ProcStackp.Visibility = Visibility.Visible;
            this.isUpdateContacts = true;
            
            var delete = from Person p in toDoDB.Persons select p;
            foreach (Person del in delete)
            {
                toDoDB.Persons.DeleteOnSubmit(del);
            } 
            PersonsList.Clear();

            // The deletions are submitted before LoadCotacts starts, so the new rows are not added
            // alongside the old ones.
            toDoDB.SubmitChanges();

            LoadCotacts();
        }

        #region 长列表数据处理函数
        /// <summary>
        /// The default close is cancelled so the items can swivel out first; the view is closed in
        /// _swivelHide_Completed once the storyboard ends.
        /// </summary>
        private void PeopleListSelector_GroupViewClosing(object sender, GroupViewClosingEventArgs e)
        {
            e.Cancel = true;

            // 如果用户选中了一个分组
            if (e.SelectedGroup != null)
            {
                // The list jumps to the chosen group before the group view is hidden.
                currentSelector.ScrollToGroup(e.SelectedGroup);
            }

            Dispatcher.BeginInvoke(() =>
            {
                IEasingFunction easing = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
                Storyboard sb = new Storyboard();
                ItemsControl itCtrl = e.ItemsControl;
                foreach (var item in itCtrl.Items)
                {
                    UIElement uie = itCtrl.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                    if (uie != null)
                    {
                        // Only items whose first visual child is a Border are animated; the
                        // animation drives the RotationX of that border's Projection.
                        Border bd = VisualTreeHelper.GetChild(uie, 0) as Border;
                        if (bd != null)
                        {
                            DoubleAnimationUsingKeyFrames drxa = new DoubleAnimationUsingKeyFrames();
                            EasingDoubleKeyFrame frame0 = new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(0), Value = 0, EasingFunction = easing };
                            // Each header turns from 0 to 90 degrees around X in 125 ms, folding
                            // out of view.
                            EasingDoubleKeyFrame frame1 = new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(125), Value = 90, EasingFunction = easing };
                            drxa.KeyFrames.Add(frame0);
                            drxa.KeyFrames.Add(frame1);
                            Storyboard.SetTargetProperty(drxa, new PropertyPath(PlaneProjection.RotationXProperty));
                            Storyboard.SetTarget(drxa, bd.Projection);
                            sb.Children.Add(drxa);
                        }
                    }
                }

                sb.Completed += new EventHandler(_swivelHide_Completed);
                sb.Begin();
            });
        }

        /// <summary>
        /// currentSelector is set by GroupViewOpened and cleared here, so a second completion does
        /// nothing.
        /// </summary>
        void _swivelHide_Completed(object sender, EventArgs e)
        {
            if (currentSelector != null)
            {
                currentSelector.CloseGroupView();
                currentSelector = null;
            }
        }

        /// <summary>
        /// The selector is remembered so the closing animation can close its group view later.
        /// </summary>
        private void PeopleListSelector_GroupViewOpened(object sender, GroupViewOpenedEventArgs e)
        {
            currentSelector = sender as LongListSelector;
            IEasingFunction easing = new QuadraticEase() { EasingMode = EasingMode.EaseOut };
            Storyboard sb = new Storyboard();
            ItemsControl itCtrl = e.ItemsControl;
            foreach (var item in itCtrl.Items)
            {
                UIElement uie = itCtrl.ItemContainerGenerator.ContainerFromItem(item) as UIElement;
                if (uie != null)
                {
                    Border bd = VisualTreeHelper.GetChild(uie, 0) as Border;
                    if (bd != null)
                    {
                        DoubleAnimationUsingKeyFrames drxa = new DoubleAnimationUsingKeyFrames();
                        // Headers start tilted at -60 degrees and ease flat to 0 within 85 ms.
                        EasingDoubleKeyFrame frame0 = new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(0), Value = -60, EasingFunction = easing };
                        EasingDoubleKeyFrame frame1 = new EasingDoubleKeyFrame() { KeyTime = TimeSpan.FromMilliseconds(85), Value = 0, EasingFunction = easing };
                        drxa.KeyFrames.Add(frame0);
                        drxa.KeyFrames.Add(frame1);
                        Storyboard.SetTargetProperty(drxa, new PropertyPath(PlaneProjection.RotationXProperty));
                        Storyboard.SetTarget(drxa, bd.Projection);
                        sb.Children.Add(drxa);
                    }
                }
            }

            sb.Begin();

        }
        #endregion

        /// <summary>
        /// 选中或取消联系人
        /// </summary>
        private void CbSelected_Click(object sender, RoutedEventArgs e)
        {
            // Tag is the PersonID of the ticked contact.
            CheckBox chkbox = (CheckBox)sender;
            // First needs an entry whose PersonID equals the tag. PersonIDs are handed out again
            // from zero each time the list is rebuilt.
            PersonEntity pe = PersonsList.First(p => p.PersonID == (int)chkbox.Tag);
            if (chkbox.IsChecked == true)
            {
                phoneNums.Append(pe.PhoneNumbers + ";");
                // Ticked boxes are remembered so that switching to the group pivot can untick
                // them.
                cbPersonList.Add(chkbox);
            }
            else
            {
                phoneNums = RemoveEntry(phoneNums, pe.PhoneNumbers);
                cbPersonList.Remove(chkbox);
            }
        }

        /// <summary>
        /// Takes one whole "entry;" out of a list of such entries; an entry that only ends in the
        /// same text stays.
        /// </summary>
        public static StringBuilder RemoveEntry(StringBuilder list, string entry)
        {
            // The search runs on the list with a ";" put in front, so the match index lands on the
            // entry's first character in the original text. For example, removing "312" from
            // "12;312;" finds ";312;" at 3 in ";12;312;", and removing four characters from index
            // 3 leaves "12;". Only the first match is removed.
            int at = (";" + list).IndexOf(";" + entry + ";", StringComparison.Ordinal);
            // When there is no match, the builder is returned unchanged.
            return at < 0 ? list : list.Remove(at, entry.Length + 1);
        }

        private void PtSMS_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Changing pivot item discards all recipients, whether they came from contacts or from
            // groups.
            phoneNums.Clear();
            if (PtSMS.SelectedIndex == 1)
            {
                // Groups are read from the database only on the first visit. Later visits untick
                // the group boxes left ticked before, so they agree with the cleared recipients.
                if (GroupList == null)
                {
                    var groups = from Group gp in toDoDB.Groups select gp;
                    GroupList = new ObservableCollection<Group>(groups);
                    lbxGroup.ItemsSource = GroupList;
                }
                else
                {
                    foreach (CheckBox cb in cbGroupList)
                    {
                        cb.IsChecked = false;
                    }
                    cbGroupList.Clear();
                }
                // The group pivot swaps select-all for the add-group button.
                ApplicationBar.Buttons.Remove(TxtAllSelect);
                AddAddGroup();
            }
            else
            {
                foreach (CheckBox cb in cbPersonList)
                {
                    cb.IsChecked = false;
                }
                // A select-all state is undone by unticking every entry and rebuilding the list
                // through the dispatcher.
                if (isSelectAll)
                {
                    isSelectAll = false;
                    Thread refreshThread = new Thread(RefreshPsCheck);
                    refreshThread.Start();
                }
                cbPersonList.Clear();
                // The Contains checks keep repeated switches from removing a missing button or
                // adding a second select-all button.
                if (ApplicationBar.Buttons.Contains(AppBtnAddGroup))
                {
                    ApplicationBar.Buttons.Remove(AppBtnAddGroup);
                }
                if (!ApplicationBar.Buttons.Contains(TxtAllSelect))
                {
                    AddAllSeletBtn();
                }
            }
        }

        /// <summary>
        /// Runs on a worker thread and only posts the reset to the UI dispatcher, where the list
        /// and selector are changed.
        /// </summary>
        private void RefreshPsCheck()
        {
            System.Windows.Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                for (int i = 0; i < PersonsList.Count; i++)
                {
                    PersonsList[i].IsCheck = false;
                }
                data = new ContactsData(PersonsList);
                PeopleListSelector.ItemsSource = data;
            });
        }

        #region 声明变量
        private ToDataContext toDoDB;

        #region 联系人
        private LongListSelector currentSelector ;
        private ContactsData data;
        private List<PersonEntity> _personsList;
        private ObservableCollection<Group> _groupList;
        private Contacts searchPeple;
        #endregion    
        #endregion
        private bool isLoaded;
        private bool isUpdateContacts;
        private bool isSelectAll;
        /// <summary>
        /// 是否为编辑分组状态中
        /// </summary>
        private bool isEdit;
        #region 主页导航按钮声明
        private StringBuilder phoneNums;
        /// <summary>
        /// 主页短信发送导航按钮
        /// </summary>
        private ApplicationBarIconButton IconSend;
        /// <summary>
        /// 全选按钮
        /// </summary>
        private ApplicationBarIconButton TxtAllSelect;
        /// <summary>
        /// 主页分组新建按钮
        /// </summary>
        private ApplicationBarIconButton AppBtnAddGroup;
        /// <summary>
        /// 主页联系人更新按钮
        /// </summary>
        private ApplicationBarMenuItem IconSynchro;

        private ApplicationBarMenuItem TxtAbout;//快捷菜单

        private ApplicationBarMenuItem AppBarMenuItemComment;
        #endregion

        private bool AddGroupByTrial()
        {
            // Before lbxGroup exists, nothing is counted and adding is allowed.
            if (lbxGroup == null)
            {
                return true;
            }
            // With TrailGroupCount 2: one existing group gives 1 + 1 = 2, which is allowed; two
            // groups give 3 > 2, which is refused.
            if (lbxGroup.Items.Count + 1 > TrailGroupCount)
            {
                return false;
            }
            return true;
        }

        #region 重命名分组对话框
        //添加重命名页面
        private void menuModify_Click(object sender, RoutedEventArgs e)
        {
            // Edit mode. The group id travels as text in tbGroupid and is parsed again in
            // btnOk_Click.
            isEdit = true;
            Group gp = (Group)(sender as Microsoft.Phone.Controls.MenuItem).DataContext;
            selectGroupName = gp.GroupName;
            tbGroupname.Text = gp.GroupName;
            tbGroupid.Text = gp.GroupID.ToString();
            tbTitle.Text = AppResources.CTitle;
            cvsEdit.Visibility = Visibility.Visible;
            tbGroupname.Focus();
            ApplicationBar.IsVisible = false;
        }

        private void menuDelete_Click(object sender, RoutedEventArgs e)
        {
            int num = 0;
            //删除联系人时,查询该联系人是否有分组
            ProcStackp.Visibility = Visibility.Visible;
            LoadTbk.Text = AppResources.Deleting;
            // The context menu's DataContext is the group row it was opened on.
            Group selectedGroup = (Group)(sender as Microsoft.Phone.Controls.MenuItem).DataContext;

                // Membership is by name: a person belongs to the group whose name is stored in
                // Persons.Groupname.
                var pes = from Person p in toDoDB.Persons
                          where p.Groupname == selectedGroup.GroupName
                          select p;
                num = pes.Count();
                if (num > 0)
                {
                    // OK moves the members to Ungrouped, and these changes are saved by the later
                    // SubmitChanges calls. Cancel aborts the whole deletion and hides the progress
                    // panel.
                    if (MessageBoxResult.OK == MessageBox.Show(AppResources.AskDelete, AppResources.Prompt, MessageBoxButton.OKCancel))
                    {
                        //联系人放入缺省分组
                        foreach (Person p in pes)
                        {
                            p.Groupname = AppResources.Ungrouped;
                        }
                    }
                    else
                    {
                        ProcStackp.Visibility = Visibility.Collapsed;
                        return;
                    }
                }
              // A pinned tile for this group is found by its "groupid=" query ending and removed
              // along with the group.
              ShellTile tile = ShellTile.ActiveTiles.FirstOrDefault(t => t.NavigationUri.ToString().EndsWith("groupid=" + selectedGroup.GroupID));
              if (tile != null)
              {
                  tile.Delete();
              }
              var rls=from Relation r in toDoDB.Relations 
                             where r.GroupID==selectedGroup.GroupID
                             select r;
                    // The group's relation rows are deleted and submitted before the group row
                    // itself.
                    toDoDB.Relations.DeleteAllOnSubmit<Relation>(rls);
                    toDoDB.SubmitChanges();
                    var gps = from Group g in toDoDB.Groups 
                              where g.GroupID==selectedGroup.GroupID
                              select g;
                    // The row to delete is looked up in the current context by GroupID, not taken
                    // from the list item.
                    Group gp = gps.FirstOrDefault();
                        toDoDB.Groups.DeleteOnSubmit(gp);
                        GroupList.Remove(selectedGroup);
                        toDoDB.SubmitChanges();
                        // The contact list is reloaded only when members were moved to Ungrouped.
                        if (num > 0) UpdateThread();
                    ProcStackp.Visibility = Visibility.Collapsed;

        }
        #endregion

        /// <summary>
        /// Ticking a group appends the number of each member. For example, members 111 and 222 add
        /// "111;222;".
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox chkbox = (CheckBox)sender;
            if (chkbox.IsChecked == true)
            {
                cbGroupList.Add(chkbox);
                Group gp = chkbox.DataContext as Group;

                    var ps = from Person p in toDoDB.Persons where p.Groupname == gp.GroupName select p;
                    foreach (Person p in ps)
                    {
                        // A number that is already present is appended again, so it can appear
                        // twice.
                        phoneNums.Append(p.MobileNumber + ";");
                    }              
            }
            else
            {
                Group gp = chkbox.DataContext as Group;
                    var ps = from Person p in toDoDB.Persons where p.Groupname == gp.GroupName select p;
                    foreach (Person p in ps)
                    {
                        // Each member's number is removed once, so a number appended twice, for
                        // instance through two ticked groups, keeps one copy.
                        phoneNums = RemoveEntry(phoneNums, p.MobileNumber);
                    }
            }
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Empty names and names of only whitespace are refused.
            if (tbGroupname.Text.Trim().Length < 1)
            {
                MessageBox.Show(AppResources.GroupNameError,AppResources.Prompt,MessageBoxButton.OK);
                return;
            }

            // The trimmed name is compared, so adding only spaces to the old name closes the
            // dialog without changes.
            if (selectGroupName != tbGroupname.Text.Trim())
            {
                string name = tbGroupname.Text.Trim();

                var cg = from Group g in toDoDB.Groups where g.GroupName == tbGroupname.Text.Trim() select g;
                // The new name must not match any existing group name in the Groups table.
                if (cg.Count() > 0)
                {
                    MessageBox.Show(AppResources.GroupNameRe, AppResources.Prompt, MessageBoxButton.OK);
                    return;
                }

                int num = 0;
                if (isEdit)
                {
                    // The list item is found by the id that menuModify_Click put into tbGroupid.
                    Group gp = GroupList.Where(a => a.GroupID.Equals(int.Parse(tbGroupid.Text))).First();
                    // Members are matched by the old name and renamed, because membership is
                    // stored as the group name in each Persons row.
                    var pes = from Person p in toDoDB.Persons where p.Groupname == selectGroupName select p;
                    num = pes.Count();
                    foreach (Person p in pes)
                                            {
                        p.Groupname = name;
                    }
                    gp.GroupName = name;
                    // The list's group may come from a context that UpdateThread has replaced, so
                    // the current context's row is renamed too.
                    toDoDB.Groups.Single(a => a.GroupID == gp.GroupID).GroupName = name;
                    toDoDB.SubmitChanges();
                    if (num > 0) UpdateThread();
                    //重设TileData
                    ShellTile tile = ShellTile.ActiveTiles.FirstOrDefault(a => a.NavigationUri.ToString().EndsWith("groupid=" + gp.GroupID));
                    if (tile!=null)
                    {
                        StandardTileData tileData = new StandardTileData
                        {
                            BackgroundImage = new Uri("/Background.png", UriKind.Relative),
                            Title = name,
                            Count =num
                        };
                        tile.Update(tileData);
                        new ToastPrompt() { Title=AppResources.Prompt,Message=AppResources.UpShellTitlePrompt}.Show();
                    }
                }
                else
                {
                        // The new group is added to the bound list and inserted into the database
                        // in the same step.
                        Group g = new Group();
                        g.GroupName = name;
                        GroupList.Add(g);
                        toDoDB.Groups.InsertOnSubmit(g);
                        toDoDB.SubmitChanges();                   
                }                   
            }
            // The dialog is cleared and closed only after a successful save or when the name is
            // unchanged.
            tbGroupname.Text = "";
            cvsEdit.Visibility = Visibility.Collapsed;
            ApplicationBar.IsVisible = true;
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            cvsEdit.Visibility = Visibility.Collapsed;
            tbGroupname.Text = "";
            ApplicationBar.IsVisible = true;
        }
        private void TextBlock_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// 分组菜单按钮
        /// </summary>
        private void TextBlock_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            TextBlock tb = (TextBlock)sender;
           
            #region 传值Groupname
            // The chosen Group is handed over through PhoneApplicationService state under the
            // "groupname" key.
            NavigationService.Navigate(new Uri("/GroupPersonsPage.xaml", UriKind.Relative));
            PhoneApplicationService.Current.State["groupname"] = tb.DataContext as Group;
            #endregion
        }
        private void tbGroupname_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A name longer than 12 trimmed characters is cut to its first 11 characters. For
            // example, a 13-character name becomes 11 characters, and setting Text raises this
            // handler again, which then passes.
            if (tbGroupname.Text.Trim().Length > 12)
            {
                MessageBox.Show(AppResources.GroupNameLengthError);
                tbGroupname.Text = tbGroupname.Text.Substring(0, 11);
            }
        }

        /// <summary>
        /// 固定到首页
        /// </summary>
        private void menuPinToStart_Click(object sender, RoutedEventArgs e)
        {
            // Tiles are keyed by the "groupid=<id>" ending of their URI, matching the URI given to
            // ShellTile.Create below.
            ShellTile shelltile = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().EndsWith("groupid=" + ((sender as Microsoft.Phone.Controls.MenuItem).DataContext as Group).GroupID));
            // The tile lookup comes first, but a trial build refuses pinning before the tile is
            // used.
            if ((Application.Current as App).IsTrial)
            {
                MessageBox.Show(AppResources.TrialPrompt, AppResources.PinLimitPrompt, MessageBoxButton.OK);
                return;
            }
            Group group = (sender as Microsoft.Phone.Controls.MenuItem).DataContext as Group;
            var groupPerosn = from Person todo in toDoDB.Persons where todo.Groupname == @group.GroupName select todo;
            // A group without members is pinned only if the user confirms with OK.
            if (groupPerosn.Count() == 0 && MessageBoxResult.Cancel ==MessageBox.Show(AppResources.PinNoMember,AppResources.Prompt,MessageBoxButton.OKCancel))
            {
                return;
            }
            if (shelltile == null)
            {
                StandardTileData tileData = new StandardTileData
                {
                    BackgroundImage = new Uri("/Background.png", UriKind.Relative),
                    Title = group.GroupName,
                    Count = groupPerosn != null ? groupPerosn.Count() : 0
                };
                // The tile's count is the member count at pin time, and its URI ends with
                // "groupid=<id>", which the tile lookups match on.
                ShellTile.Create(new Uri("/ShellPage.xaml?groupid=" + group.GroupID, UriKind.Relative), tileData);
            }
            else
            {
                // An existing tile gets the current member count and name, and its background
                // image is left as it is.
                new ToastPrompt() { Title = AppResources.Prompt, Message = AppResources.UpShellTitlePrompt }.Show();
                
                {
                    StandardTileData tile = new StandardTileData
                    {
                        Count=groupPerosn != null ? groupPerosn.Count() : 0,
                        Title = group.GroupName
                    };
                    shelltile.Update(tile);
                }

            }
        }
        protected override void OnKeyUp(KeyEventArgs e) 
        {
            base.OnKeyUp(e);
        }
    }
}
