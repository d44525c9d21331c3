// Stand-in for Silverlight for Windows Phone's System.Windows: the application, its deployment
// (and with it the phone's state that the host sets and reads), elements and their resources.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Device.Location;
using System.Linq;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Xml.Linq;
using Microsoft.Devices;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework.Audio;

namespace System.Windows
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application Current { get; private set; }
        public object RootVisual { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();
        public IList ApplicationLifetimeObjects { get; } = new List<object>();
        public SilverlightHost Host { get; } = new SilverlightHost();

        public event EventHandler<ApplicationUnhandledExceptionEventArgs> UnhandledException;

        public static void LoadComponent(object component, Uri resourceLocator)
        {
            XamlLoader.Load(component, resourceLocator);
        }

        // The host hands an exception from the app to its handler
        public void RaiseUnhandledException(Exception e)
        {
            UnhandledException?.Invoke(this, new ApplicationUnhandledExceptionEventArgs(e));
        }
    }

    public class ApplicationUnhandledExceptionEventArgs : EventArgs
    {
        public ApplicationUnhandledExceptionEventArgs(Exception e) { ExceptionObject = e; }

        public Exception ExceptionObject { get; }
    }

    // The running app and the phone around it: the dispatcher and its clock, the GPS receiver,
    // the sounds, the vibration motor and the mail the app hands over. The host makes a new one for each start.
    public class Deployment
    {
        public static Deployment Current { get; set; } = new Deployment();

        public Dispatcher Dispatcher { get; } = new Dispatcher();

        // The GPS receiver gets a fix, or is switched off (null)
        public void SetGps(GeoCoordinate fix)
        {
            Fix = fix ?? GeoCoordinate.Unknown;
            fGpsOff = fix == null;
            foreach (GeoCoordinateWatcher W in Watchers.ToList())
                W.Report();
        }

        public SoundEffectInstance PlayingSound
        {
            get { return Sounds.FirstOrDefault(S => S.State == SoundState.Playing); }
        }

        public bool fVibrating
        {
            get { return Dispatcher.Now < Vibrator.Until; }
        }

        // Member variables
        internal GeoCoordinate Fix = GeoCoordinate.Unknown;
        internal bool fGpsOff;
        internal readonly List<GeoCoordinateWatcher> Watchers = new List<GeoCoordinateWatcher>();
        internal readonly List<SoundEffectInstance> Sounds = new List<SoundEffectInstance>();
        internal readonly VibrateController Vibrator = new VibrateController();
        public readonly List<EmailComposeTask> Outbox = new List<EmailComposeTask>();
        public EmailAddressChooserTask Chooser;
    }

    public enum Visibility { Visible, Collapsed }

    public enum TextWrapping { NoWrap, Wrap }

    public class RoutedEventArgs : EventArgs
    {
    }

    public delegate void RoutedEventHandler(object sender, RoutedEventArgs e);

    public class ResourceDictionary : Dictionary<string, object>
    {
    }

    public class FrameworkElement
    {
        public string Name { get; set; }
        public Visibility Visibility { get; set; }
        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        public object FindName(string name)
        {
            object Found;
            NameScope.TryGetValue(name, out Found);
            return Found;
        }

        // Member variables
        internal readonly Dictionary<string, object> NameScope = new Dictionary<string, object>();
    }

    public class DataTemplate
    {
        // What an item shows through this template: its public property named by the template's {Binding P}
        internal string Show(object item)
        {
            string Binding = Content?.DescendantsAndSelf().Attributes().Select(A => A.Value)
                .FirstOrDefault(V => V.StartsWith("{Binding "));
            object Value = Binding == null ? null : item.GetType().GetProperty(Binding.Substring(9).TrimEnd('}').Trim())?.GetValue(item);
            return Value?.ToString() ?? "";
        }

        // Member variables
        internal XElement Content;
    }
}

namespace System.Windows.Interop
{
    public class SilverlightHost
    {
        public Settings Settings { get; } = new Settings();
    }

    public class Settings
    {
        public bool EnableFrameRateCounter { get; set; }
    }
}

namespace System.Windows.Markup
{
    public class XamlParseException : Exception
    {
        public XamlParseException(string message) : base(message) { }
    }
}
