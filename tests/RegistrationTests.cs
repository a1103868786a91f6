/*
 * xUnit tests for Common's registration, trial, email check and log. Before and after each test
 * the registry key is deleted, and AppDataFolder points at a fresh temporary folder that is
 * removed afterwards. The activation tests aim ActivationUrl at a free loopback port, which either
 * hosts the LicenseServer stub or has no listener.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using uMark_Video.Stubs;
using Xunit;

// The tests share Common's static state and the registry key, so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace uMark_Video.Tests
{
    public class RegistrationTests : IDisposable
    {
        private const string RegKey = "Software\\Landaren\\uMark-Video";
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own random folder.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public RegistrationTests()
        {
            // Passing false means a missing key raises no error, so leftovers from an earlier run
            // are cleared without failing on a clean machine.
            Registry.CurrentUser.DeleteSubKeyTree(RegKey, false);
            Directory.CreateDirectory(folder);
            Common.AppDataFolder = folder;
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(RegKey, false);
            Directory.Delete(folder, true);
        }

        /// <summary>
        /// Port 0 lets the system pick an unused port. The listener is stopped so the stub server
        /// can bind it, or so nothing answers there.
        /// </summary>
        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        private static string RegDate()
        {
            return Common.GetRegValue(Registry.CurrentUser, RegKey, "RegDate");
        }

        /// <summary>
        /// Writes the start date as yyyy-MM-dd, the given number of days before today, so trial
        /// days can be tested without waiting.
        /// </summary>
        private static void SetRegDate(int daysAgo)
        {
            using (RegistryKey k = Registry.CurrentUser.CreateSubKey(RegKey))
                k.SetValue("RegDate", DateTime.Today.AddDays(-daysAgo).ToString("yyyy-MM-dd"));
        }

        [Fact]
        public void RegisteringStartsTheTrialAndRegisteringAgainKeepsItsDate()
        {
            int port = FreePort();
            Common.ActivationUrl = "http://localhost:" + port + "/Activate.aspx";
            using (new LicenseServer("http://localhost:" + port + "/"))
            {
                Assert.Equal(1, Common.ActivateEmail("user@example.com"));
                Common.LoadRegistration();
                Assert.True(Common.IsActivated);
                Assert.Equal("user@example.com", Common.RegisteredEmail);
                Assert.Equal(Common.Mode.Pro, Common.ProgramMode);
                Assert.Equal(1, Common.TrialDay);

                // Moving the date three days back means a rewritten date would show up as today's
                // date and fail the equality check.
                SetRegDate(3);
                string first = RegDate();
                Assert.NotEqual(100, Common.ActivateEmail("user@example.com"));
                Assert.Equal(first, RegDate());
            }
        }

        [Fact]
        public void TheTrialIsProUpToDayFifteenAndFreeFromDaySixteen()
        {
            // Fourteen days back gives day 15, so the day count starts at 1. Fifteen days back
            // gives day 16, the first Free day.
            SetRegDate(14);
            Common.LoadRegistration();
            Assert.Equal(15, Common.TrialDay);
            Assert.Equal(Common.Mode.Pro, Common.ProgramMode);

            SetRegDate(15);
            Common.LoadRegistration();
            Assert.Equal(16, Common.TrialDay);
            Assert.Equal(Common.Mode.Free, Common.ProgramMode);
        }

        [Fact]
        public void WithNoServerActivationReturnsZeroAndStoresNothing()
        {
            Common.ActivationUrl = "http://localhost:" + FreePort() + "/Activate.aspx";
            Assert.Equal(0, Common.ActivateEmail("user@example.com"));
            // A value that was never written reads back as an empty string.
            Assert.Equal("", Common.GetRegValue(Registry.CurrentUser, RegKey, "Email"));
            Assert.Equal("", RegDate());
        }

        [Fact]
        public void IsValidEmailAcceptsOnlyNameAtDomainDotTld()
        {
            Assert.True(Common.IsValidEmail("user@example.com"));
            Assert.True(Common.IsValidEmail("first.last@mail.example.co.uk"));
            Assert.False(Common.IsValidEmail("user@example"));
            Assert.False(Common.IsValidEmail("user.example.com"));
            Assert.False(Common.IsValidEmail("us er@example.com"));
            Assert.False(Common.IsValidEmail(""));
        }

        [Fact]
        public void WriteLogAppends()
        {
            Common.WriteLog("first");
            Common.WriteLog("second");
            // The log is Log.txt in AppDataFolder. Only the end of each line, a space and then the
            // message, is checked.
            string[] lines = File.ReadAllLines(Path.Combine(folder, "Log.txt"));
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(" first", lines[0]);
            Assert.EndsWith(" second", lines[1]);
        }
    }
}
