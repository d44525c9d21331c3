// Stand-in for the phone that runs BusAlarm: starts the app as the phone does, takes the user's
// inputs one a line and prints the screen after each.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Device.Location;
using System.Xml.Linq;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public class Phone
    {
        public Phone()
        {
            Deployment.Current = new Deployment();
            Type AppClass = Assembly.Load("BusAlarm").GetTypes().First(T => T.IsSubclassOf(typeof(Application)));
            App = (Application)Activator.CreateInstance(AppClass);
            Frame = (PhoneApplicationFrame)AppClass.GetProperty("RootFrame").GetValue(App);
            string StartPage = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Properties", "WMAppManifest.xml"))
                .Descendants("DefaultTask").First().Attribute("NavigationPage").Value;
            Guard(() =>
            {
                Frame.Navigate(new Uri("/" + StartPage, UriKind.Relative));
                PhoneApplicationService.Current.RaiseLaunching();
            });
        }

        public PhoneApplicationPage Page
        {
            get { return (PhoneApplicationPage)Frame.Content; }
        }

        // One input, as the user gives it; returns what the phone says and then shows
        public string Input(string line)
        {
            string[] Words = line.Trim().Split(' ', 2);
            string Rest = Words.Length > 1 ? Words[1] : "";
            string[] Args = Rest.Split(' ', 2);
            object Element = Page.FindName(Args[0]);
            string Said = null;
            Guard(() =>
            {
                switch (Words[0])
                {
                    case "tap":
                        if (!(Element is Button B))
                            Said = "No button " + Args[0];
                        else if (B.Visibility != Visibility.Visible || !B.IsEnabled)
                            Said = "Button " + Args[0] + " is hidden or disabled";
                        else
                            B.Tap();
                        break;
                    case "type":
                        if (Element is TextBox T)
                            T.Text = Args.Length > 1 ? Args[1] : "";
                        else
                            Said = "No text box " + Args[0];
                        break;
                    case "pick":
                        int Index;
                        if (!(Element is ItemsControl L))
                            Said = "No list " + Args[0];
                        else if (Args.Length < 2 || !int.TryParse(Args[1], out Index) || Index < 0 || Index >= L.ShownItems().Count)
                            Said = "No such item in " + Args[0];
                        else
                            L.SelectedIndex = Index;
                        break;
                    case "appbar":
                        ApplicationBarIconButton AB = Page.ApplicationBar?.Buttons.FirstOrDefault(A => A.Text == Rest);
                        if (AB == null || !AB.IsEnabled)
                            Said = "No enabled app bar button " + Rest;
                        else
                            AB.Tap();
                        break;
                    case "back":
                        if (Deployment.Current.Chooser != null)
                            Deployment.Current.Chooser.Choose(null);
                        else if (Frame.CanGoBack)
                            Frame.GoBack();
                        else
                        {
                            PhoneApplicationService.Current.RaiseClosing();
                            fClosed = true;
                        }
                        break;
                    case "gps":
                        double[] Fix = Rest.Split(' ').Select(Number).ToArray();
                        if (Rest == "off")
                            Deployment.Current.SetGps(null);
                        else if (Fix.Length < 2 || Fix.Length > 3 || Fix.Any(double.IsNaN) || Math.Abs(Fix[0]) > 90 || Math.Abs(Fix[1]) > 180)
                            Said = "gps takes LAT LON [ALT], or off";
                        else // A fix without ALT is one without altitude, as a receiver may give
                            Deployment.Current.SetGps(new GeoCoordinate(Fix[0], Fix[1], Fix.Length > 2 ? Fix[2] : double.NaN));
                        break;
                    case "email":
                        if (Deployment.Current.Chooser == null)
                            Said = "No address chooser open";
                        else
                            Deployment.Current.Chooser.Choose(Rest == "cancel" ? null : Rest);
                        break;
                    case "wait":
                        if (!(Number(Rest) >= 0))
                            Said = "wait takes SECONDS";
                        else
                            Deployment.Current.Dispatcher.Wait(TimeSpan.FromSeconds(Number(Rest)));
                        break;
                    default:
                        Said = "Unknown input: " + line;
                        break;
                }
            });
            return (Said == null ? "" : "! " + Said + "\n") + Screen();
        }

        // The page's visible elements in order, its app bar, the mail handed over, sound and vibration
        public string Screen()
        {
            StringBuilder S = new StringBuilder();
            if (fClosed)
                return "(BusAlarm closed)\n";
            Show(Page.Content, S);
            if (Page.ApplicationBar != null)
                S.Append("app bar: " + string.Join(" | ", Page.ApplicationBar.Buttons.Select(A => A.Text + (A.IsEnabled ? "" : " (disabled)"))) + "\n");
            foreach (var Mail in Deployment.Current.Outbox)
                S.Append("mail composed to " + Mail.To + ", subject \"" + Mail.Subject + "\":\n" + Mail.Body + "\n");
            Deployment.Current.Outbox.Clear();
            if (Deployment.Current.Chooser != null)
                S.Append("choose an email address (email ADDRESS, or email cancel)\n");
            if (Deployment.Current.PlayingSound != null)
                S.Append("sound: alert playing" + (Deployment.Current.PlayingSound.IsLooped ? ", looped" : "") + "\n");
            if (Deployment.Current.fVibrating)
                S.Append("vibrating\n");
            return S.ToString();
        }

        private void Show(object element, StringBuilder s)
        {
            FrameworkElement E = element as FrameworkElement;
            if (E == null || E.Visibility != Visibility.Visible)
                return;
            string Disabled = E is Control C && !C.IsEnabled ? " (disabled)" : "";
            if (E is TextBlock TB && TB.Text.Length > 0)
                s.Append(TB.Text.TrimEnd('\n') + "\n");
            else if (E is TextBox T)
                s.Append(T.Name + ": " + T.Text + Disabled + "\n");
            else if (E is Button B)
                s.Append("[" + B.Name + "] " + B.Content + Disabled + "\n");
            else if (E is ItemsControl L)
                s.Append(L.Name + ":" + Disabled + "\n" + string.Concat(L.ShownItems().Select((I, N) => (N == L.SelectedIndex ? "  > " : "    ") + I + "\n")));
            else if (E is Panel P)
                P.Children.ForEach(Child => Show(Child, s));
            else if (E is ContentControl CC)
                Show(CC.Content, s);
        }

        private static double Number(string s)
        {
            double D;
            return double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out D) ? D : double.NaN;
        }

        // An exception from the app goes to the app's handler, then ends the run as on the phone
        private void Guard(Action action)
        {
            try
            {
                action();
                Deployment.Current.Dispatcher.Run();
            }
            catch (Exception e)
            {
                Exception Cause = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                App.RaiseUnhandledException(Cause);
                ExceptionDispatchInfo.Throw(Cause);
            }
        }

        // Member variables
        public readonly Application App;
        public readonly PhoneApplicationFrame Frame;
        public bool fClosed;
    }
}
