/*
 * Drives the active-trip display and the arrival alert. ActivePageControl receives the page's
 * controls and fills a distance picker from a table of labelled meter values. On each
 * UpdateDistance it compares the distance with the selected value. Inside that value, Alert shows
 * the Dismiss and Snooze buttons and starts a looping sound and repeating vibration. Outside it,
 * DisableAlert stops them and the status and distance text are refreshed. A distance of -1 stands
 * for no known distance throughout. AudibleAlert and VibrateAlert each wrap one output with Play
 * and Stop; the sound also has Close, after which it can no longer play.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Threading;
using Microsoft.Phone.Controls;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework;
using Microsoft.Devices;
using Microsoft.Phone.Shell;
using System.Windows.Threading;
using System.Windows.Navigation;

namespace BusAlarm
{
    /// <summary>
    /// Pairs a picker label with its warning distance in meters.
    /// </summary>
    struct LPElement
    {
        public LPElement(string L, double V) { Label = L; Value = V; }
        public string Label;
        public double Value;
    }
    
    /// <summary>
    /// Acquire sets and Discard clears a private flag; neither call waits or reads it.
    /// </summary>
    struct SpinLock
    {
        public SpinLock(NavigationService n) { NavSrv = n; fLocked = false; }

        public void Acquire() { fLocked = true; }
        public void Discard() { fLocked = false; }

        private NavigationService NavSrv;
        private bool fLocked;
    }

    public class AudibleAlert
    {
        public AudibleAlert(string S) { AlertSoundFile = S; Init(); }

        private void Init()
        {
            // The file is read from the app package, and the instance loops so the sound repeats
            // until Stop or Close.
            Stream stream = TitleContainer.OpenStream(AlertSoundFile);
            SoundEffect effect = SoundEffect.FromStream(stream);
            AlertSound = effect.CreateInstance();
            AlertSound.IsLooped = true;
            AlertSound.Volume = 1.0f;
            // Pumping the XNA framework dispatcher is needed for XNA audio to play from a
            // Silverlight app.
            FrameworkDispatcher.Update();
        }

        public void Play() 
        {
            if (!AlertSound.IsDisposed)
            {
                AlertSound.Play();
            }
        }

        public void Stop()
        {
            if (!AlertSound.IsDisposed)
            {
                if (AlertSound.State == SoundState.Playing)
                {
                    FrameworkDispatcher.Update();
                    AlertSound.Stop();
                }
            }
        }

        /// <summary>
        /// Once the instance is disposed, Play and Stop see IsDisposed and do nothing, so a closed
        /// alert cannot sound again.
        /// </summary>
        public void Close()
        {
            if (!AlertSound.IsDisposed)
            {
                AlertSound.Stop();
                AlertSound.Dispose();
                FrameworkDispatcher.Update();
            }
        }

        // Member variables
        private string AlertSoundFile;
        private SoundEffectInstance AlertSound;
    }

    public class VibrateAlert
    {
        public VibrateAlert(double VT) { VibrateTime = VT; fVibrate = false; Vibrate = VibrateController.Default; }
        
        /// <summary>
        /// Each pulse lasts VibrateTime seconds and the next is scheduled five times that later;
        /// with 0.5 s the phone vibrates for half a second every 2.5 seconds.
        /// </summary>
        private void VibrateStart() 
        {
            Vibrate.Start(TimeSpan.FromSeconds(VibrateTime));
            DispatcherTimer timer = new DispatcherTimer();
            timer.Interval = TimeSpan.FromSeconds(5 * VibrateTime);
            timer.Tick += new EventHandler(VibrateTimer);
            timer.Start();
        }

        private void VibrateTimer(object sender, EventArgs e) 
        {
            ((DispatcherTimer)sender).Stop();
            // Stop clears fVibrate, so a pending tick ends the cycle instead of starting another
            // pulse.
            if (fVibrate) VibrateStart();
        }

        public void Play() 
        { 
            fVibrate = true;
            VibrateStart();
        }

        public void Stop() 
        {
            Vibrate.Stop();
            fVibrate = false;
        }

        // Member variables
        private bool fVibrate;
        private double VibrateTime;
        private VibrateController Vibrate;
    }

    public class ActivePageControl
    {
        public ActivePageControl(NavigationService n, ListPicker l, TextBlock lpl1, TextBlock lpl2, Button bd, Button bs, TextBlock s, TextBlock d)
        {
            LP = l; LPLabel1 = lpl1; LPLabel2 = lpl2; Snooze = bs; Dismiss = bd; Static = s; Dynamic = d;
            // -1 marks no known distance, so the distance line stays empty until UpdateDistance
            // supplies one.
            Status = ""; Distance = -1.0;
            Snooze.Visibility = Visibility.Collapsed; Dismiss.Visibility = Visibility.Collapsed;
            // Saved so Alert can double the headline size and UpdateFeedback can restore it.
            Dynamic_DefaultFontSize = Dynamic.FontSize;

            // Init our spin lock (Awesome;)
            PageLock = new SpinLock(n);

            // Init sound
            AlertSound = new AudibleAlert("alert.wav");
            Vibrate = new VibrateAlert(0.5);
            fAlertIsActive = false;

            // Values are in meters and must stay in ascending order, because Snooze steps the
            // selected index down to get a shorter distance and AlertThreshold indexes this array
            // by picker position.
            LPElements = new LPElement[]{
                new LPElement("a quarter mile", 400),
                new LPElement("a half mile", 800),
                new LPElement("a mile", OneMile),
                new LPElement("a mile and a half", 2400),
                new LPElement("two miles", 3200) };
        }

        public void InitPage( Destination D ) 
        {
            PageLock.Acquire();

            // Update static text 
            String s = "";
            s += "Destination: " + D.Name + "\n";
            s += "  (" + D.Lat + ", " + D.Long + ", " + D.Alt + ")\n";
            s += "\n";
            s += "You can lock your phone but don't dismiss this app or we won't be able to scan for your GPS coordinates!\n";
            Static.Text = s;

	        // Update List Picker Labels
            LPLabel1.Text = "We'll alert you when you're about";
            LPLabel2.Text = " from destination";

            // Init list picker
            InitListPicker();

            PageLock.Discard();
        }

        private void InitListPicker()
        {
            ObservableCollection<string> LPstr = new ObservableCollection<string>();
            
            for (int i = 0; i < LPElements.Length; ++i)
                LPstr.Add(LPElements[i].Label);

            LP.ItemsSource = LPstr;
            LP.ItemCountThreshold = 0;
            // Index 2 is the 1600 m entry.
            LP.SelectedIndex = 2;       // Default to "a mile"
        }
	
        private void Alert()
        {
            // Repeated in-range distance updates return here, so the looping sound and vibration
            // are not restarted.
            if (fAlertIsActive)
                return;

            Dismiss.Visibility = Visibility.Visible;
            Snooze.Visibility = Visibility.Visible;
            Dismiss.IsEnabled = true;
            Snooze.IsEnabled = true;
            // This headline stays until UpdateFeedback runs, since in-range updates call only
            // Alert.
            Dynamic.FontSize = 2 * Dynamic_DefaultFontSize;
            Dynamic.Text = "Arriving At Destination";

            AlertSound.Play();
            Vibrate.Play();
            fAlertIsActive = true;
        }

        private void DisableAlert()     // Reset Everything
        {
            if (!fAlertIsActive)
                return;

            Dismiss.Visibility = Visibility.Collapsed;
            Snooze.Visibility = Visibility.Collapsed;

            Vibrate.Stop();
            AlertSound.Stop();
            fAlertIsActive = false;
        }

        private void UpdateFeedback()
        {
            Dynamic.FontSize = Dynamic_DefaultFontSize;
            Dynamic.Text = Status + "\n" + DistanceToDestination();
        }

        private string DistanceToDestination()
        { 
            if (Distance == -1.0) return "";
            // Meters are converted to miles and rounded up to three decimals, e.g. 500 m gives
            // 500000 / 1600 = 312.5, ceiling 313, shown as 0.313.
            double D = Math.Ceiling(1000 * Distance / OneMile) / 1000;
            return "Distance (miles): " + D;
        }

        /// <summary>
        /// Reads the picker's current position on each call, so a snooze step takes effect on the
        /// next distance update.
        /// </summary>
        public double AlertThreshold()
	    {
		    // Return alert threshold selected in list picker
		    return LPElements[LP.SelectedIndex].Value;
        }

        public void UpdateStatus(string S)    
        { 
            PageLock.Acquire();
            Status = S;
            UpdateFeedback(); 
            PageLock.Discard();
        }

	    public void UpdateDistance(double Dist) 
	    { 
            PageLock.Acquire();
            Distance = Dist;
            // With the default 1600 m threshold, 1500 m raises the alert, while 1700 m or an
            // unknown distance stops it and redraws the text.
            if(Distance != -1.00 && Distance <= AlertThreshold())
                Alert();
            else
            {
                DisableAlert();
                UpdateFeedback();
            }
            PageLock.Discard();

        }

	    public void Reset()
        {
            PageLock.Acquire();
            // Clearing the distance makes UpdateFeedback show only the status line.
            Distance = -1.0;
            DisableAlert();
            UpdateFeedback();
            PageLock.Discard();
        }

        public void Close()
        {
            PageLock.Acquire();
            Vibrate.Stop();
            // After this the sound instance is disposed, so this control cannot sound again;
            // OnNavigatedTo builds a new control on the next visit with a selection.
            AlertSound.Close();
            fAlertIsActive = false;
            PageLock.Discard();
        }
        
        // Conversion given meters to miles
        private const double OneMile = 1600.0;

        // Member variables
        private SpinLock PageLock;
        private AudibleAlert AlertSound;
        private VibrateAlert Vibrate;
        private bool fAlertIsActive;
        private ListPicker LP;
        private TextBlock LPLabel1;
        private TextBlock LPLabel2;
        private LPElement[] LPElements;
        private Button Dismiss;
        private Button Snooze;
        private TextBlock Static;
        private TextBlock Dynamic;
        private double Dynamic_DefaultFontSize;
        private string Status;
        double Distance;
    }
}
