using System.IO;
using Xunit;

namespace WiFiAPService.Tests
{
    public class InstallerTests
    {
        [Fact]
        public void InstallState_ConvertsToAndFromIntAndString()
        {
            // 0x1 | 0x20 is 33, so the flags are expected to map to exactly these two properties
            // and the string form to the decimal value.
            InstallState state = 0x1 | 0x20;
            Assert.True(state.ServicePresent && state.RollbackReg);
            Assert.False(state.BinariesPresent || state.RollbackBins);
            Assert.Equal("33", (string)state);
            // Ten single bits, 0x1 through 0x200, each must survive a round trip through
            // InstallState unchanged.
            for (int bit = 1; bit <= 0x200; bit <<= 1)
            {
                Assert.Equal(bit, (int)(InstallState)bit);
            }
            // -1 has every bit set; the expected 0x3FF shows that only the ten known bits are
            // kept.
            Assert.Equal(0x3FF, (int)(InstallState)(-1));
        }

        /// <summary>
        /// Each bad command line must print the usage text and exit 1; the second case expects the
        /// unknown argument echoed in lower case.
        /// </summary>
        [Theory]
        [InlineData("--help", "Usage: WiFiAPServiceInstaller.exe")]
        [InlineData("--Bogus", "ERROR: Unrecognized argument: --bogus")]
        [InlineData("--start --uninstall", "ERROR: Too many arguments")]
        public void BadArguments_PrintHelpAndExit1(string args, string message)
        {
            using (Sandbox sandbox = new Sandbox())
            {
                Assert.Equal(1, sandbox.Run("", args));
                Assert.Contains(message, sandbox.Output);
                Assert.Contains("--no-debug     Disables debug mode", sandbox.Output);
            }
        }

        [Fact]
        public void NoDebug_TurnsDebugOffInStoredConfiguration()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                // Stores a complete configuration with Debug as an int of 1, so --no-debug has a
                // valid key to rewrite.
                sandbox.WriteConfig("int", "1");
                Assert.Equal(0, sandbox.Run("", "--no-debug"));
                Assert.Equal("0", sandbox.RegValue("Debug"));
                // The SSID is checked so that rewriting Debug is shown to leave the other values
                // as they were.
                Assert.Equal("HomeNet", sandbox.RegValue("Ssid"));
            }
        }

        [Theory]
        [InlineData(null, "No configuration detected.  Is the tool installed?")]
        [InlineData("string", "A configuration is present but appears to be corrupt.")]
        public void NoDebug_WithoutValidConfiguration_Exits1(string debugType, string message)
        {
            using (Sandbox sandbox = new Sandbox())
            {
                // A null type writes no configuration at all; "string" stores Debug as text, which
                // makes Util.ReadReg's int cast fail.
                if (debugType != null)
                {
                    sandbox.WriteConfig(debugType, "yes");
                }
                Assert.Equal(1, sandbox.Run("", "--no-debug"));
                Assert.Contains(message, sandbox.Output);
            }
        }

        [Fact]
        public void Setup_WithDebug_InstallsConfiguresAndStartsEverything()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.Setup("--debug");
                // The install path is expected to be relative, because the installer runs with the
                // package folder as its working directory.
                Assert.Equal(Path.Combine("Galnotia Development", "WiFiAPService"), sandbox.RegValue("InstallPath"));
                Assert.Equal("HomeNet", sandbox.RegValue("Ssid"));
                Assert.Equal("secret123", sandbox.RegValue("Key"));
                Assert.Equal("1", sandbox.RegValue("Debug"));
                Assert.True(File.Exists(Path.Combine(sandbox.InstallDir, "Uninstall.bat")));
                Assert.True(File.Exists(Path.Combine(sandbox.InstallDir, "Documentation", "ReadMe.htm")));
                Assert.Contains("TargetPath=" + Path.Combine("Galnotia Development", "WiFiAPService", "Setup.bat"),
                    File.ReadAllText(Path.Combine(sandbox.ShortcutDir, "Setup.lnk")));
                Assert.Contains("RUNNING", sandbox.ServiceState("Wlansvc"));
                Assert.Contains("RUNNING", sandbox.ServiceState("SharedAccess"));
                Assert.Equal("auto", sandbox.ServiceSetting("wifiap", "start"));
                // Util's sc.exe wrapper joins dependencies with "/", and start= comes from the
                // first word of AUTO_START.
                Assert.Equal("Wlansvc/SharedAccess", sandbox.ServiceSetting("wifiap", "depend"));
                Assert.Contains("RUNNING", sandbox.ServiceState("wifiap"));
                // The network is started by the service's OnStart after sc.exe has already
                // returned, so the test polls for it.
                string network = sandbox.WaitForNetwork("Started");
                Assert.Contains("Allowed", network);
                Assert.Contains("\"HomeNet\"", network);
                Assert.Contains("Started", network);
            }
        }

        [Fact]
        public void Install_NoAutoBridged_DemandStartWithoutIcs()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                // In bridged mode there is one fewer "y", since no Internet Connection Sharing
                // prompt is expected.
                Assert.Equal(0, sandbox.Run("\ny\ny\nHomeNet\nsecret123\ny\ny\n", "--install", "--no-auto", "--bridged"));
                Assert.DoesNotContain("Internet Connection Sharing service", sandbox.Output);
                Assert.Equal("demand", sandbox.ServiceSetting("wifiap", "start"));
                Assert.Equal("Wlansvc", sandbox.ServiceSetting("wifiap", "depend"));
                Assert.Contains("STOPPED", sandbox.ServiceState("SharedAccess"));
            }
        }

        [Fact]
        public void Setup_AgainOverInstall_KeepsSettingsAndRestartsService()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.Setup();
                sandbox.WaitForNetwork("Started");
                // Blank answers take the bracketed defaults, so the stored SSID and key are
                // expected unchanged.
                Assert.Equal(0, sandbox.Run("\n\ny\n"));
                Assert.Contains("Enter network name or SSID for new network [HomeNet]:", sandbox.Output);
                // An existing install must not copy the binaries again.
                Assert.DoesNotContain("Copying", sandbox.Output);
                Assert.Contains("DONE. The WiFi Access Point service stopped successfully.", sandbox.Output);
                Assert.Contains("DONE. The WiFi Acess Point service started successfully.", sandbox.Output);
                Assert.Equal("HomeNet", sandbox.RegValue("Ssid"));
                Assert.Equal("secret123", sandbox.RegValue("Key"));
                Assert.Contains("Started", sandbox.WaitForNetwork("Started"));
            }
        }

        /// <summary>
        /// The second case supplies too few answers, so input runs out before the SSID and setup
        /// rolls back.
        /// </summary>
        [Theory]
        [InlineData(null, "\ny\ny\ny\nHomeNet\nshort\n", "The key must be 8 to 63 characters long.")]
        [InlineData(null, "\ny\ny\ny\n", "Starting Rollback...")]
        [InlineData("SharedAccess", "\ny\ny\n", "[SC] OpenService FAILED 1060:")]
        public void Setup_Failure_RollsBackWhatItDid(string missingService, string input, string message)
        {
            using (Sandbox sandbox = new Sandbox())
            {
                if (missingService != null)
                {
                    sandbox.Host("sc.exe", "delete " + missingService);
                }
                Assert.Equal(1, sandbox.Run(input));
                Assert.Contains(message, sandbox.Output);
                // Every failing case must undo the registry key, the copied program folder and the
                // shortcut folder.
                Assert.Contains("Registry entries removed.", sandbox.Output);
                Assert.Null(sandbox.RegValue("InstallPath"));
                Assert.False(Directory.Exists(Path.Combine(sandbox.Package, "Galnotia Development")));
                Assert.False(Directory.Exists(sandbox.ShortcutDir));
            }
        }

        [Fact]
        public void StopThenStart_ServiceAndNetworkFollow()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.Setup();
                sandbox.WaitForNetwork("Started");
                // "\n" answers the installer's single prompt for --stop and --start.
                Assert.Equal(0, sandbox.Run("\n", "--stop"));
                Assert.Contains("STOPPED", sandbox.ServiceState("wifiap"));
                Assert.Contains("Not started", sandbox.WaitForNetwork("Not started"));
                Assert.Equal(0, sandbox.Run("\n", "--start"));
                Assert.Contains("RUNNING", sandbox.ServiceState("wifiap"));
                Assert.Contains("Started", sandbox.WaitForNetwork(": Started"));
            }
        }

        [Theory]
        [InlineData("--start", "1060:")]
        [InlineData("--stop", "1060:")]
        public void StartStop_WithoutService_ReportScError(string operation, string code)
        {
            using (Sandbox sandbox = new Sandbox())
            {
                // A fresh sandbox has no wifiap service, so sc.exe reports 1060, the code
                // ServiceControl treats as a missing service.
                Assert.Equal(1, sandbox.Run("\n", operation));
                Assert.Contains(code, sandbox.Output);
            }
        }

        [Fact]
        public void Uninstall_AfterSetup_RemovesEverything()
        {
            using (Sandbox sandbox = new Sandbox())
            {
                sandbox.Setup();
                sandbox.WaitForNetwork("Started");
                Assert.Equal(0, sandbox.Run("\n", "--uninstall"));
                Assert.Contains("Uninstall completed.", sandbox.Output);
                // After uninstall, querying wifiap fails with 1060 because the service has been
                // deleted.
                Assert.Contains("1060:", sandbox.ServiceState("wifiap"));
                // Uninstall is expected to leave the hosted network disallowed, not merely
                // stopped.
                Assert.Contains("Disallowed", sandbox.WaitForNetwork("Disallowed"));
                Assert.False(Directory.Exists(Path.Combine(sandbox.Package, "Galnotia Development")));
                Assert.False(Directory.Exists(sandbox.ShortcutDir));
                Assert.Null(sandbox.RegValue("InstallPath"));
            }
        }
    }
}
