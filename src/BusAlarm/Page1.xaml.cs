/*
 * Form page for adding a destination or editing a saved one. A "selection" query value switches it
 * into edit mode: the stored list is read, the entry at that integer index fills the text boxes,
 * and its list and index are kept for the save. Saving trims and checks the name and coordinates
 * and confirms through Location that the strings parse. In edit mode it then removes the original
 * entry before writing the new one through DestList and returning to the previous page. The
 * current-location button fills the coordinate boxes from GPS, making up to three attempts.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace BusAlarm
{
    public partial class Page1 : PhoneApplicationPage
    {
        //Globals
        private DestList Helper;
        /// <summary>
        /// Used here only for current-position lookups and coordinate checks; tracking is never
        /// started from this page.
        /// </summary>
        private Location Loc;
        private bool fEditMode; //Determines if we're in ADDITION or EDIT
        private int EditMode_IndexSelected; //Index in RIDL to EDIT
        /// <summary>
        /// Filled only in edit mode; button_Done_Click passes its Destinations list to
        /// RemoveDestination.
        /// </summary>
        private RIDL_Return EditMode_RIDL;  //Destination list to EDIT

        public Page1()
        {
            InitializeComponent();
            textBlock_Error.Visibility = Visibility.Collapsed;
            Helper = new DestList();
            Loc = new Location();
            fEditMode = false;
            EditMode_IndexSelected = -1;

            // Initialize Appbar buttons and menu items
            InitializeAppBar();
        }

        private void InitializeAppBar()
        {
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;
            ApplicationBar.IsMenuEnabled = true;
            ApplicationBar.Opacity = 1.0;

            ApplicationBarIconButton Save = new ApplicationBarIconButton(new Uri("/Icons/appbar.save.rest.png", UriKind.Relative));
            Save.Text = "Save";
            Save.IsEnabled = true;
            Save.Click += new EventHandler(button_Done_Click);
            ApplicationBar.Buttons.Add(Save);
        }

        /// <summary>
        /// Rejects names containing &amp;, =, &lt;, &gt; or a double quote; any other character
        /// passes.
        /// </summary>
        private bool ContainsRestrictedChars(string S)
        {
            if (S.ToCharArray().Contains('&') || S.ToCharArray().Contains('=') ||
                S.ToCharArray().Contains('>') || S.ToCharArray().Contains('<') ||
                S.ToCharArray().Contains('"'))
                return true;

            return false;
        }

        /// <summary>
        /// Returns the message of the first failing rule, or null when every rule passes. Fields
        /// are checked in the order name, latitude, longitude, altitude, each trimmed first, and
        /// names of 1 to 20 characters pass. For example, a latitude of "abc" fails with the
        /// numeric message before longitude is looked at.
        /// </summary>
        private string ValidateInputs(string Name, string Lat, string Long, string Alt)
        {
            Name = Name.Trim();
            Lat = Lat.Trim();
            Long = Long.Trim();
            Alt = Alt.Trim();

            if (Name.Length == 0)
                return "Name cannot be blank";

            if (Name.Length > 20)
                return "Name must be less than 20 characters";

            if (ContainsRestrictedChars(Name))
                return "The following characters are not allowed: &, =, <, >, \"";

            if (Lat.Length == 0)
                return "Latitude cannot be blank";

            // Only whether TryParse succeeds matters; the parsed value is discarded.
            double Dummy = 0.0;
            if (!double.TryParse(Lat, out Dummy))
                return "Latitude must be numeric";

            if (Long.Length == 0)
                return "Longitude cannot be blank";

            if (!double.TryParse(Long, out Dummy))
                return "Longitude must be numeric";

            if (Alt.Length == 0)
                return "Altitude cannot be blank";

            if (!double.TryParse(Alt, out Dummy))
                return "Altitude must be numeric";

            return null;
        }

        private void Feedback(string S)
        {
            textBlock_Error.Text = S;
            textBlock_Error.Visibility = Visibility.Visible;
        }

        private void button_Done_Click(object sender, EventArgs e)
        {
            // Validation runs on trimmed copies, but Dest below is built from the box text as
            // typed.
            string ValidationResult = ValidateInputs(textBox_Name.Text, textBox_Lat.Text, textBox_Long.Text, textBox_Alt.Text);
            Destination Dest = null;
            if (ValidationResult == null)
            {
                Dest = new Destination(textBox_Name.Text, textBox_Lat.Text, textBox_Long.Text, textBox_Alt.Text);
                if (!Loc.AreValidCoordinates(Dest)) //Ensure the coords will parse into doubles correctly
                    ValidationResult = "Invalid latitude/longitude/altitude specified.";
            }

            if (ValidationResult == null && Dest != null)
            {
                // The removal happens before the write and uses the list and index captured in
                // OnNavigatedTo.
                if (fEditMode)
                {
                    Helper.RemoveDestination(EditMode_RIDL.Destinations, EditMode_IndexSelected);
                }

                // The page navigates back only after WriteToFile reports success; otherwise it
                // stays open with the entered values intact.
                if (Helper.WriteToFile(Dest))
                    NavigationService.GoBack();
                else
                {
                    if (fEditMode) //Write back the entry being edited (no index is removed) so a failed save loses nothing
                        Helper.RemoveDestination(EditMode_RIDL.Destinations, -1);
                    Feedback("Unable to save, please try again.");
                }
            }

            // Covers both ValidateInputs failures and the coordinate-parse check above; a save
            // failure has already shown its own message.
            if (ValidationResult != null)
                Feedback(ValidationResult);
        }

        /// <summary>
        /// Each GetCurrentLocation call can block for up to 3 s, so three failures can hold this
        /// click handler for about 9 s.
        /// </summary>
        private void button_UseCurrent_Click(object sender, RoutedEventArgs e)
        {
            Feedback("Connecting to GPS Service...");

            Destination CurrentLocation = null;
            // Example: after the first failed attempt Retries is 2 and the message reads "Retrying
            // (2/3)"; after the third failure Retries is 0 and the loop ends.
            int Retries = 3;
            while (Retries > 0 && CurrentLocation == null)
            {
                CurrentLocation = Loc.GetCurrentLocation();
                Retries--;
                if (CurrentLocation == null)
                    Feedback("Couldn't identify current location. Retrying (" + Retries + "/" + 3 + ")...");
            }

            if (CurrentLocation == null)
            {
                Feedback("Current location not available. Ensure Settings>Location is enabled.");
                return;
            }

            textBox_Lat.Text = CurrentLocation.Lat;
            textBox_Long.Text = CurrentLocation.Long;
            textBox_Alt.Text = CurrentLocation.Alt;
            // An empty message clears the status text but leaves the block visible.
            Feedback("");
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            string selectedIndex = "";
            if (NavigationContext.QueryString.TryGetValue("selection", out selectedIndex)) //No ADD, we're in edit mode
            {
                EditMode_RIDL = Helper.ReadInDestinationList();
                // If the read fails, edit mode is not switched on and the fields are not filled.
                if (EditMode_RIDL.fSuccessfullyInitialized)
                {
                    fEditMode = true;
                    // The value must be an integer index into the list just read; a non-numeric or
                    // out-of-range value throws here or on the lines below.
                    EditMode_IndexSelected = Int32.Parse(selectedIndex);
                    PageTitle.Text = "Edit";
                    textBox_Name.Text = EditMode_RIDL.Destinations[EditMode_IndexSelected].Name;
                    textBox_Lat.Text = EditMode_RIDL.Destinations[EditMode_IndexSelected].Lat;
                    textBox_Long.Text = EditMode_RIDL.Destinations[EditMode_IndexSelected].Long;
                    textBox_Alt.Text = EditMode_RIDL.Destinations[EditMode_IndexSelected].Alt;
                }
            }
            else //ADD, we're not in edit mode
            {
                fEditMode = false;
            }
        }
    }
}
