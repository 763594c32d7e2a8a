/*
 * Backs up the local message database to a folder in the signed-in user's SkyDrive and restores
 * from it, through a Live Connect sign-in button and an application bar. Signing in builds a
 * shared static client whose completion events drive the rest: a profile GET reveals the bar, a
 * folder lookup or a folder POST yields the folder id, and an upload then records a Backup through
 * the view model. Sync lists the folder's files and merges them into the local backup table.
 * Delete removes remote files and their rows, and tapping an entry downloads its JSON and replaces
 * all stored messages. Extra GET handlers are attached just before a request and detached in their
 * own completion handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using SMSAssistant.ViewModels;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Live;
using Microsoft.Live.Controls;
using SMSAssistant.Model;
using SMSAssistant.Resources;
using Coding4Fun.Phone.Controls;

namespace SMSAssistant
{
    public partial class BackUpView : PhoneApplicationPage
    {
        /// <summary>
        /// Name of the SkyDrive folder that holds backups; folder listings are scanned for an exact
        /// match on this name, and a missing folder is created with it.
        /// </summary>
        private const string skyDriveFolderName = "smsassistantbackup";
        /// <summary>
        /// Static, so the client, session and status outlive a page instance; InitClient replaces
        /// the client on each connected sign-in, and sign-out sets it to null.
        /// </summary>
        private static LiveConnectClient client;
        private static LiveConnectSession session;
        private static LiveConnectSessionStatus status;
        /// <summary>
        /// Holds the serialized messages of the upload in progress; it is closed and disposed when
        /// that upload completes.
        /// </summary>
        private MemoryStream stream;
        /// <summary>
        /// Id of the backup folder, empty until a folder listing finds it or a folder POST creates
        /// it; once set, later backups and syncs skip the lookup.
        /// </summary>
        private string skyDriveFolderID;
        private BackupViewModel viewmodel;
        /// <summary>
        /// Message count read when a backup starts, reused in the uploaded file name and in the
        /// Backup record.
        /// </summary>
        private int count;
        public BackUpView()
        {
            InitializeComponent();
            InitLabel();
            this.Loaded += new RoutedEventHandler(BackUpView_Loaded);
        }

        void BackUpView_Loaded(object sender, RoutedEventArgs e)
        {
            // A new view model opens its own data context and loads the stored backups sorted
            // newest first.
            this.DataContext = viewmodel = new BackupViewModel();
            BuildApplicationBar();
        }
        //Initialize label text
        private void InitLabel()
        {
            PageTitle.Text = Resource.BackupListHeader;
            signinBtn.SignInText = Resource.SigninText;
            signinBtn.SignOutText = Resource.SignoutText;
        }
        /// <summary>
        /// Raised by the sign-in button whenever the Live session changes; on an error the stored
        /// session and status stay as they were.
        /// </summary>
        private void SignInButton_SessionChanged(object sender, LiveConnectSessionChangedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show( e.Error.Message);
                return;
            }             

            status = e.Status;
            session = e.Session;

            // Only a connected, non-null session gets a client; the "me" request fills in the
            // user's name through btnSignin_GetCompleted, which also reveals the application bar.
            if (e.Session != null && e.Status == LiveConnectSessionStatus.Connected)
            {
                InitClient(e.Session);
                client.GetAsync("me");
                SetBusy(true,Resource.LoadingProfile);
            }
            else
            {
                // Sign-out or a lost session clears the name and hides the bar, so no backup
                // action can start without a client.
                userName.Text = string.Empty;
                client = null;
                ApplicationBar.IsVisible = false;
            }
        }

        /// <summary>
        /// Wires all four completion events to this page; GetCompleted starts with only the profile
        /// handler, and other GET handlers are added per request.
        /// </summary>
        private void InitClient(LiveConnectSession session)
        {
            client = new LiveConnectClient(session);
            client.GetCompleted += new EventHandler<LiveOperationCompletedEventArgs>(btnSignin_GetCompleted);
            client.UploadCompleted += new EventHandler<LiveOperationCompletedEventArgs>(ISFile_UploadCompleted);
            client.PostCompleted += new EventHandler<LiveOperationCompletedEventArgs>(CreateFolder_Completed);
            client.DeleteCompleted += new EventHandler<LiveOperationCompletedEventArgs>(client_DeleteCompleted);
        }

        /// <summary>
        /// Runs once per DeleteAsync; the Backup passed as user state identifies which local row to
        /// drop.
        /// </summary>
        private void client_DeleteCompleted(object sender, LiveOperationCompletedEventArgs e)
        {
            SetBusy(false);
            Backup b = e.UserState as Backup;
            if (e.Error == null)
            {
                if (b != null)
                {
                    viewmodel.Delete(b);
                }
            }
            else if (e.Error.Message.Contains(Resource.DoesNotExist))
            {
                // A delete that fails because the remote file is already gone still removes the
                // local record, so it does not linger in the list.
                if (b != null)
                {
                    viewmodel.Delete(b);
                }
            }
            else
            {
                MessageBox.Show(e.Error.Message, Resource.ErrorMessgeBoxTitle, MessageBoxButton.OK);
            }
        }        

        //Show UserName when sign in
        void btnSignin_GetCompleted(object sender, LiveOperationCompletedEventArgs e)
        {
            SetBusy(false);
            // Detached after the first profile response, so later GET results go only to the
            // handler attached for that request.
            client.GetCompleted -= btnSignin_GetCompleted;
            if (e.Error == null)
            {
                // The greeting appears only when the profile has a name, but on success the bar is
                // revealed either way.
                if (e.Result.ContainsKey("name"))
                {
                    userName.Text = "Hi," + e.Result["name"].ToString();
                }
                ApplicationBar.IsVisible = true;
            }
            else
            {
                MessageBox.Show( e.Error.Message, Resource.ErrorMessgeBoxTitle, MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Rebuilt on each Loaded with three buttons (new backup, delete, sync) and kept hidden
        /// until sign-in finishes loading the profile.
        /// </summary>
        private void BuildApplicationBar()
        {
            ApplicationBar = new Microsoft.Phone.Shell.ApplicationBar()
            {
                Opacity = 0.5
            };
            ApplicationBarIconButton addBackupButton = new ApplicationBarIconButton(new Uri("/Images/AppBarIcons/appbar.add.rest.png", UriKind.Relative));
            addBackupButton.Click += new EventHandler(addBackupButton_Click);
            addBackupButton.Text = Resource.CreateNewBackup;
            ApplicationBar.Buttons.Add(addBackupButton);
            ApplicationBarIconButton deleteBackupButton = new ApplicationBarIconButton(new Uri("/Images/AppBarIcons/delete.png", UriKind.Relative));
            deleteBackupButton.Click += new EventHandler(deleteBackupButton_Click);
            deleteBackupButton.Text = Resource.Delete;
            ApplicationBar.Buttons.Add(deleteBackupButton);
            ApplicationBarIconButton syncButton = new ApplicationBarIconButton(new Uri("/Images/AppBarIcons/refresh.png", UriKind.Relative));
            syncButton.Click += new EventHandler(syncBackupButton_Click);
            syncButton.Text = Resource.Synchronizing;
            ApplicationBar.Buttons.Add(syncButton);
            ApplicationBar.IsVisible = false;
        }

        //Backup messages
        private void addBackupButton_Click(object sender, EventArgs e)
        {
            // The static session and status must show a connected sign-in before anything is read
            // or uploaded.
            if (session == null || status != LiveConnectSessionStatus.Connected)
            {
                MessageBox.Show( Resource.SigninRequired, "",MessageBoxButton.OK);
                return;
            }

            // Captured here and used by UploadFile; an empty message table ends the action before
            // the busy state is set.
            count = viewmodel.MsgDB.Messages.Count();
            if (count == 0)
            {
                MessageBox.Show("No message to backup");
                return;
            }
            // Busy is set first, so an upload that fails at once can clear it again.
            SetBusy(true, Resource.CreatingBackup);
            //First time to backup
            if (string.IsNullOrEmpty(skyDriveFolderID))
            {
                // The folder list is fetched first; GetFolderProperties_Completed then finds or
                // creates the folder and uploads.
                client.GetCompleted += GetFolderProperties_Completed;
                client.GetAsync("me/skydrive/files?filter=folders");
            }
            else
            {
                UploadFile();
            }
        }

        /// <summary>
        /// Drives the indeterminate progress bar and hides the application bar while busy, so a
        /// second action cannot start; the label defaults to a single space.
        /// </summary>
        private void SetBusy(bool isBusy,string msg=" ")
        {
            progressIndicator.IsIndeterminate = isBusy;
            ApplicationBar.IsVisible = !isBusy;
            msgLabel.Text = msg;
        }
        /// <summary>
        /// Looks for the backup folder among the user's SkyDrive folders; when several share the
        /// name, the last one listed wins.
        /// </summary>
        private void GetFolderProperties_Completed(object sender, LiveOperationCompletedEventArgs e)
        {
            client.GetCompleted -= GetFolderProperties_Completed;
            if (e.Error == null)
            {
                Dictionary<string, object> result = (Dictionary<string, object>)e.Result;
                List<Object> listData = (List<object>)result["data"];
                foreach (Dictionary<string, object> dict in listData)
                {
                    if (dict["name"].ToString() == skyDriveFolderName)
                    {
                        skyDriveFolderID = dict["id"].ToString();
                    }
                }
                //Backup Folder not exist
                if (string.IsNullOrEmpty(skyDriveFolderID))
                {
                    // A POST to the SkyDrive root creates the folder; its completion arrives at
                    // CreateFolder_Completed, which stores the new id and uploads.
                    Dictionary<string, object> folderData = new Dictionary<string, object>();
                    folderData.Add("name", skyDriveFolderName);
                    client.PostAsync("me/skydrive", folderData);
                }
                else
                {
                    //Get it,upload file
                    UploadFile();
                }
            }
            else
            {
                SetBusy(false);
                MessageBox.Show(e.Error.Message, Resource.ErrorMessgeBoxTitle, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Turns each file in the backup folder into a Backup and merges the result with the local
        /// table.
        /// </summary>
        void client_BackupFolderGetCompleted(object sender, LiveOperationCompletedEventArgs e)
        {
            SetBusy(false);
            client.GetCompleted -= client_BackupFolderGetCompleted;
            if (e.Error == null)
            {
                Dictionary<string, object> result = (Dictionary<string, object>)e.Result;
                List<Object> listData = (List<object>)result["data"];
                List<Backup> backups = new List<Backup>();
                foreach (Dictionary<string, object> dict in listData)
                {
                    // The file id fills both FileID and BackupFileUrl, created_time is parsed with
                    // DateTime.Parse, and MessageCount stays at its default 0.
                    Backup b = new Backup()
                    {
                        BackupFileUrl = dict["id"].ToString(),
                        BackupTime = DateTime.Parse(dict["created_time"].ToString()),
                        FileID = dict["id"].ToString()
                    };
                    backups.Add(b);
                }
                // An empty folder shows a two-second toast instead of a merge and leaves local
                // records untouched.
                if (backups.Count > 0)
                {
                    viewmodel.MergeBackup(backups);
                }
                else
                {
                    ToastPrompt prompt = new ToastPrompt()
                                             {
                                                 Message = Resource.NoBackup,
                                                 FontSize = 22D,
                                                 VerticalContentAlignment =
                                                     VerticalAlignment.Center,
                                                 MillisecondsUntilHidden =
                                                     2000
                                             };
                    prompt.Show();
                }
            }
            else
            {
                MessageBox.Show(e.Error.Message, Resource.ErrorMessgeBoxTitle, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Sync counterpart of GetFolderProperties_Completed: a missing folder is reported with a
        /// toast and not created, since there would be nothing to list.
        /// </summary>
        private void GetBackFolderProperties_Completed(object sender, LiveOperationCompletedEventArgs e)
        {
            client.GetCompleted -= GetBackFolderProperties_Completed;
            if (e.Error == null)
            {
                Dictionary<string, object> result = (Dictionary<string, object>)e.Result;
                List<Object> listData = (List<object>)result["data"];
                foreach (Dictionary<string, object> dict in listData)
                {
                    if (dict["name"].ToString() == skyDriveFolderName)
                    {
                        skyDriveFolderID = dict["id"].ToString();
                    }
                }
                //Backup Folder not exist
                if (string.IsNullOrEmpty(skyDriveFolderID))
                {
                    ToastPrompt prompt = new ToastPrompt()
                    {
                        Message = Resource.NoBackup,
                        FontSize = 22D,
                        VerticalContentAlignment =
                            VerticalAlignment.Center,
                        MillisecondsUntilHidden =
                            2000
                    };
                    prompt.Show();
                    SetBusy(false);
                    return;
                }

                //List the backup files
                client.GetCompleted += client_BackupFolderGetCompleted;
                // The folder's id plus "/files" lists its contents for
                // client_BackupFolderGetCompleted.
                client.GetAsync(string.Concat(skyDriveFolderID,"/files"));
            }
            else
            {
                SetBusy(false);
                MessageBox.Show(e.Error.Message, Resource.ErrorMessgeBoxTitle, MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Reached only through PostAsync; the id from the response is kept for later backups, and
        /// the upload starts right away.
        /// </summary>
        private void CreateFolder_Completed(object sender, LiveOperationCompletedEventArgs e)
        {
            if (e.Error == null)
            {
                Dictionary<string, object> dict = (Dictionary<string, object>)e.Result;
                skyDriveFolderID = dict["id"].ToString();
                UploadFile();
            }
            else
            {
                SetBusy(false);
                MessageBox.Show(e.Error.Message, Resource.ErrorMessgeBoxTitle, MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Does nothing when the folder id is empty; otherwise serializes every stored message as
        /// JSON into a fresh memory stream and uploads it under a new name.
        /// </summary>
        private void UploadFile()
        {
            if (!string.IsNullOrEmpty(skyDriveFolderID))
            {
                try
                {
                    stream = new MemoryStream();
                    List<Message> msgs = viewmodel.MsgDB.Messages.ToList();
                    // The name joins a new GUID, "_mc_", the message count and ".TXT"; for 42
                    // messages it reads "<guid>_mc_42.TXT", so names do not collide.
                    Backup b = new Backup()
                    {
                        BackupTime = DateTime.UtcNow,
                        BackupFileUrl = string.Concat(Guid.NewGuid().ToString(),
                                                      "_mc_",
                                                      count,
                                                      ".TXT"),
                        MessageCount = count
                    };
                    Serialize(stream,msgs);
                    // Rewound after writing so the upload reads the stream from its start.
                    stream.Position = 0;
                    // True lets an existing file of the same name be overwritten; the Backup
                    // travels as user state so the completion handler can record it.
                    client.UploadAsync(skyDriveFolderID, b.BackupFileUrl, true, stream, b);
                }
                catch (Exception e)
                {
                    // A failure while reading messages, serializing or starting the upload is
                    // shown here and never reaches the upload handler.
                    SetBusy(false);
                    MessageBox.Show(e.Message, Resource.ErrorMessgeBoxTitle,MessageBoxButton.OK);
                }
            }
        }

        /// <summary>
        /// The stream is released whatever the outcome; on success the returned file id completes
        /// the Backup, which is saved locally and inserted at the top of the list.
        /// </summary>
        void ISFile_UploadCompleted(object sender, LiveOperationCompletedEventArgs args)
        {
            if (stream != null)
            {
                stream.Close();
                stream.Dispose();
            }
            SetBusy(false);
            if (args.Error == null)
            {
                try
                {
                    var result = (Dictionary<string, object>)args.Result;
                    string fileID = result["id"].ToString();
                    Backup b = args.UserState as Backup;
                    if (b != null)
                    {
                        b.FileID = fileID;
                        viewmodel.Insert(b);
                        ToastPrompt prompt = new ToastPrompt()
                                             {
                                                 Message = Resource.BackupCreated,
                                                 FontSize = 22D,
                                                 VerticalContentAlignment =
                                                     VerticalAlignment.Center,
                                                 MillisecondsUntilHidden
                                                     = 2000
                                             };
                        prompt.Show();
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show(e.Message, Resource.ErrorMessgeBoxTitle,MessageBoxButton.OK);
                }
            }
            else
            {
                MessageBox.Show( args.Error.Message, Resource.ErrorMessgeBoxTitle,MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Lists the remote backups and merges the listing into the local table, first finding the
        /// folder id if it is not yet known.
        /// </summary>
        private void syncBackupButton_Click(object sender, EventArgs e)
        {
            //Backup folder not known yet
            if (string.IsNullOrEmpty(skyDriveFolderID))
            {
                client.GetCompleted += GetBackFolderProperties_Completed;
                client.GetAsync("me/skydrive/files?filter=folders");
            }
            else
            {
                //List the backup files
                client.GetCompleted += client_BackupFolderGetCompleted;
                client.GetAsync(string.Concat(skyDriveFolderID, "/files"));
            }

            SetBusy(true, Resource.Synchronizing);
        }

        /// <summary>
        /// Asks once for confirmation, then starts one DeleteAsync per selected Backup with the
        /// Backup as user state; each completion runs client_DeleteCompleted.
        /// </summary>
        private void deleteBackupButton_Click(object sender, EventArgs e)
        {
            if (backupList.SelectedItems != null && backupList.SelectedItems.Count > 0)
            {
                MessageBoxResult res = MessageBox.Show( Resource.ConfirmToDelete, "", MessageBoxButton.OKCancel);
                if (res == MessageBoxResult.Cancel)
                {
                    return;
                }
                foreach (object obj in backupList.SelectedItems)
                {
                    Backup b = obj as Backup;
                    if (b != null)
                    {
                        client.DeleteAsync(b.FileID, b);
                        SetBusy(true, Resource.DeleteBackup);
                    }
                }
            }
            else
            {
                MessageBox.Show(Resource.SelectABackupRequired);
            }
        }

        /// <summary>
        /// The serializer is built from the object's runtime type, so a List&lt;Message&gt; is
        /// written as a JSON array; a null stream or object writes nothing.
        /// </summary>
        public static void Serialize(System.IO.Stream streamObject, object objForSerialization)
        {
            if (objForSerialization == null || streamObject == null) return;
            //Construct a DataContractJsonSerializer object and 
            //call WriteObject to serialize the object 
            //into the stream.
            DataContractJsonSerializer jsonSer = new DataContractJsonSerializer(objForSerialization.GetType());
            jsonSer.WriteObject(streamObject, objForSerialization);
        }
        /// <summary>
        /// Returns null for a null type or stream; otherwise reads the JSON as the given type, and
        /// the caller casts the result.
        /// </summary>
        public static object Deserialize(System.IO.Stream streamObject, Type serializedObjectType)
        {
            if (serializedObjectType == null || streamObject == null) return null;

            DataContractJsonSerializer jsonSer = new DataContractJsonSerializer(serializedObjectType);
            //Read the contents of the stream and  
            //deserialize them into an object of the given type.

            return jsonSer.ReadObject(streamObject);
        }

        /// <summary>
        /// Handles a tap on an entry in the backup list; the tapped element's DataContext is the
        /// Backup to restore.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement element = sender as FrameworkElement;
            if (element != null)
            {
                Backup b = element.DataContext as Backup;
                if (b != null)
                {
                    if (session == null || status != LiveConnectSessionStatus.Connected)
                    {
                        MessageBox.Show(Resource.SigninRequired, "", MessageBoxButton.OK);
                        return;
                    }
                    MessageBoxResult res = MessageBox.Show(Resource.ConfirmToRestore, "", MessageBoxButton.OKCancel);
                    if (res == MessageBoxResult.Cancel)
                    {
                        return;
                    }
                    // Detached first, so a second tap before the download completes restores once.
                    client.DownloadCompleted -= client_DownloadCompleted;
                    client.DownloadCompleted += client_DownloadCompleted;
                    // The file's id plus "/content" downloads its body; the Backup is passed along
                    // so the toast can show its time.
                    client.DownloadAsync(string.Concat(b.FileID, "/content"), b);

                    SetBusy(true, Resource.RestoreBackup);
                }
            }
        }

        /// <summary>
        /// Detaches itself so the next restore attaches a fresh handler; the downloaded JSON is
        /// read back as a List&lt;Message&gt;.
        /// </summary>
        void client_DownloadCompleted(object sender, LiveDownloadCompletedEventArgs e)
        {
            client.DownloadCompleted -= client_DownloadCompleted;
            SetBusy(false);
            if (e.Error == null)
            {
                Backup b = e.UserState as Backup;
                if (b != null)
                {
                    //Store new data
                    List<Message> msgs =Deserialize(e.Result,typeof (List<Message>)) as List<Message>;
                    // A null or empty list leaves the stored messages unchanged and shows no
                    // toast.
                    if (msgs != null && msgs.Count > 0)
                    {
                        // Replaces every stored message with the downloaded ones in a single
                        // submit.
                        viewmodel.Restore(msgs);
                        ToastPrompt prompt = new ToastPrompt()
                        {
                            Message = string.Format(Resource.RestroedToBackup, b.BackupTime),
                            FontSize = 22D,
                            VerticalContentAlignment =
                                VerticalAlignment.Center,
                            MillisecondsUntilHidden
                                = 2000
                        };
                        prompt.Show();
                    }
                }
            }
            else
            {
                MessageBox.Show(e.Error.Message, Resource.ErrorMessgeBoxTitle, MessageBoxButton.OK);
            }
        }
    }
}
