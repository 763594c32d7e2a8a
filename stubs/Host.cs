// The stand-in phone's host and device: does the phone's part for one app. It loads the app's
// assembly, creates its App, raises Launching, opens the start page, runs the dispatcher's queued
// work and plays what the user does (taps, Back, coming back to the app). The device writes what
// the phone shows as lines, reads the user's answers as lines, and reads the address book from a
// plain text file.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.Live.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.UserData;

namespace StandIn
{
    public static class Device
    {
        /// <summary>Everything the phone has shown, one line each.</summary>
        public static readonly List<string> Shown = new List<string>();
        public static TextReader In = Console.In;
        public static TextWriter Out = Console.Out;
        /// <summary>One contact a line: name;number,number;picture file (optional, relative to this file).</summary>
        public static string AddressBookFile = Environment.GetEnvironmentVariable("PHONE_CONTACTS") ?? Path.Combine(AppContext.BaseDirectory, "Contacts.txt");
        /// <summary>The folder that stands in for the signed-in user's online drive.</summary>
        public static string DriveFolder = Environment.GetEnvironmentVariable("LIVE_DRIVE") ?? Path.Combine(Path.GetTempPath(), "live-drive");
        internal static bool Licensed;

        /// <summary>A new phone: no stored files, tiles, licence or shown lines.</summary>
        public static void Reset()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                foreach (string folder in store.GetDirectoryNames("*"))
                {
                    foreach (string file in store.GetFileNames(folder + "/*")) store.DeleteFile(folder + "/" + file);
                    store.DeleteDirectory(folder);
                }
                foreach (string file in store.GetFileNames("*")) store.DeleteFile(file);
            }
            ShellTile.Pinned.Clear();
            Licensed = false;
            Shown.Clear();
        }

        internal static void Show(string line)
        {
            lock (Shown) Shown.Add(line);
            Out.WriteLine(line);
        }

        internal static string Answer() { return In.ReadLine(); }

        internal static List<Contact> AddressBook()
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(AddressBookFile));
            return File.ReadAllLines(AddressBookFile).Where(l => l.Trim().Length > 0).Select(line =>
            {
                string[] fields = line.Split(';');
                return new Contact
                {
                    DisplayName = fields[0],
                    PhoneNumbers = fields[1].Split(',').Where(n => n.Length > 0).Select(n => new ContactPhoneNumber { PhoneNumber = n.Trim() }).ToList(),
                    PicturePath = fields.Length > 2 && fields[2].Trim().Length > 0 ? Path.Combine(folder, fields[2].Trim()) : null
                };
            }).ToList();
        }
    }

    public class PhoneHost
    {
        private static readonly Dictionary<FieldInfo, object> firstValues = new Dictionary<FieldInfo, object>();
        private readonly HashSet<object> wired = new HashSet<object>();

        public PhoneHost(Assembly app) { AppAssembly = app; }

        public Assembly AppAssembly { get; }
        public Application Application { get; private set; }
        public bool Ended { get; private set; }
        public PhoneApplicationPage Page => (PhoneApplicationPage)PhoneApplicationFrame.Current.Content;
        /// <summary>How long the queue must stay empty before an action counts as done.</summary>
        public int QuietMs { get; set; } = 30;

        public static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.Error.WriteLine("usage: Phone <app assembly> [start page, e.g. /ShellPage.xaml?groupid=1]");
                return 2;
            }
            var host = new PhoneHost(Assembly.LoadFrom(Path.GetFullPath(args[0])));
            host.Start(args.Length > 1 ? args[1] : "/MainPage.xaml");
            while (!host.Ended && Device.In.ReadLine() != null) { }
            if (!host.Ended) host.Close();
            return 0;
        }

        /// <summary>Starts the app as a new process would: its statics as first loaded.</summary>
        public void Start(string page = "/MainPage.xaml")
        {
            foreach (Type type in AppAssembly.GetTypes().Where(t => !t.ContainsGenericParameters))
            {
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral && !f.IsInitOnly))
                {
                    if (firstValues.TryGetValue(field, out object value)) field.SetValue(null, value);
                    else firstValues[field] = field.GetValue(null);
                }
            }
            Ended = false;
            Application = null;
            Dispatcher.UI.Clear();
            Environment.CurrentDirectory = Path.GetDirectoryName(AppAssembly.Location);
            Do(() =>
            {
                Application = (Application)Activator.CreateInstance(AppAssembly.GetTypes().First(t => t.IsSubclassOf(typeof(Application))));
                PhoneApplicationService.Current.RaiseLaunching();
                PhoneApplicationFrame.Current.Navigate(new Uri(page, UriKind.Relative));
            });
        }

        /// <summary>Runs an action on the UI thread, then the work it queued.</summary>
        public void Do(Action action)
        {
            if (Ended) throw new InvalidOperationException("The app has ended.");
            Run(action);
            Dispatcher.UI.Drain(Run, QuietMs);
        }

        /// <summary>Runs the queued work until the condition holds, for work on other threads.</summary>
        public void Until(Func<bool> done)
        {
            for (int i = 0; i < 200 && !done(); i++) Do(() => { });
        }

        /// <summary>A tap on a control; with a handler name, the control is one of an item
        /// template whose tap event the template wires (once) to that method of the page.</summary>
        public void Tap(object control, string handler = null)
        {
            if (handler != null && wired.Add(control))
            {
                Type type = control.GetType();
                XamlLoader.Wire(control, type.GetEvent("Click") ?? type.GetEvent("Opened") ?? type.GetEvent("MouseLeftButtonUp"), handler, Page);
            }
            Do(() =>
            {
                switch (control)
                {
                    case ButtonBase button: button.Tap(); break;
                    case MenuItem item: item.Tap(); break;
                    case ApplicationBarMenuItem item: item.Tap(); break;
                    case ContextMenu menu: menu.IsOpen = true; break;
                    case SignInButton signIn: signIn.Tap(); break;
                    case UIElement element: element.RaiseTap(); break;
                }
            });
        }

        /// <summary>Opens a jump list's group view and picks a group in it.</summary>
        public void JumpTo(LongListSelector selector, object group)
        {
            Do(selector.OpenGroupView);
            Do(() => selector.PickGroup(group));
        }

        /// <summary>The hardware Back key: back to the previous page, or out of the app.</summary>
        public void Back()
        {
            Do(() =>
            {
                var e = new CancelEventArgs();
                Page.RaiseBackKeyPress(e);
                if (e.Cancel) return;
                if (PhoneApplicationFrame.Current.CanGoBack) PhoneApplicationFrame.Current.GoBack();
                else Close();
            });
        }

        /// <summary>The user comes back to the app from a launcher or chooser.</summary>
        public void Resume()
        {
            Do(() =>
            {
                PhoneApplicationService.Current.RaiseDeactivated();
                PhoneApplicationService.Current.RaiseActivated();
                PhoneApplicationFrame.Current.Resume();
            });
        }

        public void Close()
        {
            Run(PhoneApplicationService.Current.RaiseClosing);
            End("App closed");
        }

        private void Run(Action action)
        {
            if (Ended) return;
            try
            {
                action();
            }
            catch (Exception e)
            {
                Exception cause = e is TargetInvocationException ? e.InnerException : e;
                if (Application == null || !Application.RaiseUnhandled(cause)) End("App ended: " + cause.GetType().Name + ": " + cause.Message);
            }
        }

        private void End(string line)
        {
            Ended = true;
            Dispatcher.UI.Clear();
            Device.Show(line);
        }
    }
}
