/*
 * Holds one emoji's id, image path, tag and name, and builds its bitmap on the UI thread. When a
 * path is given, the constructor posts LoadImage to the dispatcher, so Image stays null until that
 * call runs.
 */
using System;

namespace SMSAssistant.Model
{
    using System.Windows;
    using System.Windows.Media.Imaging;

    public class Emoji
    {
        public Emoji(int id, string imagePath, string tag, string name)
        {
            this.id = id;
            this.imagePath = imagePath;
            this.tag = tag;
            this.name = name;
            if (!string.IsNullOrEmpty(this.imagePath))
            {
                // BitmapImage must be created on the dispatcher thread, but EmojiManager builds
                // emojis on the thread pool, so the load is posted rather than run here.
                Deployment.Current.Dispatcher.BeginInvoke(new Action<Emoji>((e) =>
                {
                    LoadImage(e);
                }), this);
            }
        }

        private int id;
        public int Id
        {
            get
            {
                return id;
            }
            set
            {
                id = value;
            }
        }
        private string imagePath;
        public string ImagePath
        {
            get
            {
                return imagePath;
            }
            set
            {
                imagePath = value;
            }
        }
        private BitmapImage image;
        public BitmapImage Image
        {
            get
            {
                return image;
            }
            set
            {
                image = value;
            }
        }
        private string tag;
        public string Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
            }
        }
        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                name = value;
            }
        }
 
        /// <summary>
        /// The relative URI resolves inside the app package, and DelayCreation postpones decoding
        /// until the image is first needed; any failure leaves Image unchanged.
        /// </summary>
        public static void LoadImage(Emoji emoji)
        {
            if (emoji.ImagePath != null)
            {
                try
                {
                    var bitmap = new BitmapImage(new Uri(emoji.ImagePath, UriKind.Relative));
                    bitmap.CreateOptions = BitmapCreateOptions.DelayCreation;
                    emoji.Image = bitmap;
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
