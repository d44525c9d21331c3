/*
 * Lists saved destinations and lets the user edit, delete or email them. The list is reread from
 * storage into the RIDL field on every arrival and after each delete, and the edit, delete and
 * email actions all work from that field. Edit passes the selected index to the new-location page
 * as the "selection" query value, while Delete removes the entry through DestList and rebinds.
 * Placeholder rows are shown for an empty or unreadable list, and the index checks keep them from
 * being edited or deleted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;

namespace BusAlarm
{
    public partial class Page2 : PhoneApplicationPage
    {
        // Globals
        private DestList Helper;
        /// <summary>
        /// Holds the last result of ReadInDestinationList; when it holds real entries, list box
        /// indices map directly onto its Destinations.
        /// </summary>
        private RIDL_Return RIDL;

        public Page2()
        {
            InitializeComponent();
            Helper = new DestList();

            // Initialize Appbar buttons and menu items
            InitializeAppBar();
        }

        private void InitializeAppBar()
        {
            ApplicationBar = new ApplicationBar();
            ApplicationBar.IsVisible = true;
            ApplicationBar.IsMenuEnabled = true;
            ApplicationBar.Opacity = 1.0;

            // Add buttons
            ApplicationBarIconButton Edit = new ApplicationBarIconButton(new Uri("/Icons/appbar.edit.rest.png", UriKind.Relative));
            Edit.Text = "Edit";
            Edit.IsEnabled = true;
            Edit.Click += new EventHandler(button_Edit_Click);

            ApplicationBarIconButton Delete = new ApplicationBarIconButton(new Uri("/Icons/appbar.delete.rest.png", UriKind.Relative));
            Delete.Text = "Delete";
            Delete.IsEnabled = true;
            Delete.Click += new EventHandler(button_Delete_Click);

            ApplicationBarIconButton Email = new ApplicationBarIconButton(new Uri("/Icons/appbar.feature.email.rest.png", UriKind.Relative));
            Email.Text = "Email";
            Email.IsEnabled = true;
            Email.Click += new EventHandler(button_Email_Click);

            ApplicationBar.Buttons.Add(Edit);
            ApplicationBar.Buttons.Add(Delete);
            ApplicationBar.Buttons.Add(Email);
        }

        /// <summary>
        /// Binds the real list when the read succeeds and has entries; otherwise a single
        /// placeholder row with a status message is shown instead.
        /// </summary>
        private void InitializeDestList()
        {
            RIDL = Helper.ReadInDestinationList();
            if (RIDL.fSuccessfullyInitialized)
            {
                if (RIDL.Destinations.Count == 0)
                {
                    List<Destination> DummyList = new List<Destination>();
                    DummyList.Add(new Destination("No destinations defined.", "0", "0", "0"));
                    listBox_Destinations.ItemsSource = DummyList;
                }
                else
                {
                    listBox_Destinations.ItemsSource = RIDL.Destinations;
                }
            }
            else
            {
                List<Destination> DummyList = new List<Destination>();
                DummyList.Add(new Destination("Unable to initialize.", "0", "0", "0"));
                listBox_Destinations.ItemsSource = DummyList;
            }
        }

        private void button_Edit_Click(object sender, EventArgs e)
        {
            // Example: with no saved destinations the placeholder sits at index 0, but Count is 0,
            // so the Count > 0 check stops the edit.
            if (RIDL.fSuccessfullyInitialized && RIDL.Destinations.Count > 0 &&
                listBox_Destinations.SelectedIndex >= 0 && listBox_Destinations.SelectedIndex < RIDL.Destinations.Count)
            {
                string selection = listBox_Destinations.SelectedIndex.ToString();
                NavigationService.Navigate(new Uri("/NewLocation.xaml?selection=" + selection, UriKind.Relative));
            }
        }

        private void button_Delete_Click(object sender, EventArgs e)
        {
            if (RIDL.fSuccessfullyInitialized && RIDL.Destinations.Count > 0 &&
                listBox_Destinations.SelectedIndex >= 0 && listBox_Destinations.SelectedIndex < RIDL.Destinations.Count)
            {
                Helper.RemoveDestination(RIDL.Destinations, listBox_Destinations.SelectedIndex);
                // Clearing the source first makes the list box drop its items before the reread
                // list is bound.
                listBox_Destinations.ItemsSource = null;
                InitializeDestList();
            }
        }

        private void button_Email_Click(object sender, EventArgs e)
        {
            EmailAddressChooserTask EAChooser = new EmailAddressChooserTask();
            // The compose task opens only after the user picks an address; a cancelled chooser
            // does nothing.
            EAChooser.Completed += new EventHandler<EmailResult>((object s, EmailResult args) =>
            {
                if (args.TaskResult == TaskResult.OK)
                {
                    // The body is RIDL's string form, taken at the moment the chooser completes.
                    EmailComposeTask email = new EmailComposeTask {To = args.Email,
                                                                              Subject = "BusAlarm Destinations",
                                                                              Body = RIDL.ToString() 
                    };
                    email.Show();
                }
            });
            EAChooser.Show();
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);
            // Rereads the list on every arrival, including the return from editing, so changes
            // made on the form show up here.
            listBox_Destinations.ItemsSource = null;
            InitializeDestList();
        }    
    }
}
