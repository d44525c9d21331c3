/*
 * Hosts two phone pages: an active-trip page and an information page. On arrival, the active page
 * reads the chosen destination from the "selection" query value and parses it with DestList. It
 * hands the destination to ActivePageControl for display and to Location for tracking, then starts
 * travel. Both objects are closed when the page is left or the alert is dismissed. Snooze either
 * lowers the alert distance one step and tracks again, or waits a minute first when the smallest
 * distance is already selected. The information page shows fixed help text and an application bar
 * button that opens an email draft.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;

namespace BusAlarm
{
    public partial class Active : PhoneApplicationPage
    {
        /// <summary>
        /// These four are created in OnNavigatedTo, and only when a "selection" query value is
        /// present.
        /// </summary>
        private DestList Helper;
        private Location Loc;
        private ActivePageControl Control;
        private Destination Dest;

        public Active()
        {
            InitializeComponent();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            
            String s = "";
            // Without a "selection" value nothing is set up and no tracking starts.
            if (NavigationContext.QueryString.TryGetValue("selection", out s))
            {
                // Init control 
                Control = new ActivePageControl(NavigationService, listPicker_WarnIn, textBlock_ListPickerLabel1, textBlock_ListPickerLabel2, button_Dismiss, button_Snooze, textBlock_Feedback, textBlock_Dynamic);
                // Parse destination
                Helper = new DestList();
                Dest = Helper.ParseDestEntry(s);
                // The destination is shown first, and then the location object receives both the
                // destination and the control.
                Control.InitPage(Dest);

                // Load location service object
                Loc = new Location();
                Loc.InitDestination(Dest, Control);
                // Turning off idle detection lets the app keep running under the lock screen,
                // which the help text relies on when it tells the user to lock the phone.
                Microsoft.Phone.Shell.PhoneApplicationService.Current.ApplicationIdleDetectionMode = Microsoft.Phone.Shell.IdleDetectionMode.Disabled; 

                // Travel to destination
                Loc.TravelToDest();
            }
        }

        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedFrom(e);

            Loc.Close();
            Control.Close();
        }

        private void button_Dismiss_Click(object sender, RoutedEventArgs e)
        {
            Loc.Close();
            Control.Close();
            // Leaving by GoBack also raises OnNavigatedFrom, which calls Close on both objects a
            // second time.
            NavigationService.GoBack();
        }

        private void button_Snooze_Click(object sender, RoutedEventArgs e)
        {
            // Reset clears the shown distance and stops sound and vibration before the next scan.
            Control.Reset();

            // If not at minimum threshold, halve alert threshold 
            if (listPicker_WarnIn.SelectedIndex > 0)
            {
                // The picker entries rise in distance, so one step down selects the next smaller
                // warning distance, e.g. from index 2 (1600 m) to index 1 (800 m).
                listPicker_WarnIn.SelectedIndex -= 1;
                Loc.TravelToDest();
            }

            // Else, rescan after a minute
            else
            {
                // A new timer is made on each snooze at the smallest distance, and SnoozeTimer
                // stops it on its first tick, so it fires once.
                System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
                timer.Interval = new TimeSpan(0, 1, 0);
                timer.Tick += new EventHandler(SnoozeTimer);
                timer.Start();
            }

        }

        private void SnoozeTimer(object sender, EventArgs e)
        {
            ((System.Windows.Threading.DispatcherTimer)sender).Stop();
            // After the one-minute wait, tracking resumes with the unchanged smallest threshold.
            Loc.TravelToDest();
        }
    }


    public partial class Page4 : Microsoft.Phone.Controls.PhoneApplicationPage
    {
        /// <summary>
        /// Shown in the info text and in the email subject, so both change together.
        /// </summary>
        private const string AppVersion = "1.0.0.0";

        public Page4()
        {
            InitializeComponent();
            InitializeAppBar();
            InitializeText();
        }

        private void InitializeAppBar()
        {
            ApplicationBar = new Microsoft.Phone.Shell.ApplicationBar();
            ApplicationBar.IsVisible = true;
            ApplicationBar.IsMenuEnabled = true;
            ApplicationBar.Opacity = 1.0;

            // The icon path is relative to the app package.
            Microsoft.Phone.Shell.ApplicationBarIconButton b = new Microsoft.Phone.Shell.ApplicationBarIconButton(new Uri("/Icons/appbar.feature.email.rest.png", UriKind.Relative));
            b.Text = "Email Us!";
            b.IsEnabled = true;
            b.Click += new EventHandler(button_Email_Click);
            ApplicationBar.Buttons.Add(b);
        }

        private void InitializeText()
        {
            textBlock_Info.TextWrapping = System.Windows.TextWrapping.Wrap;
            textBlock_Info.Text = "BusAlarm brought to you by Kestrel Apps. \nVersion: "+AppVersion+"\n\nThis app will see active updates so we'd love to hear your feedback, suggestions for features & complaints! Use the email button below to send us feedback and ideas for other apps that you'd like to see.\n\nTips:\n- We won't be able to alert you if a GPS connection is not available.\n- You can lock your device after selecting your destination, we can run under the locked screen.\n- We won't be able to scan your GPS coordinates if you navigate away from the app.\n- Use the \"Use Current Location\" button to accurately store your favorite destinations.\n- The \"Snooze\" button will halve the distance-to-destination selection. If you're already at the lowest selection, it'll re-scan after a minute.\n- You can also reach out to us at http://kestrelapps.example. \n";
        }

        private void button_Email_Click(Object sender, EventArgs e)
        {
            Microsoft.Phone.Tasks.EmailComposeTask emailComposeTask = new Microsoft.Phone.Tasks.EmailComposeTask();
            emailComposeTask.To = "feedback@kestrelapps.example";
            emailComposeTask.Subject = "BusAlarm Feedback (v" + AppVersion + ")";
            // The body is left empty for the user to write the feedback.
            emailComposeTask.Body = "";
            emailComposeTask.Show();
        }

    }
}
