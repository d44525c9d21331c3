/*
 * Lets the user switch location use on or off, storing the choice as the presence of a marker file
 * in isolated storage: if the file exists, location use is disabled. InitPage reads that state
 * through IsLocSvcEnabled and rewrites the explanation text and the toggle button's caption. The
 * toggle handler creates or deletes the file and then redraws the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.IO.IsolatedStorage;
using Microsoft.Phone.Controls;

namespace BusAlarm
{
    public partial class Settings : PhoneApplicationPage
    {
        public Settings()
        {
            InitializeComponent();

            // Only the file's existence matters; it is created empty.
            LocSvcSettingFileName = "LocSvcDisabled.txt";
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
 	        base.OnNavigatedTo(e);

            InitPage();
        }

        private void InitPage()
        {
            bool fLocSvcIsEnabled = IsLocSvcEnabled();
            String ButtonContent = (fLocSvcIsEnabled ? "Disable" : "Enable");
            String LocSvcStatus = (fLocSvcIsEnabled ? "enabled" : "disabled");
            
            textBlock_LocSvcDisclaimer.TextWrapping = System.Windows.TextWrapping.Wrap;
            textBlock_LocSvcDisclaimer.Text = "BusAlarm uses your location data to alert you as you are nearing your destination. This data is never uploaded or disclosed by the app and is not shared with other apps. You may disable the location service for BusAlarm below. \n\nLocation service is currently " + LocSvcStatus + "\n";
            button_LocSvcToggle.Content = ButtonContent;
            // Yields "Disable location service" or "Enable location service".
            button_LocSvcToggle.Content += " location service";
        }

        private void button_LocSvcToggle_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                using (IsolatedStorageFile ISF = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Deleting the file re-enables location use and creating it disables it; the
                    // stream CreateFile returns is disposed at once so the file is not held open.
                    if ( ISF.FileExists(LocSvcSettingFileName) ) 
                        ISF.DeleteFile(LocSvcSettingFileName);
                    else 
                        ISF.CreateFile(LocSvcSettingFileName).Dispose();
                }
            }
            catch (IsolatedStorageException) 
            { }
            // Storage errors are ignored, and the page is redrawn from the stored state, so the
            // caption shows whatever actually happened.
            InitPage();
        }

        private bool IsLocSvcEnabled()
        {
            bool fLocSvcDisabled;
            
            try
            {
                using (IsolatedStorageFile ISF = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    fLocSvcDisabled = ISF.FileExists(LocSvcSettingFileName);
                }
            }
            catch (IsolatedStorageException)
            {
                // If storage cannot be read, location use counts as disabled.
                fLocSvcDisabled = true;
            }

            return !fLocSvcDisabled;
        }

        // Member variables
        private string LocSvcSettingFileName;
    }
}
