/*
 * Starts the app through the phone host from an empty isolated store and checks the main page and
 * that each app bar button opens its page. Test classes run one at a time, because each start
 * empties the one store and replaces Deployment.Current.
 */
using System.IO.IsolatedStorage;
using PhoneHost;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BusAlarm.Tests
{
    public class StartTests
    {
        // Starts the app as the host does, from an empty isolated store
        public static Phone Start()
        {
            // Removing the store drops files left by an earlier test.
            IsolatedStorageFile.GetUserStoreForApplication().Remove();
            return new Phone();
        }

        [Fact]
        public void StartsOnMainPageAndEachAppBarButtonOpensItsPage()
        {
            Phone P = Start();
            string Screen = P.Screen();
            Assert.Contains("destination\n", Screen);
            Assert.Contains("Define a destination...", Screen);
            Assert.Contains("app bar: New | Favorites | Settings | About", Screen);

            Assert.Contains("\nNew\n", P.Input("appbar New"));
            P.Input("back");
            Assert.Contains("favorites", P.Input("appbar Favorites"));
            P.Input("back");
            Assert.Contains("settings", P.Input("appbar Settings"));
            P.Input("back");
            Assert.Contains("about", P.Input("appbar About"));
        }
    }
}
