/*
 * Exposes one shared AppResources instance through Apprs so bindings can read localized strings.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace SmsAssistant
{
    public class LocalizedStrings
    {
        public LocalizedStrings()
        {
        }

        /// <summary>
        /// Gets the apprs.
        /// </summary>
        /// <value>The apprs.</value>
        public AppResources Apprs { get { return rs; } }

        /// <summary>
        /// Static, so every instance returns the same object.
        /// </summary>
        private static AppResources rs = new AppResources();
    }
}
