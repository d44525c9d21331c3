/*
 * Drives the app through the phone host's text inputs to check the destination pages: saving
 * through the New page and its messages for each mistake, filling coordinates from a GPS fix,
 * listing, deleting and editing on the Favorites page, mailing the list, the location service
 * switch on the Settings page and the About page. Each test starts from an empty isolated store
 * through StartTests.Start. Add and StartWithTwo are helpers that TravelTests also uses. Stored
 * reads back what the app wrote to that store, so a test checks the saved file as well as the
 * screen.
 */
using System.IO;
using System.IO.IsolatedStorage;
using PhoneHost;
using Xunit;

namespace BusAlarm.Tests
{
    public class DestinationTests
    {
        // Saves a destination through the New page, as the user does; returns the screen after Save
        public static string Add(Phone p, string name, string lat, string lng, string alt)
        {
            // The New page is opened first because each type input looks its text box up by name
            // on the page shown at that moment.
            p.Input("appbar New");
            p.Input("type textBox_Name " + name);
            p.Input("type textBox_Lat " + lat);
            p.Input("type textBox_Long " + lng);
            p.Input("type textBox_Alt " + alt);
            // Callers read this screen to see where Save left the app: after a good entry the page
            // the app returns to, after a mistake the New page with its message.
            return p.Input("appbar Save");
        }

        // Starts the app and saves Home (47.6, -122.3, 0) and Work (47.7, -122.2, 0)
        public static Phone StartWithTwo()
        {
            // Start empties the store, so after these two saves the destinations file holds
            // exactly these two lines.
            Phone P = StartTests.Start();
            Add(P, "Home", "47.6", "-122.3", "0");
            Add(P, "Work", "47.7", "-122.2", "0");
            return P;
        }

        /// <summary>
        /// Gives null when the file does not exist, which lets a test check that nothing was
        /// written as well as what was written.
        /// </summary>
        private static string Stored(string file)
        {
            using (IsolatedStorageFile ISF = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!ISF.FileExists(file))
                    return null;
                using (StreamReader SR = new StreamReader(ISF.OpenFile(file, FileMode.Open)))
                    return SR.ReadToEnd();
            }
        }

        [Fact]
        public void AddWritesTheDestinationAndMainPageListsThemInOrder()
        {
            Phone P = StartWithTwo();
            // The main page's picker selects its first item once it has items, shown by "  > ",
            // and lists the destinations in the order they were saved.
            Assert.Contains("destination\nlistPicker_DestList:\n  > Home\n    Work\n", P.Screen());
            // One line per destination, with name, latitude, longitude and altitude joined by '=',
            // in saving order.
            Assert.Equal("Home=47.6=-122.3=0\nWork=47.7=-122.2=0\n", Stored("Destinations.txt"));
        }

        [Fact]
        public void SaveGivesEachMistakeItsMessageAndStaysOnThePage()
        {
            Phone P = StartTests.Start();
            // Each row is name, latitude, longitude, altitude and the expected message, with one
            // field changed from a good entry. A blank value ends the input line, which the host
            // trims, so " " as a name reaches the box as "" (the line "type textBox_Name  " trims
            // to two words). The 21-letter name is one past the limit the message names, 95 is
            // past latitude's 90 and 181 is past longitude's 180.
            string[][] Cases =
            {
                new[] { " ", "1", "1", "1", "Name cannot be blank" },
                new[] { "ABCDEFGHIJKLMNOPQRSTU", "1", "1", "1", "Name must be less than 20 characters" },
                new[] { "A=B", "1", "1", "1", "The following characters are not allowed: &, =, <, >, \"" },
                new[] { "Home", "", "1", "1", "Latitude cannot be blank" },
                new[] { "Home", "north", "1", "1", "Latitude must be numeric" },
                new[] { "Home", "1", "", "1", "Longitude cannot be blank" },
                new[] { "Home", "1", "west", "1", "Longitude must be numeric" },
                new[] { "Home", "1", "1", "", "Altitude cannot be blank" },
                new[] { "Home", "1", "1", "high", "Altitude must be numeric" },
                new[] { "Home", "95", "1", "1", "Invalid latitude/longitude/altitude specified." },
                new[] { "Home", "1", "181", "1", "Invalid latitude/longitude/altitude specified." },
            };
            foreach (string[] C in Cases)
            {
                string Screen = Add(P, C[0], C[1], C[2], C[3]);
                // "New" on a line of its own is the page's title, so the app stayed on the New
                // page.
                Assert.Contains("\nNew\n", Screen);
                Assert.Contains("\n" + C[4] + "\n", Screen);
                // Back returns to the main page, so the next Add can open New again from the app
                // bar.
                P.Input("back");
            }
            // No case wrote the destinations file.
            Assert.Null(Stored("Destinations.txt"));
        }

        [Fact]
        public void UseCurrentLocationFillsTheFixOrSaysItIsNotAvailable()
        {
            Phone P = StartTests.Start();
            P.Input("appbar New");
            // No gps input has been given yet, so the receiver has no fix to fill in.
            Assert.Contains("Current location not available. Ensure Settings>Location is enabled.", P.Input("tap button_UseCurrent"));
            P.Input("gps 47.6 -122.3 10");
            // All three boxes take the fix, altitude included; the lines between them are the
            // page's labels.
            Assert.Contains("textBox_Lat: 47.6\nLongitude\ntextBox_Long: -122.3\nAltitude\ntextBox_Alt: 10\n", P.Input("tap button_UseCurrent"));
        }

        [Fact]
        public void FavoritesListsTheNamesAndDeletesThePickedOne()
        {
            Phone P = StartTests.Start();
            // With an empty store the Favorites page shows this message in place of a list.
            Assert.Contains("No destinations defined.", P.Input("appbar Favorites"));
            P.Input("back");
            Add(P, "Home", "47.6", "-122.3", "0");
            Add(P, "Work", "47.7", "-122.2", "0");
            Assert.Contains("listBox_Destinations:\n    Home\n    Work\n", P.Input("appbar Favorites"));
            // Nothing is picked yet, since a plain list starts with no selection, so Delete
            // removes nothing and Edit leaves the app on the Favorites page.
            Assert.Contains("    Home\n    Work\n", P.Input("appbar Delete"));
            Assert.Contains("favorites", P.Input("appbar Edit"));
            P.Input("pick listBox_Destinations 0");
            // "app bar" right after Work shows Work is the only item left.
            Assert.Contains("listBox_Destinations:\n    Work\napp bar", P.Input("appbar Delete"));
            // The deletion rewrites the stored file as well.
            Assert.Equal("Work=47.7=-122.2=0\n", Stored("Destinations.txt"));
        }

        [Fact]
        public void EditOpensThePickedDestinationAndSaveReplacesIt()
        {
            Phone P = StartWithTwo();
            P.Input("appbar Favorites");
            P.Input("pick listBox_Destinations 0");
            string Screen = P.Input("appbar Edit");
            // The Edit page opens with the picked destination's values in its boxes.
            Assert.Contains("\nEdit\n", Screen);
            Assert.Contains("textBox_Name: Home\n", Screen);
            Assert.Contains("textBox_Lat: 47.6\nLongitude\ntextBox_Long: -122.3\nAltitude\ntextBox_Alt: 0\n", Screen);
            P.Input("type textBox_Name Gym");
            // Save from the Edit page returns to the Favorites page. The renamed entry moves to
            // the end, after Work, in the list as well as in the file.
            Assert.Contains("listBox_Destinations:\n    Work\n    Gym\n", P.Input("appbar Save"));
            Assert.Equal("Work=47.7=-122.2=0\nGym=47.6=-122.3=0\n", Stored("Destinations.txt"));
        }

        [Fact]
        public void EmailComposesTheListToTheChosenAddressAndNothingWhenCancelled()
        {
            Phone P = StartTests.Start();
            Add(P, "Home", "47.6", "-122.3", "0");
            P.Input("appbar Favorites");
            // Email opens the address chooser, and the host shows its prompt until an email input
            // answers it.
            Assert.Contains("choose an email address", P.Input("appbar Email"));
            // Cancelling answers the chooser with no address, and no mail is composed.
            Assert.DoesNotContain("mail composed", P.Input("email cancel"));
            P.Input("appbar Email");
            // The body is a header line in the stored format followed by one line for each
            // destination.
            Assert.Contains("mail composed to me@example.org, subject \"BusAlarm Destinations\":\nName=Latitude=Longitude=Altitude\nHome=47.6=-122.3=0\n",
                P.Input("email me@example.org"));
        }

        [Fact]
        public void SettingsSwitchesTheLocationServiceAndMainPageFollows()
        {
            Phone P = StartTests.Start();
            string Screen = P.Input("appbar Settings");
            Assert.Contains("Location service is currently enabled", Screen);
            Assert.Contains("[button_LocSvcToggle] Disable location service", Screen);
            Screen = P.Input("tap button_LocSvcToggle");
            Assert.Contains("Location service is currently disabled", Screen);
            Assert.Contains("[button_LocSvcToggle] Enable location service", Screen);
            // Only whether the switch-off file exists is checked, not its contents.
            Assert.NotNull(Stored("LocSvcDisabled.txt"));

            Screen = P.Input("back");
            // With the service off, the main page disables Go, New and Favorites and shows why.
            Assert.Contains("[button_Go] Go (disabled)", Screen);
            Assert.Contains("Location service has been disabled for BusAlarm, please enable it in the Settings menu to use the app.", Screen);
            Assert.Contains("app bar: New (disabled) | Favorites (disabled) | Settings | About", Screen);

            P.Input("appbar Settings");
            P.Input("tap button_LocSvcToggle");
            // Switching the service back on and returning restores the main page.
            Screen = P.Input("back");
            Assert.Contains("[button_Go] Go\n", Screen);
            Assert.Contains("app bar: New | Favorites | Settings | About", Screen);
            Assert.DoesNotContain("has been disabled", Screen);
        }

        [Fact]
        public void AboutShowsTheVersionAndEmailsFeedback()
        {
            Phone P = StartTests.Start();
            Assert.Contains("Version: 1.0.0.0", P.Input("appbar About"));
            // The app bar button is matched by its whole text, spaces and '!' included, and the
            // subject carries the version shown on the About page.
            Assert.Contains("mail composed to feedback@kestrelapps.example, subject \"BusAlarm Feedback (v1.0.0.0)\"", P.Input("appbar Email Us!"));
        }
    }
}
