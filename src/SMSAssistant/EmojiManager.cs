/*
 * Loads the emoji catalogue from an XML file on a worker thread and publishes it through one
 * shared instance. Load queues LoadEmoji on the thread pool, and LoadEmoji turns every Item
 * element into an Emoji. It then hands the finished list to the UI dispatcher, which stores it in
 * EmojiList and raises EmojiLoaded on that thread. EmojiList stays null until that dispatched step
 * runs, so callers should wait for EmojiLoaded.
 */
using SMSAssistant.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SMSAssistant
{
    using System.Threading;
    using System.Windows;

    public class EmojiManager
    {
        static EmojiManager instance;
        /// <summary>
        /// Created on first access; the constructor is private, so this getter is the only way to
        /// get an instance.
        /// </summary>
        public static EmojiManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new EmojiManager();
                }
                return instance;
            }
        }

        public event EventHandler EmojiLoaded;

        private const string IMAGEPATH = "/Images/Emoji/";
        private const string EMOJIXMLFILE = "EMOJI.xml";

        private bool isLoaded;
        public bool IsLoaded
        {
            get
            {
                return isLoaded;
            }
            set
            {
                isLoaded = value;
            }
        }

        List<Emoji> emojiList;
        public List<Emoji> EmojiList
        {
            get
            {
                return emojiList;
            }
            set
            {
                emojiList = value;
            }
        }
        private EmojiManager()
        {

        }

        /// <summary>
        /// Any exception while reading or parsing is caught and dropped, so EmojiList keeps its old
        /// value and EmojiLoaded is not raised.
        /// </summary>
        private void LoadEmoji()
        {
            try
            {
                // Load Emoji Files
                var doc = XDocument.Load(EMOJIXMLFILE);
                // Each Item needs id, Image, Tag and Name children; id is parsed as an integer and
                // Image gets the folder prefix, so Image "a.png" becomes "/Images/Emoji/a.png".
                IEnumerable<Emoji> emojiResult = (from emoji in doc.Root.Elements("Item")
                                                  select new Emoji(Convert.ToInt32(emoji.Element("id").Value),
                                                      IMAGEPATH + emoji.Element("Image").Value, emoji.Element("Tag").Value,
                                                      emoji.Element("Name").Value));
                List<Emoji> emojiList = emojiResult.ToList();
                Deployment.Current.Dispatcher.BeginInvoke(new Action<List<Emoji>>((List<Emoji> l) =>
                {
                    this.EmojiList = l;
                    if (EmojiLoaded != null)
                    {
                        this.EmojiLoaded(this, new EventArgs());
                    }
                }), emojiList);
            }
            catch (Exception)
            {
            }
        }

        internal void Load()
        {
            ThreadPool.QueueUserWorkItem(new WaitCallback((o) =>
                {
                    LoadEmoji();
                }));
        }
    }
}
