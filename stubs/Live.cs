// Stands in for the Live SDK for Windows Phone (Microsoft.Live, Microsoft.Live.Controls). Signing
// in is a plain stand-in: a tap on the SignInButton connects. The online drive is a small working
// replacement in a local folder (StandIn.Device.DriveFolder): its folders are the drive's root
// folders and their files the drive's files. Each call completes through its event, queued on the
// dispatcher, with its UserState.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Live;
using StandIn;

namespace Microsoft.Live
{
    public enum LiveConnectSessionStatus { Unknown, Connected, NotConnected }

    public class LiveConnectSession { }

    public class LiveConnectException : Exception
    {
        public LiveConnectException(string message) : base(message) { }
    }

    public class LiveConnectSessionChangedEventArgs : EventArgs
    {
        internal LiveConnectSessionChangedEventArgs(LiveConnectSessionStatus status, LiveConnectSession session)
        {
            Status = status;
            Session = session;
        }

        public LiveConnectSessionStatus Status { get; }
        public LiveConnectSession Session { get; }
        /// <summary>
        /// Never set, so always null; in the Live SDK it holds a failed sign-in's error.
        /// </summary>
        public Exception Error { get; }
    }

    public class LiveOperationCompletedEventArgs : EventArgs
    {
        internal LiveOperationCompletedEventArgs(IDictionary<string, object> result, Exception error, object userState)
        {
            Result = result;
            Error = error;
            UserState = userState;
        }

        public IDictionary<string, object> Result { get; }
        public Exception Error { get; }
        public object UserState { get; }
    }

    public class LiveDownloadCompletedEventArgs : EventArgs
    {
        internal LiveDownloadCompletedEventArgs(Stream result, Exception error, object userState)
        {
            Result = result;
            Error = error;
            UserState = userState;
        }

        public Stream Result { get; }
        public Exception Error { get; }
        public object UserState { get; }
    }

    /// <summary>Paths: "me", "me/skydrive" (the root), "me/skydrive/files?filter=folders",
    /// "folder.NAME/files", "file.FOLDER/NAME" and "file.FOLDER/NAME/content".</summary>
    public class LiveConnectClient
    {
        /// <summary>
        /// The session is ignored, so calls work the same signed in or not.
        /// </summary>
        public LiveConnectClient(LiveConnectSession session) { }

        public event EventHandler<LiveOperationCompletedEventArgs> GetCompleted;
        public event EventHandler<LiveOperationCompletedEventArgs> PostCompleted;
        public event EventHandler<LiveOperationCompletedEventArgs> UploadCompleted;
        public event EventHandler<LiveOperationCompletedEventArgs> DeleteCompleted;
        public event EventHandler<LiveDownloadCompletedEventArgs> DownloadCompleted;

        public void GetAsync(string path)
        {
            var args = Operation(() =>
            {
                if (path == "me") return new Dictionary<string, object> { { "id", "me" }, { "name", Environment.UserName } };
                // Any me/skydrive/files path lists only the root's folders, whatever its query;
                // the Live SDK also lists files unless a folder filter is given.
                bool root = path.StartsWith("me/skydrive/files");
                string folder = root ? Device.DriveFolder : Local(path.Substring(0, path.Length - "/files".Length));
                if (!Directory.Exists(folder)) throw Missing(path);
                var entries = root ? Directory.GetDirectories(folder) : Directory.GetFiles(folder);
                return new Dictionary<string, object> { { "data", entries.OrderBy(e => e).Select(Entry).ToList<object>() } };
            }, null);
            Dispatcher.UI.BeginInvoke(() => GetCompleted?.Invoke(this, args));
        }

        public void PostAsync(string path, IDictionary<string, object> body)
        {
            var args = Operation(() =>
            {
                // The path is ignored: the new folder is always made in the root.
                string folder = Path.Combine(Device.DriveFolder, body["name"].ToString());
                Directory.CreateDirectory(folder);
                return Entry(folder);
            }, null);
            Dispatcher.UI.BeginInvoke(() => PostCompleted?.Invoke(this, args));
        }

        public void UploadAsync(string path, string fileName, bool overwrite, Stream inputStream, object userState)
        {
            var args = Operation(() =>
            {
                string file = Path.Combine(Local(path), fileName);
                using (var output = new FileStream(file, overwrite ? FileMode.Create : FileMode.CreateNew)) inputStream.CopyTo(output);
                return Entry(file);
            }, userState);
            Dispatcher.UI.BeginInvoke(() => UploadCompleted?.Invoke(this, args));
        }

        public void DeleteAsync(string path, object userState)
        {
            var args = Operation(() =>
            {
                string file = Local(path);
                if (!File.Exists(file)) throw Missing(path);
                File.Delete(file);
                return new Dictionary<string, object>();
            }, userState);
            Dispatcher.UI.BeginInvoke(() => DeleteCompleted?.Invoke(this, args));
        }

        public void DownloadAsync(string path, object userState)
        {
            string file = Local(path.Substring(0, path.Length - "/content".Length));
            var args = File.Exists(file)
                ? new LiveDownloadCompletedEventArgs(new MemoryStream(File.ReadAllBytes(file)), null, userState)
                : new LiveDownloadCompletedEventArgs(null, Missing(path), userState);
            Dispatcher.UI.BeginInvoke(() => DownloadCompleted?.Invoke(this, args));
        }

        private static LiveOperationCompletedEventArgs Operation(Func<Dictionary<string, object>> work, object userState)
        {
            // Only LiveConnectException and IOException reach the event's Error; other exceptions
            // escape the calling method, whereas the Live SDK reports failures through the
            // completed event.
            try
            {
                return new LiveOperationCompletedEventArgs(work(), null, userState);
            }
            catch (Exception e) when (e is LiveConnectException || e is IOException)
            {
                return new LiveOperationCompletedEventArgs(null, e, userState);
            }
        }

        private static LiveConnectException Missing(string path)
        {
            return new LiveConnectException("The resource '" + path + "' does not exist.");
        }

        /// <summary>The local path of a drive id: "folder.NAME" or "file.FOLDER/NAME".</summary>
        private static string Local(string id)
        {
            return Path.Combine(Device.DriveFolder, id.Substring(id.IndexOf('.') + 1));
        }

        private static Dictionary<string, object> Entry(string local)
        {
            string relative = Path.GetRelativePath(Device.DriveFolder, local);
            return new Dictionary<string, object>
            {
                { "id", (Directory.Exists(local) ? "folder." : "file.") + relative.Replace('\\', '/') },
                { "name", Path.GetFileName(local) },
                { "created_time", File.GetLastWriteTimeUtc(local).ToString("o") }
            };
        }
    }
}

namespace Microsoft.Live.Controls
{
    /// <summary>A tap signs in, and a tap when signed in signs out.</summary>
    public class SignInButton : Control
    {
        private LiveConnectSession session;
        public string SignInText { get; set; }
        public string SignOutText { get; set; }
        public event EventHandler<LiveConnectSessionChangedEventArgs> SessionChanged;

        internal void Tap()
        {
            // A tap toggles the connection at once, with no sign-in page, scopes or token.
            session = session == null ? new LiveConnectSession() : null;
            var status = session == null ? LiveConnectSessionStatus.NotConnected : LiveConnectSessionStatus.Connected;
            SessionChanged?.Invoke(this, new LiveConnectSessionChangedEventArgs(status, session));
        }
    }
}
