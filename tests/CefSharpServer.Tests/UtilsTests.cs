/*
 * Checks ChromeVersion's cached lookup and refresh, and KeyUtils' mapping between characters and
 * virtual keys.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CefSharpServer.Utils;
using Xunit;

namespace CefSharpServer.Tests
{
    public class UtilsTests
    {
        private const string CachePath = "chrome_version.xml";

        [Fact]
        public void ChromeVersionIsRefreshedFromTheFeedWhenExpired()
        {
            // With the cache file deleted, GetLatestVersion returns a fixed version at once.
            // Meanwhile a refresh from TestHost's feed finishes in the background and writes the
            // feed version to the cache. An unexpired saved entry is then returned as is.
            TestHost.Start();
            // The refresh runs once a process; this test is the one that drives it.
            File.Delete(CachePath);

            Assert.Equal("72.0.3626.121", ChromeVersion.GetLatestVersion());
            TestHost.Pump(() => ChromeVersion.GetLatestVersion() == TestHost.FeedVersion);
            Assert.Contains(TestHost.FeedVersion, File.ReadAllText(CachePath));

            new ChromeVersion.SavedData { Version = "1.2.3.4", Expiration = DateTime.Now.AddDays(1) }.Save();
            Assert.Equal("1.2.3.4", ChromeVersion.GetLatestVersion());
        }

        [Fact]
        public void KeyUtilsMapsCharactersAndKeys()
        {
            Assert.Equal(Keys.A, KeyUtils.CharToVirtualKey('a'));
            // An upper-case letter adds the Shift modifier unless stripModifiers is set; the
            // reverse mapping turns Shift back into an upper-case character.
            Assert.Equal(Keys.A | Keys.Shift, KeyUtils.CharToVirtualKey('A'));
            Assert.Equal(Keys.A, KeyUtils.CharToVirtualKey('A', stripModifiers: true));
            Assert.Equal('a', KeyUtils.VirtualKeyToChar(Keys.A));
            Assert.Equal('A', KeyUtils.VirtualKeyToChar(Keys.A | Keys.Shift));
        }
    }
}
