// Stands in for the Silverlight runtime of Windows Phone 7.1 (System.Windows and its namespaces
// Threading, Interop, Input, Data, Media, Media.Animation, Media.Imaging): the application, one
// UI dispatcher queue, plain element objects with the members the apps use, message boxes and the
// clipboard, which write what the phone would show through StandIn.Device.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using StandIn;

namespace System.Windows.Threading
{
    /// <summary>The one UI thread queue: BeginInvoke from any thread enqueues, the host runs it.</summary>
    public class Dispatcher
    {
        internal static readonly Dispatcher UI = new Dispatcher();
        private readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();
        private readonly AutoResetEvent queued = new AutoResetEvent(false);

        /// <summary>
        /// Returns nothing in this stub, unlike Silverlight, whose BeginInvoke returns a
        /// DispatcherOperation.
        /// </summary>
        public void BeginInvoke(Action a) { queue.Enqueue(a); queued.Set(); }

        public void BeginInvoke(Delegate d, params object[] args) { BeginInvoke(() => d.DynamicInvoke(args)); }

        /// <summary>Runs queued work until nothing more arrives for a quiet moment, as work
        /// started on other threads queues its results.</summary>
        internal void Drain(Action<Action> run, int quietMs)
        {
            do
            {
                while (queue.TryDequeue(out Action a)) run(a);
            } while (queued.WaitOne(quietMs));
        }

        internal void Clear() { while (queue.TryDequeue(out _)) { } }
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost { public Settings Settings { get; } = new Settings(); }
    public class Settings { public bool EnableFrameRateCounter { get; set; } }
}

namespace System.Windows
{
    using System.Windows.Media;
    using System.Windows.Input;
    using System.Windows.Threading;

    public class Application
    {
        public static Application Current { get; private set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public Interop.SilverlightHost Host { get; } = new Interop.SilverlightHost();
        public UIElement RootVisual { get; set; }
        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public Application()
        {
            Current = this;
            // The dark theme's resources.
            Resources["PhoneLightThemeVisibility"] = Visibility.Collapsed;
            Resources["PhoneAccentBrush"] = new SolidColorBrush(Color.FromArgb(255, 27, 161, 226));
            Resources["PhoneChromeBrush"] = new SolidColorBrush(Color.FromArgb(255, 31, 31, 31));
            Resources["PhoneDisabledBrush"] = new SolidColorBrush(Color.FromArgb(102, 255, 255, 255));
        }

        public static void LoadComponent(object component, Uri resourceLocator) { XamlLoader.Load(component, resourceLocator); }

        internal bool RaiseUnhandled(Exception e)
        {
            var args = new ApplicationUnhandledExceptionEventArgs(e);
            UnhandledException?.Invoke(this, args);
            return args.Handled;
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception e) { ExceptionObject = e; }
        public Exception ExceptionObject { get; }
        public bool Handled { get; set; }
    }

    public class Deployment
    {
        public static Deployment Current { get; } = new Deployment();
        public Dispatcher Dispatcher => Dispatcher.UI;
    }

    /// <summary>A page's lookup falls back to the application's resources.</summary>
    public class ResourceDictionary : Dictionary<object, object>
    {
        internal bool FallsBack;
        public new object this[object key]
        {
            get { return TryGetValue(key, out object v) ? v : FallsBack ? Application.Current.Resources[key] : null; }
            set { base[key] = value; }
        }
    }

    public enum Visibility { Visible, Collapsed }
    public enum VerticalAlignment { Top, Center, Bottom, Stretch }
    public enum MessageBoxButton { OK, OKCancel }
    public enum MessageBoxResult { None, OK, Cancel }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);
    public class RoutedEventArgs : EventArgs { }

    public class DependencyProperty { }
    /// <summary>
    /// The path is ignored in this stub, unlike Silverlight, where it becomes the PropertyPath's
    /// Path.
    /// </summary>
    public class PropertyPath { public PropertyPath(object path) { } }

    public class DependencyObject
    {
        public Dispatcher Dispatcher => Dispatcher.UI;
    }

    public class UIElement : DependencyObject
    {
        public Visibility Visibility { get; set; }
        public Projection Projection { get; set; }
        public event MouseButtonEventHandler MouseLeftButtonDown;
        public event MouseButtonEventHandler MouseLeftButtonUp;

        internal void RaiseTap()
        {
            MouseLeftButtonDown?.Invoke(this, new MouseButtonEventArgs());
            MouseLeftButtonUp?.Invoke(this, new MouseButtonEventArgs());
        }
    }

    public class FrameworkElement : UIElement
    {
        private object dataContext;
        private ResourceDictionary resources;
        internal Dictionary<string, object> NameScope;
        /// <summary>The page's bindings, evaluated when its DataContext is set.</summary>
        internal List<Action> Bindings;

        public string Name { get; set; }
        public object Tag { get; set; }
        public FrameworkElement Parent { get; internal set; }
        /// <summary>Inherited from the parent unless set.</summary>
        public object DataContext { get { return dataContext ?? Parent?.DataContext; } set { dataContext = value; Bindings?.ForEach(bind => bind()); } }
        public ResourceDictionary Resources => resources ?? (resources = new ResourceDictionary { FallsBack = true });
        public event RoutedEventHandler Loaded;

        public object FindName(string name)
        {
            for (FrameworkElement e = this; e != null; e = e.Parent)
            {
                if (e.NameScope != null) return e.NameScope.TryGetValue(name, out object found) ? found : null;
            }
            return null;
        }

        internal void RaiseLoaded() { Loaded?.Invoke(this, new RoutedEventArgs()); }
    }

    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageBoxText) { return Show(messageBoxText, "", MessageBoxButton.OK); }

        /// <summary>OK and Cancel are the user's answer, read as a line; at the end of input, OK.</summary>
        public static MessageBoxResult Show(string messageBoxText, string caption, MessageBoxButton button)
        {
            var result = MessageBoxResult.OK;
            if (button == MessageBoxButton.OKCancel && "Cancel".Equals(Device.Answer(), StringComparison.OrdinalIgnoreCase))
            {
                result = MessageBoxResult.Cancel;
            }
            Device.Show("MessageBox: " + messageBoxText + " [" + caption + "] -> " + result);
            return result;
        }
    }

    public static class Clipboard
    {
        public static void SetText(string text) { Device.Show("Clipboard: " + text); }
    }
}

namespace System.Windows.Input
{
    public delegate void MouseButtonEventHandler(object sender, MouseButtonEventArgs e);
    public class MouseButtonEventArgs : RoutedEventArgs { }
    public class KeyEventArgs : RoutedEventArgs { }
}

namespace System.Windows.Data
{
    using System.Globalization;

    public interface IValueConverter
    {
        object Convert(object value, Type targetType, object parameter, CultureInfo culture);
        object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture);
    }
}

namespace System.Windows.Media
{
    public class Brush : DependencyObject { }

    public class SolidColorBrush : Brush
    {
        public SolidColorBrush(Color color) { Color = color; }
        public Color Color { get; set; }
    }

    public struct Color
    {
        public byte A, R, G, B;
        public static Color FromArgb(byte a, byte r, byte g, byte b) { return new Color { A = a, R = r, G = g, B = b }; }
    }

    public static class Colors
    {
        public static Color White => Color.FromArgb(255, 255, 255, 255);
        public static Color Black => Color.FromArgb(255, 0, 0, 0);
    }

    public class Projection : DependencyObject { }

    public class PlaneProjection : Projection
    {
        public static readonly DependencyProperty RotationXProperty = new DependencyProperty();
    }

    public static class VisualTreeHelper
    {
        /// <summary>Templates are not realized, so there are no visual children.</summary>
        public static DependencyObject GetChild(DependencyObject reference, int childIndex) { return null; }
    }
}

namespace System.Windows.Media.Animation
{
    public enum EasingMode { EaseOut, EaseIn, EaseInOut }
    public interface IEasingFunction { }
    public class QuadraticEase : IEasingFunction { public EasingMode EasingMode { get; set; } }

    public class Timeline : DependencyObject
    {
        public event EventHandler Completed;
        internal void RaiseCompleted() { Completed?.Invoke(this, EventArgs.Empty); }
    }

    /// <summary>Nothing is drawn, so a storyboard completes as soon as it begins.</summary>
    public class Storyboard : Timeline
    {
        public List<Timeline> Children { get; } = new List<Timeline>();
        public void Begin() { RaiseCompleted(); }
        /// <summary>
        /// Targets and target properties are not recorded in this stub, unlike Silverlight, where
        /// these set the attached Storyboard target properties on the timeline.
        /// </summary>
        public static void SetTarget(Timeline timeline, DependencyObject target) { }
        public static void SetTargetProperty(Timeline timeline, PropertyPath path) { }
    }

    public class DoubleAnimationUsingKeyFrames : Timeline
    {
        public List<EasingDoubleKeyFrame> KeyFrames { get; } = new List<EasingDoubleKeyFrame>();
    }

    public class EasingDoubleKeyFrame
    {
        public TimeSpan KeyTime { get; set; }
        public double Value { get; set; }
        public IEasingFunction EasingFunction { get; set; }
    }
}

namespace System.Windows.Media.Imaging
{
    public enum BitmapCreateOptions { None, DelayCreation }

    public class BitmapImage
    {
        public BitmapImage() { }
        /// <summary>
        /// The URI is ignored in this stub, unlike Silverlight, where it becomes UriSource and the
        /// image is loaded from it.
        /// </summary>
        public BitmapImage(Uri uriSource) { }
        public BitmapCreateOptions CreateOptions { get; set; }
        /// <summary>
        /// The stream is read to its end and discarded in this stub, unlike Silverlight, which
        /// decodes it into the bitmap.
        /// </summary>
        public void SetSource(Stream streamSource) { streamSource.CopyTo(Stream.Null); }
    }
}
