/*
 * Main page that lists saved messages bound to the shared App.ViewModel and routes user actions on
 * them. Loading the page or navigating to it reloads the list with an empty filter, while the
 * search box passes its text to the view model. Each list item's context menu is filled on first
 * open with copy, forward, delete, call and edit entries. Their handlers read the ItemViewModel
 * from the clicked item's DataContext and act on its Message through the clipboard, phone
 * launchers, the view model or navigation to NewMessageView.xaml. The application bar is rebuilt
 * in code on each Loaded event and offers new message, pin to Start, backup and rating.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using SMSAssistant.Resources;
using SMSAssistant.Model;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Coding4Fun.Phone.Controls;

namespace SMSAssistant
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Constructor

        public MainPage()
        {
            InitializeComponent();
            // Every page binds to the same lazily created view model, so this page shows the data
            // held there without copying it.
            this.DataContext = App.ViewModel;
            this.Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        /// <summary>
        /// Both this handler and OnNavigatedTo call LoadData with an empty string, so the list is
        /// reloaded unfiltered; the application bar is replaced by a fresh one each time the page
        /// loads.
        /// </summary>
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            App.ViewModel.LoadData(string.Empty);
            BuildApplicationBar();
        }

        #region MenuItem
        SmsComposeTask smsTask;
        /// <summary>
        /// Opens the SMS composer with the message body filled in and no recipient, so the user
        /// picks one.
        /// </summary>
        private void MenuItem_forward_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null)
            {
                // The menu item inherits the DataContext of the list entry it belongs to, so this
                // yields the ItemViewModel the menu was opened on; any other sender or context is
                // ignored.
                ItemViewModel itemModel = fe.DataContext as ItemViewModel;
                if (itemModel != null)
                {
                    Model.Message msg = itemModel.Message;
                    smsTask = new SmsComposeTask()
                    {
                        Body = msg.Content
                    };
                    smsTask.Show();

                }
            }
        }

        private void MenuItem_delete_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null)
            {
                ItemViewModel itemModel = fe.DataContext as ItemViewModel;
                if (itemModel != null)
                {
                    // The view model removes the message, then a toast confirms it for 1500 ms.
                    App.ViewModel.DeleteMessage(itemModel);

                    ToastPrompt myToast = new ToastPrompt();
                    myToast.Message = string.Format(Resource.DeleteMessageSucceed);
                    myToast.MillisecondsUntilHidden = 1500;
                    myToast.Show();
                }
            }
        }

        private void MenuItem_edit_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null)
            {
                ItemViewModel itemModel = fe.DataContext as ItemViewModel;
                if (itemModel != null)
                {
                    // The message Id goes in the query string, so NewMessageView opens this stored
                    // message rather than a blank one; selecting a list item uses the same URI.
                    this.NavigationService.Navigate(new Uri(string.Format("/NewMessageView.xaml?id={0}", itemModel.Message.Id.ToString()), UriKind.Relative));
                }
            }
        }

        PhoneCallTask phoneCallTask;
        private void MenuItem_call_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null)
            {
                ItemViewModel itemModel = fe.DataContext as ItemViewModel;
                if (itemModel != null)
                {
                    Model.Message message = itemModel.Message;
                    // A message without a contact has no number to dial, so the call entry does
                    // nothing for it.
                    if (message.Contact != null)
                    {
                        phoneCallTask = new PhoneCallTask()
                        {
                            DisplayName = message.Contact.DisplayName,
                            PhoneNumber = message.Contact.PhoneNumber
                        };
                        phoneCallTask.Show();
                    }
                }
            }
        }

        private void MenuItem_copy_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement fe = sender as FrameworkElement;
            if (fe != null)
            {
                ItemViewModel itemModel = fe.DataContext as ItemViewModel;
                if (itemModel != null)
                {
                    Model.Message message = itemModel.Message;
                    // Copies only the message text, not its title or contact, and confirms with a
                    // 1.5 second toast.
                    Clipboard.SetText(message.Content);
                    ToastPrompt myToast = new ToastPrompt();
                    myToast.Message = string.Format(Resource.CopyMessageSucceed);
                    myToast.MillisecondsUntilHidden = 1500;
                    myToast.Show();
                }
            }
        }
        #endregion

        #region Search
        /// <summary>
        /// Focusing the box clears the previous query, so each search starts from empty text.
        /// </summary>
        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            this.searchBox.Text = string.Empty;
        }

        private void ButtonSearch_Click(object sender, RoutedEventArgs e)
        {
            App.ViewModel.Search(searchBox.Text);
        }
        #endregion

        private void ApplicationBarIconButton_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/NewMessageView.xaml", UriKind.Relative));
        }

        private void ApplicationBarMenuItem2_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/BackUpView.xaml", UriKind.Relative));
        }

        MarketplaceReviewTask reviewTask;
        private void ApplicationBarMenuItem3_Click(object sender, EventArgs e)
        {
            reviewTask = new MarketplaceReviewTask();
            reviewTask.Show();
        }

        /// <summary>
        /// Removes every back-stack entry so the main page is the only one left and Back leaves the
        /// app. The count is read once because RemoveBackEntry shrinks the stack, and CanGoBack
        /// guards each removal. The list is then reloaded and a context menu still open is closed.
        /// </summary>
        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            var count = NavigationService.BackStack.Count();
            for (var i = 0; i < count; i++)
            {
                if (NavigationService.CanGoBack)
                {
                    NavigationService.RemoveBackEntry();
                }
            }
            App.ViewModel.LoadData(string.Empty);
            if (menu != null && menu.IsOpen)
            {
                menu.IsOpen = false;
            }
        }

        /// <summary>
        /// Pins a secondary Start tile that opens NewMessageView.xaml. Existing tiles are matched
        /// by a substring of their URI, so any tile pointing at the editor counts, and a repeated
        /// pin only shows a toast.
        /// </summary>
        private void ApplicationBarMenuItem_Click(object sender, EventArgs e)
        {
            //Find if new messgage task exists
            var task = ShellTile.ActiveTiles.FirstOrDefault(x => x.NavigationUri.ToString().Contains("NewMessageView.xaml"));
            if (task != null)
            {
                ToastPrompt myToast = new ToastPrompt();
                myToast.Message = string.Format(Resource.NewMessageAlreadyPined);
                myToast.Show();
                return;
            }
            var shellTileData = new StandardTileData
            {
                Title = Resource.NewMessage,
                Count = 0,
                BackgroundImage = new Uri("/Images/create_new.png", UriKind.Relative),
            };

            ShellTile.Create(new Uri("/NewMessageView.xaml", UriKind.Relative), shellTileData);
        }
        private void BuildApplicationBar()
        {
            // Half-transparent bar: the button creates a new message, and the three menu items pin
            // a tile, open backup and rate the app, in that order.
            ApplicationBar = new ApplicationBar { Opacity = 0.5 };
            var appBarButton = new ApplicationBarIconButton(new Uri("/Images/AppBarIcons/appbar.add.rest.png", UriKind.Relative));
            appBarButton.Click += new EventHandler(ApplicationBarIconButton_Click);
            appBarButton.Text = Resource.NewMessage;
            ApplicationBar.Buttons.Add(appBarButton);

            var appPinMenuItem = new ApplicationBarMenuItem(Resource.PinToStart);
            appPinMenuItem.Click += new EventHandler(ApplicationBarMenuItem_Click);
            ApplicationBar.MenuItems.Add(appPinMenuItem);

            var backupMenuItem = new ApplicationBarMenuItem(Resource.BackupMenuItemLabel);
            backupMenuItem.Click += new EventHandler(ApplicationBarMenuItem2_Click);
            ApplicationBar.MenuItems.Add(backupMenuItem);

            var reviewMenuItem = new ApplicationBarMenuItem(Resource.MenuRateApp);
            reviewMenuItem.Click += new EventHandler(ApplicationBarMenuItem3_Click);
            ApplicationBar.MenuItems.Add(reviewMenuItem);
        }

        /// <summary>
        /// Last context menu opened on a list item, kept so OnNavigatedTo can close it.
        /// </summary>
        ContextMenu menu;
        private void cMenu_Opened(object sender, RoutedEventArgs e)
        {
            menu = sender as ContextMenu;
            // Items are added only while the menu is empty, so a menu opened again is not filled
            // twice.
            if (menu != null && menu.Items.Count == 0)
            {
                var menu_CopyItem = new MenuItem()
                {
                    Header = Resource.MenuCopyHeader
                };
                menu_CopyItem.Click += new RoutedEventHandler(MenuItem_copy_Click);
                menu.Items.Add(menu_CopyItem);

                var menu_ForwardItem = new MenuItem()
                {
                    Header = Resource.MenuForwardHeader,
                };
                menu_ForwardItem.Click += new RoutedEventHandler(MenuItem_forward_Click);
                menu.Items.Add(menu_ForwardItem);

                var menu_DeleteItem = new MenuItem()
                {
                    Header = Resource.MenuDeleteHeader,
                };
                menu_DeleteItem.Click += new RoutedEventHandler(MenuItem_delete_Click);
                menu.Items.Add(menu_DeleteItem);

                var menu_CallItem = new MenuItem()
                {
                    Header = Resource.MenuCallHeader,
                };
                menu_CallItem.Click += new RoutedEventHandler(MenuItem_call_Click);
                menu.Items.Add(menu_CallItem);

                var menu_EditItem = new MenuItem()
                {
                    Header = Resource.MenuEditHeader,
                };
                menu_EditItem.Click += new RoutedEventHandler(MenuItem_edit_Click);
                menu.Items.Add(menu_EditItem);
            }
        }

        /// <summary>
        /// Tapping an entry opens it in the editor by Id; only the first newly selected item is
        /// used, and anything that is not an ItemViewModel is ignored.
        /// </summary>
        private void messageList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                var item = e.AddedItems[0] as ItemViewModel;
                if (item != null)
                {
                    this.NavigationService.Navigate(new Uri(string.Format("/NewMessageView.xaml?id={0}", item.Message.Id.ToString()), UriKind.Relative));
                }
            }
        }
    }
}
