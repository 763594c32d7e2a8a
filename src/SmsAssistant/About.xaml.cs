/*
 * Wires each About page button to a phone launcher: most open the web browser on a fixed address,
 * and two open the email composer, one prefilled with a share message and one addressed to a
 * support mailbox. Every handler builds a fresh task, sets its target and calls Show inside a try
 * block whose empty catch drops any exception, so a failed launch leaves the page as it was with
 * no message. The handlers share no state and may run in any order.
 */
using Microsoft.Phone.Controls;
using Microsoft.Phone.Tasks;
using System;
using System.Windows;

namespace SmsAssistant
{
    public partial class About : PhoneApplicationPage
    {
        public About()
        {
            // Must run before any click can arrive, because it creates the buttons whose Click
            // events reach the handlers below.
            InitializeComponent();
        }

        /// <summary>
        /// Sets only subject and body; no recipient is given, so the user picks one in the composer
        /// and decides whether to send.
        /// </summary>
        private void ShareThis_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                EmailComposeTask ect = new EmailComposeTask();
                ect.Subject = "Share Game";
                ect.Body = "Dear friends, I am now using the Mass SMS, it is very useful. you can: http://www.immmooo.example looking to play it RALTADOR shop or search for ";
                // Show hands control to the composer, so the app may be deactivated until the user
                // comes back.
                ect.Show();
            }
            catch (Exception)
            {
            }
        }

        private void CommentUs_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask wbt = null;
            try
            {
                wbt = new WebBrowserTask();
                // Assigns a Uri object, while most other handlers assign the string URL property;
                // the Uri constructor throws on a malformed address, and the catch below absorbs
                // that.
                wbt.Uri = new System.Uri("http://www.immmooo.example");
                wbt.Show();
            }
            catch (Exception)
            {
            }
        }

        private void MoreRALTADOR_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask wbt = null;
            try
            {
                wbt = new WebBrowserTask();
                // Opens the same address as CommentUs_Click, set through the URL string.
                wbt.URL = "http://www.immmooo.example";
                wbt.Show();
            }
            catch (Exception)
            {
            }
        }

        private void csmmmooo_Click(object sender, RoutedEventArgs e)
        {
            EmailComposeTask eTask = null;
            try
            {
                eTask = new EmailComposeTask();
                // Only the recipient is filled in; subject and body are left to the user.
                eTask.To = "cs@raltador.example";
                eTask.Show();
            }
            catch (Exception)
            {
            }

        }

        private void immmooo_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask wbt = null;
            try
            {
                wbt = new WebBrowserTask();
                wbt.URL = "http://www.immmooo.example";
                wbt.Show();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each of button1 through button5 opens one fixed page and differs from the others only in
        /// the address.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask wbt = null;
            try
            {
                wbt = new WebBrowserTask();
                wbt.URL = "http://www.flickr.com/photos/immmooo/";
                wbt.Show();
            }
            catch (Exception)
            {
            }
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask wbt = null;
            try
            {
                wbt = new WebBrowserTask();
                wbt.Uri = new System.Uri("http://feeds.feedburner.com/raltador");
                wbt.Show();
            }
            catch (Exception)
            {
            }
        }

        private void button3_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask wbt = null;
            try
            {
                wbt = new WebBrowserTask();
                wbt.URL = "http://www.youtube.com/user/iRALTADOR";
                wbt.Show();
            }
            catch (Exception)
            {
            }
        }

        private void button4_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask wbt = null;
            try
            {
                wbt = new WebBrowserTask();
                wbt.URL = "http://www.facebook.com/pages/RALTADOR/27647920465";
                wbt.Show();
            }
            catch (Exception)
            {
            }
        }

        private void button5_Click(object sender, RoutedEventArgs e)
        {
            WebBrowserTask wbt = null;
            try
            {
                wbt = new WebBrowserTask();
                wbt.URL = "http://www.twitter.com/immmooo";
                wbt.Show();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Nothing is prepared on load, since every launcher is built on demand in its own click
        /// handler.
        /// </summary>
        private void PhoneApplicationPage_Loaded(object sender, RoutedEventArgs e)
        {
        }


    }
}
