/*
 * Each test changes a setting through a view model or the shared Configuration.Instance, then
 * builds a new InternalConfig to check what was stored. Because the singleton and the user's
 * config file persist between tests, the tests that change holidays, zoom or appearance reset
 * those values in a finally block. The iteration test stores its dates under its own path,
 * Settings\Sprint.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using ScrumBoard.Model;
using ScrumBoard.ViewModel;
using Xunit;

namespace ScrumBoard.Tests
{
    /// <summary>
    /// Settings written by the view models and read back from ScrumBoard.cfg.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>
        /// The path is under the user's roaming application data folder. Only the credentials test
        /// reads this file's raw text, to check what is written there.
        /// </summary>
        private static string ConfigFile
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ScrumBoard", "ScrumBoard.cfg"); }
        }

        [Fact]
        public void ServerListKeepsAddedAndRemovedServers()
        {
            var servers = new ServerList();
            servers.AddServer("http://build-host:8080/tfs");
            // AddServer takes a string but the stored list holds Uri values, so the check builds a
            // Uri from the same text. A fresh InternalConfig shows the server was written out, not
            // only added to the view model's list.
            Assert.Contains(new Uri("http://build-host:8080/tfs"), new InternalConfig().Servers);

            servers.RemoveServer("http://build-host:8080/tfs");
            Assert.DoesNotContain("http://build-host:8080/tfs", servers.Servers);
            Assert.DoesNotContain(new Uri("http://build-host:8080/tfs"), new InternalConfig().Servers);
        }

        [Fact]
        public void ServerSettingsPreviewsTheUrlAndRefusesAnEmptyName()
        {
            var settings = new ScrumBoard.ViewModel.ServerSettings();
            Assert.False(settings.IsValid);
            Assert.Equal("Server name cannot be empty.", settings.Preview);

            settings.Name = "build-host";
            Assert.Equal("http://build-host:8080/tfs", settings.Preview);
            settings.IsSecured = true;
            settings.Port = 443;
            Assert.Equal("https://build-host:443/tfs", settings.Preview);
        }

        [Fact]
        public void UserCredentialsAreKeptWithEncodedPasswords()
        {
            var connect = new ConnectToProject();
            var user = new UserCredential { Name = "bob", Domain = "CORP", Password = "s3cret" };
            connect.AddUser(user);

            string file = File.ReadAllText(ConfigFile);
            Assert.DoesNotContain("s3cret", file);
            Assert.DoesNotContain(InternalConfig.DefaultUserName, file);
            NetworkCredential stored = new InternalConfig().Credentials.Single(c => c.UserName == "bob");
            Assert.Equal("CORP", stored.Domain);
            Assert.Equal("s3cret", stored.Password);

            connect.RemoveUser(user);
            Assert.DoesNotContain(new InternalConfig().Credentials, c => c.UserName == "bob");
            Assert.DoesNotContain(user, connect.Users);
        }

        [Fact]
        public void IterationDatesAreKeptAndMustStayInOrder()
        {
            var node = new IterationNodeItem(new ScrumBoard.Model.Demo.IterationDescriptor("Sprint", @"Settings\Sprint"), null, null);
            node.Start = new DateTime(2026, 3, 2);
            // With only a start date set, nothing is stored for the path. The key appears only
            // after the end date is set too.
            Assert.False(new InternalConfig().Iterations.ContainsKey(@"Settings\Sprint"));
            node.End = new DateTime(2026, 3, 13);
            // A start or end out of order is ignored.
            node.End = new DateTime(2026, 3, 2);
            // Both changes are refused: an end of 2 March is not after the 2 March start, and a
            // start of 13 March is not before the 13 March end. So 2–13 March stays saved, as the
            // next assertions check.
            node.Start = new DateTime(2026, 3, 13);

            Assert.True(node.HasDates);
            var saved = new InternalConfig().Iterations[@"Settings\Sprint"];
            Assert.Equal(new DateTime(2026, 3, 2), saved.Item1);
            Assert.Equal(new DateTime(2026, 3, 13), saved.Item2);
            // A new node over the same path gets the saved dates.
            var again = new IterationNodeItem(new ScrumBoard.Model.Demo.IterationDescriptor("Sprint", @"Settings\Sprint"), null, null);
            Assert.Equal(new DateTime(2026, 3, 2), again.Start);
            Assert.Equal(new DateTime(2026, 3, 13), again.End);

            // Either date can be cleared.
            again.Start = null;
            // A cleared start reads back as null. Clearing the end on the next lines makes
            // HasDates false, since that needs both dates.
            Assert.Null(again.Start);
            again.Start = new DateTime(2026, 3, 2);
            again.End = null;
            Assert.False(again.HasDates);
        }

        [Fact]
        public void HolidaysAreKeptAndSkippedWhenCountingWorkingDays()
        {
            WeekDay monday = WeekManager.Instance.Days.Single(d => d.Day == DayOfWeek.Monday);
            DateTime weekAgo = DateTime.Today.AddDays(-7);
            // This is the working-day count from a week ago with the current holidays. Marking
            // Monday as a holiday should lower it by exactly one.
            int before = WeekManager.Instance.GetWorkingDays(weekAgo);
            try
            {
                monday.IsHoliday = true;
                Assert.Equal("Mo,Sa,Su", Configuration.Instance.Holidays);
                // Save is needed here because the holiday was set only on the singleton. The fresh
                // InternalConfig below then reads back "Mo,Sa,Su".
                Configuration.Instance.Save();

                Assert.Equal("Mo,Sa,Su", new InternalConfig().Holidays);
                Assert.Equal(before - 1, WeekManager.Instance.GetWorkingDays(weekAgo));
                Assert.Equal(0, WeekManager.Instance.GetWorkingDays(DateTime.Today));
            }
            finally
            {
                // This undoes the holiday on the shared WeekManager and Configuration, even when
                // an assertion fails.
                monday.IsHoliday = false;
            }
        }

        [Fact]
        public void ZoomAppearanceAndWindowStateAreKept()
        {
            var window = new ScrumBoard.ViewModel.MainWindow();
            try
            {
                window.TaskZoomLevel = 2;
                window.IsFunnyAppearanceEnabled = true;
                window.WindowState["Width"] = 1024;
                window.WindowState["State"] = 2;
                // SaveConfig stores the zoom and appearance as strings under the keys
                // TaskZoomLevel and FunnyAppearance. The window-state entries are read back as the
                // integers they were set to.
                window.SaveConfig();

                var saved = new InternalConfig();
                Assert.Equal("2", saved.Settings["TaskZoomLevel"]);
                Assert.Equal("True", saved.Settings["FunnyAppearance"]);
                Assert.Equal(1024, saved.WindowState["Width"]);
                Assert.Equal(2, saved.WindowState["State"]);
            }
            finally
            {
                // This resets the shared Configuration.Instance, so later tests in the same
                // process do not see zoom level 2 or the funny appearance.
                Configuration.Instance.IsFunnyAppearanceEnabled = false;
                Configuration.Instance.TaskZoomLevel = 5;
            }
        }
    }
}
