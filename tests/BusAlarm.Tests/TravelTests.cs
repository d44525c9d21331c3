/*
 * Checks the trip from Go on. Go saves two destinations, picks Work and taps Go. The tests then
 * feed GPS fixes and check the distance shown, the alert at the chosen distance, snoozing,
 * dismissing and each receiver status. Wait inputs move the dispatcher clock for the vibration and
 * the one-minute snooze.
 */
using PhoneHost;
using Xunit;

namespace BusAlarm.Tests
{
    public class TravelTests
    {
        // Two saved destinations, the second (Work) picked, then Go
        private static Phone Go(out string screen)
        {
            Phone P = DestinationTests.StartWithTwo();
            P.Input("pick listPicker_DestList 1");
            screen = P.Input("tap button_Go");
            return P;
        }

        private static void AssertAlerting(string screen, bool fAlerting)
        {
            // Every part of the alert must be present together, or all of it absent.
            foreach (string Part in new[] { "Arriving At Destination", "[button_Dismiss] Dismiss", "[button_Snooze] Snooze", "sound: alert playing, looped" })
            {
                if (fAlerting)
                    Assert.Contains(Part, screen);
                else
                    Assert.DoesNotContain(Part, screen);
            }
        }

        [Fact]
        public void GoWatchesTheGpsAndAlertsWithinTheChosenDistance()
        {
            string Screen;
            Phone P = Go(out Screen);
            Assert.Contains("\nactive\nDestination: Work\n  (47.7, -122.2, 0)\n", Screen);
            // The warning distance starts at "a mile", the third of five choices.
            Assert.Contains("listPicker_WarnIn:\n    a quarter mile\n    a half mile\n  > a mile\n    a mile and a half\n    two miles\n", Screen);
            Assert.Contains("Initializing...", Screen);

            // 2000 m straight above the stop: 1.25 miles, not yet near
            Screen = P.Input("gps 47.7 -122.2 2000");
            Assert.Contains("Receiving location data\nDistance (miles): 1.25\n", Screen);
            AssertAlerting(Screen, false);

            // A fix without altitude counts the distance over ground
            Assert.Contains("Distance (miles): 1.39\n", P.Input("gps 47.72 -122.2"));

            // 0.005° north of the stop is roughly 560 m, about 0.35 miles, inside the default
            // mile.
            Screen = P.Input("gps 47.705 -122.2 0");
            AssertAlerting(Screen, true);
            Assert.Contains("vibrating", Screen);
            Assert.DoesNotContain("vibrating", P.Input("wait 1"));
            // On the dispatcher clock the vibration stops within a second of waiting and is back
            // by 2.6 seconds in.
            Assert.Contains("vibrating", P.Input("wait 1.6"));

            // The watcher stopped: a later fix changes nothing
            Screen = P.Input("gps 47.8 -122.2 0");
            AssertAlerting(Screen, true);
            Assert.DoesNotContain("Distance", Screen);
        }

        [Fact]
        public void PickingAnotherDistanceChangesWhatCountsAsNear()
        {
            string Screen;
            Phone P = Go(out Screen);
            P.Input("pick listPicker_WarnIn 0");
            // The same fix of about 0.35 miles is outside a quarter mile, so it only shows the
            // distance.
            Screen = P.Input("gps 47.705 -122.2 0");
            AssertAlerting(Screen, false);
            Assert.Contains("Distance (miles): 0.3", Screen);
        }

        [Fact]
        public void SnoozeStopsTheAlertAndWatchesAgainOneDistanceLower()
        {
            string Screen;
            Phone P = Go(out Screen);
            // 0.009° north is about 1000 m, inside a mile.
            AssertAlerting(P.Input("gps 47.709 -122.2 0"), true);

            // About 1000 m: near at a mile, not at half a mile
            Screen = P.Input("tap button_Snooze");
            AssertAlerting(Screen, false);
            Assert.DoesNotContain("vibrating", Screen);
            Assert.Contains("  > a half mile\n", Screen);
            Assert.Contains("Receiving location data\nDistance (miles): 0.6", Screen);

            // About 0.35 miles is inside the half mile that the snooze chose.
            AssertAlerting(P.Input("gps 47.705 -122.2 0"), true);
        }

        [Fact]
        public void SnoozeAtTheLowestDistanceWatchesAgainAfterAMinute()
        {
            string Screen;
            Phone P = Go(out Screen);
            P.Input("pick listPicker_WarnIn 0");
            // 0.002° north is about 220 m, inside a quarter mile.
            AssertAlerting(P.Input("gps 47.702 -122.2 0"), true);

            Screen = P.Input("tap button_Snooze");
            AssertAlerting(Screen, false);
            Assert.Contains("  > a quarter mile\n", Screen);
            // During the minute no fix is tracked, even one about 110 m away.
            Assert.DoesNotContain("Distance", P.Input("gps 47.701 -122.2 0"));
            Assert.DoesNotContain("Distance", P.Input("wait 59"));
            // At 60 seconds tracking resumes and the last fix, still inside a quarter mile, raises
            // the alert again with no new gps input.
            AssertAlerting(P.Input("wait 1"), true);
        }

        [Fact]
        public void DismissAndBackStopTheAlertAndTrackingAndReturnToMainPage()
        {
            string Screen;
            Phone P = Go(out Screen);
            P.Input("gps 47.705 -122.2 0");
            Screen = P.Input("tap button_Dismiss");
            Assert.Contains("\ndestination\n", Screen);
            Assert.DoesNotContain("sound", Screen);
            Assert.DoesNotContain("vibrating", Screen);
            // After Dismiss a fix near the stop brings no sound, so tracking ended.
            Assert.DoesNotContain("sound", P.Input("gps 47.701 -122.2 0"));

            // Back from the Active page closes the same way
            P.Input("tap button_Go");
            Assert.Contains("\ndestination\n", P.Input("back"));
            Assert.DoesNotContain("sound", P.Input("gps 47.7 -122.2 0"));
        }

        [Fact]
        public void EachReceiverStatusShowsItsOwnMessage()
        {
            string Screen;
            Phone P = Go(out Screen);
            Assert.Contains("\nInitializing...\n", Screen);
            Assert.Contains("\nReceiving location data\n", P.Input("gps 47.8 -122.2 0"));
            // Switching the receiver off reaches the page as its own status.
            Assert.Contains("\nLocation service is disabled on this device\n", P.Input("gps off"));
        }
    }
}
