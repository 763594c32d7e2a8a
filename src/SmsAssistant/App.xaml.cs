using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Marketplace;
using Microsoft.Phone.Shell;
using System.Diagnostics;

namespace SmsAssistant
{
    /// <summary>
    /// Provides application-specific behavior to supplement the default Application class.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// One LicenseInformation serves the whole process, and only CheckLicense queries it.
        /// </summary>
        private static readonly LicenseInformation _licenseInfo = new LicenseInformation();
        /// <summary>
        /// Starts as true, so anything that reads IsTrial before Launching or Activated has run
        /// treats the app as a trial.
        /// </summary>
        private static bool _isTrial = true;
        public static bool isChanges = false;

        /// <summary>
        /// Reads the static flag, so every caller sees the result of the most recent CheckLicense
        /// call.
        /// </summary>
        public bool IsTrial { get { return _isTrial; } }

        /// <summary>
        /// Check License
        /// </summary>
        private void CheckLicense()
        {
            // Called from both Launching and Activated because only one of them fires for a given
            // start. The answer stays cached in _isTrial until the next call.
            _isTrial = _licenseInfo.IsTrial();
        }

        // Easy access to the root frame of the Phone Application.
        /// <summary>
        /// Gets the root frame.
        /// </summary>
        /// <value>The root frame.</value>
        public PhoneApplicationFrame RootFrame { get; private set; }

        /// <summary>
        /// The constructor runs each time the process starts, so the database check below runs then
        /// too.
        /// </summary>
        public App()
        {
            // Global handler for uncaught exceptions. 
            UnhandledException += Application_UnhandledException;

            // Standard Silverlight initialization
            InitializeComponent();

            // Phone-specific initialization
            InitializePhoneApplication();

            // Show graphics profiling information while debugging.
            if (Debugger.IsAttached)
            {
                // Display the current frame rate counters.
                Application.Current.Host.Settings.EnableFrameRateCounter = true;

                // Prevent the screen from turning off while under the debugger by disabling
                // the application's idle detection.
                // Caution:- Use this under debug mode only. Application that disables user idle detection will continue to run
                // and consume battery power when the user is not using the phone.
                PhoneApplicationService.Current.UserIdleDetectionMode = IdleDetectionMode.Disabled;
            }

            // 创本地库
            using (ToDataContext todb = new ToDataContext(ToDataContext.DBConnectionString))
            {
                // LINQ to SQL CreateDatabase fails if the database already exists, so it is only
                // created when the check finds none.
                if (!todb.DatabaseExists())
                {
                    todb.CreateDatabase();
                }
            }
        }

        // Code to execute when the application is launching (eg, from Start)
        // This code will not execute when the application is reactivated
        /// <summary>
        /// Launchings the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Microsoft.Phone.Shell.LaunchingEventArgs"/> instance containing the event data.</param>
        private void Application_Launching(object sender, LaunchingEventArgs e)
        {
            CheckLicense();
        }

        // Code to execute when the application is activated (brought to foreground)
        // This code will not execute when the application is first launched
        /// <summary>
        /// Activateds the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Microsoft.Phone.Shell.ActivatedEventArgs"/> instance containing the event data.</param>
        private void Application_Activated(object sender, ActivatedEventArgs e)
        {
            CheckLicense();
        }

        // Code to execute when the application is deactivated (sent to background)
        // This code will not execute when the application is closing
        /// <summary>
        /// Deactivateds the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Microsoft.Phone.Shell.DeactivatedEventArgs"/> instance containing the event data.</param>
        private void Application_Deactivated(object sender, DeactivatedEventArgs e)
        {
            
        }

        // Code to execute when the application is closing (eg, user hit Back)
        // This code will not execute when the application is deactivated
        /// <summary>
        /// Closings the specified sender.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="Microsoft.Phone.Shell.ClosingEventArgs"/> instance containing the event data.</param>
        private void Application_Closing(object sender, ClosingEventArgs e)
        {
           
        }

        // Code to execute if a navigation fails
        /// <summary>
        /// Roots frame_ navigation failed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.NavigationFailedEventArgs"/> instance containing the event data.</param>
        private void RootFrame_NavigationFailed(object sender, NavigationFailedEventArgs e)
        {
            // Without a debugger nothing marks the failure handled, so it reaches the
            // unhandled-exception path.
            if (Debugger.IsAttached)
            {
                // A navigation has failed; break into the debugger
                Debugger.Break();
            }
        }

        // Code to execute on Unhandled Exceptions
        /// <summary>
        /// Handles the UnhandledException event of the Application control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.ApplicationUnhandledExceptionEventArgs"/> instance containing the event data.</param>
        private void Application_UnhandledException(object sender, ApplicationUnhandledExceptionEventArgs e)
        {
            // Without a debugger e.Handled stays false, so the runtime treats the exception as
            // fatal and closes the app.
            if (Debugger.IsAttached)
            {
                // An unhandled exception has occurred; break into the debugger
                Debugger.Break();
            }
        }


        #region Phone application initialization

        // Avoid double-initialization
        private bool phoneApplicationInitialized = false;

        // Do not add any additional code to this method
        /// <summary>
        /// Initializes the phone application.
        /// </summary>
        private void InitializePhoneApplication()
        {
            // The flag keeps a second call from attaching the Navigated and NavigationFailed
            // handlers twice.
            if (phoneApplicationInitialized)
                return;

            // Create the frame but don't set it as RootVisual yet; this allows the splash
            // screen to remain active until the application is ready to render.
            RootFrame = new TransitionFrame();

            //Set the Theme
            Visibility th = (Visibility)Resources["PhoneLightThemeVisibility"];
            // PhoneLightThemeVisibility is Visible only under the light theme, so the frame
            // background is white on the light theme and black on the dark one.
            RootFrame.Background = new SolidColorBrush(th == Visibility.Visible ? Colors.White : Colors.Black);


            // The first completed navigation sets RootVisual and then removes this handler, so it
            // runs exactly once.
            RootFrame.Navigated += CompleteInitializePhoneApplication;

            // Handle navigation failures
            RootFrame.NavigationFailed += RootFrame_NavigationFailed;

            phoneApplicationInitialized = true;
        }

        // Do not add any additional code to this method
        /// <summary>
        /// Completes the initialize phone application.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.Windows.Navigation.NavigationEventArgs"/> instance containing the event data.</param>
        private void CompleteInitializePhoneApplication(object sender, NavigationEventArgs e)
        {
            // Set the root visual to allow the application to render
            if (RootVisual != RootFrame)
                RootVisual = RootFrame;

            // Remove this handler since it is no longer needed
            RootFrame.Navigated -= CompleteInitializePhoneApplication;
        }

        #endregion
    }
}
