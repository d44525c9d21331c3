/*
 * Home page that loads saved destinations into a picker and starts tracking the chosen one. Each
 * arrival on the page rebuilds its state: it clears the list, creates a new DestList, checks a
 * marker file in isolated storage to decide whether location features are allowed, builds the
 * application bar, and then reads the stored destinations. When location is turned off for the
 * app, the New, Favorites and Go buttons are disabled and an explanation replaces any other error
 * text. Go passes the selected destination's string form to the Active page in the query string.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace BusAlarm
{
    public partial class MainPage : PhoneApplicationPage
    {
        // Globals
        private DestList Helper;
        /// <summary>
        /// Holds only real destinations; placeholder rows shown in the picker are never added here,
        /// so index checks against Count exclude them.
        /// </summary>
        private List<Destination> Destinations;

        public MainPage()
        {
            InitializeComponent();

            Destinations = new List<Destination>();
        }

        /// <summary>
        /// fIsLocSvcEnabled gates only the New and Favorites buttons; Settings and About are always
        /// enabled.
        /// </summary>
        private void InitializeAppBar(bool fIsLocSvcEnabled)
        {
            // Set up the application bar on the bottom of the screen
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;
            ApplicationBar.IsMenuEnabled = true;
            ApplicationBar.Opacity = 1.0;

            ApplicationBarIconButton New = new ApplicationBarIconButton(new Uri("/Icons/appbar.new.rest.png", UriKind.Relative));
            New.Text = "New";
            New.IsEnabled = fIsLocSvcEnabled;
            New.Click += new EventHandler(button_New_Click);

            ApplicationBarIconButton Favorites = new ApplicationBarIconButton(new Uri("/Icons/appbar.favs.rest.png", UriKind.Relative));
            Favorites.Text = "Favorites";
            Favorites.IsEnabled = fIsLocSvcEnabled;
            Favorites.Click += new EventHandler(button_Favs_Click);

            ApplicationBarIconButton Settings = new ApplicationBarIconButton(new Uri("/Icons/appbar.feature.settings.rest.png", UriKind.Relative));
            Settings.Text = "Settings";
            Settings.IsEnabled = true;
            Settings.Click += new EventHandler(button_Settings_Click);

            ApplicationBarIconButton About = new ApplicationBarIconButton(new Uri("/Icons/appbar.questionmark.rest.png", UriKind.Relative));
            About.Text = "About";
            About.IsEnabled = true;
            About.Click += new EventHandler(button_About_Click);


            ApplicationBar.Buttons.Add(New);
            ApplicationBar.Buttons.Add(Favorites);
            ApplicationBar.Buttons.Add(Settings);
            ApplicationBar.Buttons.Add(About);
        }

        private void InitializePage()
        {
            textBlock_Error.Visibility = Visibility.Collapsed;
            InitializeDestinationList();
        }

        /// <summary>
        /// On a successful read, the picker binds to the loaded list, or to a one-item placeholder
        /// when that list is empty. On a failed read, Destinations keeps the cleared state from
        /// OnNavigatedTo and the error text is shown.
        /// </summary>
        private void InitializeDestinationList()
        {
            RIDL_Return RIDL = Helper.ReadInDestinationList();
            if (RIDL.fSuccessfullyInitialized)
            {
                Destinations = RIDL.Destinations;
                if (Destinations.Count == 0)
                {
                    // Example: with zero saved destinations the picker shows one placeholder at
                    // index 0, but Destinations.Count is 0, so button_Go_Click ignores it.
                    List<Destination> DummyList = new List<Destination>();
                    DummyList.Add(new Destination("Define a destination...", "0", "0", "0"));
                    listPicker_DestList.ItemsSource = DummyList;
                }
                else
                {
                    //Reserve ItemCountThreshold value for custom popups - as many as we'll need 
                    listPicker_DestList.ItemCountThreshold = 0;
                    // Binds the same list instance that button_Go_Click indexes, so picker
                    // positions match Destinations indices.
                    listPicker_DestList.ItemsSource = Destinations;
                }

                return;
            }

            textBlock_Error.Visibility = Visibility.Visible;
            textBlock_Error.Text = "Unable to Initialize. Please relaunch app";
        }

        private void button_New_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/NewLocation.xaml", UriKind.Relative));
        }

        private void button_Favs_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Favorites.xaml", UriKind.Relative));
        }

        private void button_Settings_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/Settings.xaml", UriKind.Relative));
        }

        private void button_About_Click(object sender, EventArgs e)
        {
            NavigationService.Navigate(new Uri("/About.xaml", UriKind.Relative));
        }

        private void button_Go_Click(object sender, RoutedEventArgs e)
        {
            // Rejects -1 (nothing selected) and any index past the end of Destinations, which also
            // covers the placeholder row.
            if (listPicker_DestList.SelectedIndex >= 0 && listPicker_DestList.SelectedIndex < Destinations.Count)
            {
                string selection = Destinations[listPicker_DestList.SelectedIndex].ToString();
                // The destination's ToString output is appended as it stands to form the selection
                // value.
                NavigationService.Navigate(new Uri("/Active.xaml?selection=" + selection, UriKind.Relative));
            }
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

            // Runs on every arrival, including returns from the New, Favorites and Settings pages,
            // so the list and button states are rebuilt from storage each time.
            Destinations.Clear();
            Helper = new DestList();

            //Initialize buttons
            bool fIsLocSvcEnabled = IsLocSvcEnabled();
            InitializeAppBar(fIsLocSvcEnabled);

            //Initialize controls
            InitializePage();

            //Enable/Disable certain buttons based on Location Svc being available in the app
            button_Go.IsEnabled = fIsLocSvcEnabled; 
            // This check comes after InitializePage, which collapses the error block. Setting the
            // message last keeps it visible and lets it replace any initialization error.
            if (!fIsLocSvcEnabled)
            {
                textBlock_Error.Visibility = Visibility.Visible;
                textBlock_Error.TextWrapping = System.Windows.TextWrapping.Wrap;
                textBlock_Error.Text = "Location service has been disabled for BusAlarm, please enable it in the Settings menu to use the app.";
            }
        }

        /// <summary>
        /// Returns false when the marker file exists or when isolated storage throws, so a storage
        /// failure disables location features instead of crashing the page.
        /// </summary>
        private bool IsLocSvcEnabled()
        {
            bool fIsLocSvcEnabled;

            try
            {
                using (IsolatedStorageFile isolatedFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    if ( isolatedFile.FileExists("LocSvcDisabled.txt") ) //If this file exists, then they've disabled location svc.
                        fIsLocSvcEnabled = false;
                    else
                        fIsLocSvcEnabled = true;
                }
            }
            catch (IsolatedStorageException)
            {
                fIsLocSvcEnabled = false;
            }

            return fIsLocSvcEnabled;
        }
    }
}
