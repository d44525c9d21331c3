/*
 * Tracks the phone's GPS position against one saved destination and reports progress to an
 * ActivePageControl. InitDestination must run first, since it parses the destination strings into
 * a GeoCoordinate and stores the control that every later status and distance call goes to.
 * TravelToDest starts a high-accuracy watcher whose status and position events are re-posted to
 * the UI dispatcher. Position updates count only after a Ready status, and the watcher stops once
 * the straight-line distance falls within the control's alert threshold. GetCurrentLocation and
 * AreValidCoordinates are standalone helpers used when a destination is being created.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Device.Location;

namespace BusAlarm
{
    public class Location
    {
        /// <summary>
        /// Replaced in StartLocationService whenever no session is active, and disposed by Close;
        /// the constructor's instance serves GetCurrentLocation until it is replaced.
        /// </summary>
        private GeoCoordinateWatcher Watcher;
        /// <summary>
        /// True from the first start until Close; while it is true, a restart reuses the existing
        /// watcher so its event handlers are not subscribed a second time.
        /// </summary>
        private bool fIsActive;
        /// <summary>
        /// Set only by a Ready status and cleared by Stop; position events that arrive while it is
        /// false are ignored.
        /// </summary>
        private bool fStatusReady;
        private GeoCoordinate Destination;
        private ActivePageControl APCtrl;
        private string FeedbackPrefix;

        public Location()
        {
            Watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.High);
            fIsActive = false;
            fStatusReady = false;
        }

        public void InitDestination(Destination D, ActivePageControl APC)
        {
            FeedbackPrefix = "";
            Destination = Parse(D);
            APCtrl = APC;
        }

        ~Location()
        {
            Close();
        }

        /// <summary>
        /// Blocks for up to 3000 ms waiting for the watcher to start, and returns null if it does
        /// not start in time or its position is still unknown. Coordinates come back as strings
        /// formatted in the current culture, which matches the Double.Parse calls in Parse.
        /// </summary>
        public Destination GetCurrentLocation()
        {
            if (!Watcher.TryStart(false,System.TimeSpan.FromMilliseconds(3000)))
                return null;

            GeoCoordinate MyCoord = Watcher.Position.Location;
            if (!MyCoord.IsUnknown)
            {
                return new Destination("current", MyCoord.Latitude.ToString(), 
                    MyCoord.Longitude.ToString(), MyCoord.Altitude.ToString());
            }
            
            return null;
        }

        /// <summary>
        /// Throws if any string is null or is not a number in the current culture;
        /// AreValidCoordinates relies on that exception.
        /// </summary>
        private GeoCoordinate Parse(Destination D)
        {
            double Lat = Double.Parse(D.Lat);
            double Long = Double.Parse(D.Long);
            double Alt = Double.Parse(D.Alt);

            return new GeoCoordinate(Lat, Long, Alt);
        }

        public bool AreValidCoordinates(Destination D)
        {
            try
            {
                Parse(D);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }

        public void TravelToDest()
        {
            StartLocationService();
        }

        private void StartLocationService()
        {
            APCtrl.UpdateStatus("Initializing...");

            // A fresh watcher with new subscriptions is created only when no session is active,
            // such as on the first run or after Close; after an alert-triggered Stop, the old
            // watcher is simply started again.
            if (!fIsActive)
            {
                Watcher = new GeoCoordinateWatcher(GeoPositionAccuracy.High);
                // Position events fire only after the device has moved about 100 m, which limits
                // how often the distance is recomputed.
                Watcher.MovementThreshold = 100; //meters

                Watcher.StatusChanged += Watcher_StatusChanged;
                Watcher.PositionChanged += Watcher_PositionChanged;
            }

            Watcher.Start();
            fIsActive = true;
        }

        public void Close()
        {
            if (fIsActive)
            {
                Stop();
                Watcher.Dispose();
                fIsActive = false;
            }
        }

        private void Watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            // Watcher events can be raised off the UI thread, so handling is posted to the
            // dispatcher before APCtrl is touched.
            Deployment.Current.Dispatcher.BeginInvoke(() => MyStatusChanged(e));
        }

        private void MyStatusChanged(GeoPositionStatusChangedEventArgs e)
        {
            switch (e.Status)
            {
                case GeoPositionStatus.Disabled:
                    APCtrl.UpdateStatus("Location service is disabled on this device");
                    break;
                case GeoPositionStatus.Initializing:
                    APCtrl.UpdateStatus("Initializing...");
                    break;
                case GeoPositionStatus.NoData:
                    APCtrl.UpdateStatus("Location data unavailable");
                    break;
                // This is the only status that unlocks distance processing in MyPositionChanged.
                case GeoPositionStatus.Ready:
                    APCtrl.UpdateStatus("Receiving location data");
                    fStatusReady = true;
                    break;
                default:
                    break;
            }
        }

        private void Watcher_PositionChanged(object sender, GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => MyPositionChanged(e));
        }

        private void MyPositionChanged(GeoPositionChangedEventArgs<GeoCoordinate> e)
        {
            if (!fStatusReady)
                return;

            double DistanceInMeters = e.Position.Location.GetDistanceTo(Destination);
            // Altitude is NaN when it is unknown, and a NaN on either side carries through the
            // subtraction into AltDiff.
            double AltDiff = Math.Abs(e.Position.Location.Altitude - Destination.Altitude);
            if (Double.IsNaN(AltDiff)) //No altitude from the device or the destination, use the distance over ground
                AltDiff = 0;
            // Example: 300 m over the ground and a 400 m altitude gap give sqrt(400² + 300²) = 500
            // m; Math.Ceiling below would report 499.2 m as 500.
            double TotalDistance = Math.Sqrt(AltDiff*AltDiff + DistanceInMeters*DistanceInMeters);
            if (TotalDistance <= APCtrl.AlertThreshold()) //Within the alert radius, stop running.
            {
                // Stop also clears fStatusReady, so position events already queued on the
                // dispatcher are dropped, while the final distance is still reported below.
                Stop();
            }
            APCtrl.UpdateDistance(Math.Ceiling(TotalDistance));
        }

        private void Stop()
        {
            fStatusReady = false;
            Watcher.Stop();
        }
    }
}
