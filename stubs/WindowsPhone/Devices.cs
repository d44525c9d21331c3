// Stand-in for the phone's devices: the GPS receiver (System.Device.Location), XNA audio
// (Microsoft.Xna.Framework) and the vibration motor (Microsoft.Devices). The host sets the receiver's
// fix and reads whether a sound plays and the phone vibrates.
using System;
using System.IO;
using System.Text;
using System.Windows;

namespace System.Device.Location
{
    public enum GeoPositionAccuracy { Default, High }

    public enum GeoPositionStatus { Ready, Initializing, NoData, Disabled }

    public class GeoCoordinate
    {
        public static readonly GeoCoordinate Unknown = new GeoCoordinate(double.NaN, double.NaN, double.NaN);

        public GeoCoordinate(double latitude, double longitude, double altitude)
        {
            if (latitude < -90 || latitude > 90)
                throw new ArgumentOutOfRangeException(nameof(latitude));
            if (longitude < -180 || longitude > 180)
                throw new ArgumentOutOfRangeException(nameof(longitude));
            Latitude = latitude; Longitude = longitude; Altitude = altitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
        public double Altitude { get; }

        public bool IsUnknown
        {
            get { return double.IsNaN(Latitude) || double.IsNaN(Longitude); }
        }

        // Great-circle distance in metres (haversine)
        public double GetDistanceTo(GeoCoordinate other)
        {
            const double EarthRadius = 6371000;
            double Rad = Math.PI / 180;
            double DLat = (other.Latitude - Latitude) * Rad;
            double DLong = (other.Longitude - Longitude) * Rad;
            double H = Math.Sin(DLat / 2) * Math.Sin(DLat / 2) +
                Math.Cos(Latitude * Rad) * Math.Cos(other.Latitude * Rad) * Math.Sin(DLong / 2) * Math.Sin(DLong / 2);
            // An unknown (NaN) coordinate on either side gives NaN here, where .NET's
            // GeoCoordinate.GetDistanceTo throws ArgumentException.
            return 2 * EarthRadius * Math.Asin(Math.Min(1, Math.Sqrt(H)));
        }
    }

    public class GeoPosition<T>
    {
        public GeoPosition(T location) { Location = location; }

        public T Location { get; }
    }

    public class GeoPositionChangedEventArgs<T> : EventArgs
    {
        public GeoPositionChangedEventArgs(GeoPosition<T> position) { Position = position; }

        public GeoPosition<T> Position { get; }
    }

    public class GeoPositionStatusChangedEventArgs : EventArgs
    {
        public GeoPositionStatusChangedEventArgs(GeoPositionStatus status) { Status = status; }

        public GeoPositionStatus Status { get; }
    }

    public class GeoCoordinateWatcher : IDisposable
    {
        /// <summary>
        /// The desired accuracy is ignored.
        /// </summary>
        public GeoCoordinateWatcher(GeoPositionAccuracy desiredAccuracy) { }

        public double MovementThreshold { get; set; }

        public GeoPosition<GeoCoordinate> Position
        {
            get { return new GeoPosition<GeoCoordinate>(Phone.Fix); }
        }

        public event EventHandler<GeoPositionStatusChangedEventArgs> StatusChanged;
        public event EventHandler<GeoPositionChangedEventArgs<GeoCoordinate>> PositionChanged;

        public void Start()
        {
            if (!Phone.Watchers.Contains(this))
                Phone.Watchers.Add(this);
            Status = GeoPositionStatus.Initializing;
            StatusChanged?.Invoke(this, new GeoPositionStatusChangedEventArgs(Status));
            Reported = null;
            Report();
        }

        public bool TryStart(bool suppressPermissionPrompt, TimeSpan timeout)
        {
            // Both arguments are ignored: this starts at once and reports success only when the
            // host has set a fix.
            Start();
            return !Phone.Fix.IsUnknown;
        }

        public void Stop()
        {
            Phone.Watchers.Remove(this);
            Status = GeoPositionStatus.Disabled;
        }

        public void Dispose()
        {
            Stop();
        }

        // The receiver's state reaches a started watcher: a new status, and a fix that moved far enough
        internal void Report()
        {
            GeoPositionStatus Now = Phone.fGpsOff ? GeoPositionStatus.Disabled : Phone.Fix.IsUnknown ? Status : GeoPositionStatus.Ready;
            if (Now != Status)
            {
                Status = Now;
                StatusChanged?.Invoke(this, new GeoPositionStatusChangedEventArgs(Status));
            }
            if (Status == GeoPositionStatus.Ready && (Reported == null || Reported.GetDistanceTo(Phone.Fix) >= MovementThreshold))
            {
                Reported = Phone.Fix;
                PositionChanged?.Invoke(this, new GeoPositionChangedEventArgs<GeoCoordinate>(Position));
            }
        }

        // Member variables
        private readonly Deployment Phone = Deployment.Current;
        private GeoPositionStatus Status = GeoPositionStatus.Disabled;
        private GeoCoordinate Reported;
    }
}

namespace Microsoft.Xna.Framework
{
    public static class TitleContainer
    {
        // A file of the app's install folder
        public static Stream OpenStream(string name)
        {
            return File.OpenRead(Path.Combine(AppContext.BaseDirectory, name));
        }
    }

    public static class FrameworkDispatcher
    {
        /// <summary>
        /// This does nothing here; on the phone it processes XNA's pending framework events, which
        /// a Silverlight app must do regularly for sound to play.
        /// </summary>
        public static void Update() { }
    }
}

namespace Microsoft.Xna.Framework.Audio
{
    public enum SoundState { Playing, Paused, Stopped }

    public class SoundEffect
    {
        private SoundEffect() { }

        // Reads a RIFF/WAVE stream of PCM samples
        public static SoundEffect FromStream(Stream stream)
        {
            BinaryReader R = new BinaryReader(stream);
            Func<string> Id = () => Encoding.ASCII.GetString(R.ReadBytes(4));
            if (Id() != "RIFF" || R.ReadInt32() < 0 || Id() != "WAVE")
                throw new ArgumentException("Not a RIFF/WAVE stream");
            bool fPcm = false;
            while (stream.Position < stream.Length)
            {
                string Chunk = Id();
                int Size = R.ReadInt32();
                // No samples or format are kept, unlike XNA, which loads the PCM data for
                // playback.
                if (Chunk == "data" && fPcm)
                    return new SoundEffect();
                if (Chunk == "fmt ")
                    fPcm = R.ReadInt16() == 1;
                stream.Position += Size + (Size & 1) - (Chunk == "fmt " ? 2 : 0);
            }
            throw new ArgumentException("No PCM data in the wave stream");
        }

        public SoundEffectInstance CreateInstance()
        {
            SoundEffectInstance Instance = new SoundEffectInstance();
            Deployment.Current.Sounds.Add(Instance);
            return Instance;
        }
    }

    public class SoundEffectInstance : IDisposable
    {
        internal SoundEffectInstance() { }

        public SoundState State { get; private set; } = SoundState.Stopped;
        public bool IsLooped { get; set; }
        /// <summary>
        /// This starts at 0 here, where XNA starts an instance at full volume (1).
        /// </summary>
        public float Volume { get; set; }
        public bool IsDisposed { get; private set; }

        public void Play()
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(SoundEffectInstance));
            // State stays Playing until Stop or Dispose, even for a sound that is not looped; in
            // XNA it returns to Stopped when the sound ends.
            State = SoundState.Playing;
        }

        public void Stop()
        {
            State = SoundState.Stopped;
        }

        public void Dispose()
        {
            Stop();
            IsDisposed = true;
        }
    }
}

namespace Microsoft.Devices
{
    public class VibrateController
    {
        internal VibrateController() { }

        public static VibrateController Default
        {
            get { return Deployment.Current.Vibrator; }
        }

        // Vibrates for the duration, on the dispatcher's clock
        public void Start(TimeSpan duration)
        {
            Until = Deployment.Current.Dispatcher.Now + duration;
        }

        public void Stop()
        {
            Until = TimeSpan.Zero;
        }

        // Member variables
        internal TimeSpan Until;
    }
}
