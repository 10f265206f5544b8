using System;
using System.ServiceProcess;

namespace WiFiAPService
{
    /// <summary>
    /// The "wifiap" service: started, it brings the hosted network up with the SSID and key that
    /// setup stored; stopped, it takes the network down. With Debug stored it writes what it does
    /// to the event log.
    /// </summary>
    class Service : ServiceBase
    {
        private RegConfig config = new RegConfig();

        public Service()
        {
            ServiceName = "wifiap";
            AutoLog = false;
        }

        public static void Main()
        {
            ServiceBase.Run(new Service());
        }

        protected override void OnStart(string[] args)
        {
            if (!Util.ReadReg(config))
            {
                throw new InvalidConfigurationException("No configuration is stored.  Run setup first.");
            }
            RunNetsh("wlan set hostednetwork mode=allow ssid=" + Quote(config.Ssid) + " key=" + Quote(config.Key));
            RunNetsh("wlan start hostednetwork");
        }

        protected override void OnStop()
        {
            RunNetsh("wlan stop hostednetwork");
        }

        /// <summary>
        /// Throws when netsh.exe cannot be run or refuses the command, so a failed start is
        /// reported as one.
        /// </summary>
        private void RunNetsh(string arguments)
        {
            CommandReturn commandReturn = Util.RunCommand("netsh.exe", arguments);
            if (config.Debug)
            {
                EventLog.WriteEntry(string.Format("netsh.exe {0}\nExit code: {1}\nOutput:\n{2}",
                    arguments, commandReturn.exitCode, commandReturn.output));
            }
            if (commandReturn.ex != null)
            {
                throw commandReturn.ex;
            }
            if (commandReturn.exitCode != 0)
            {
                throw new InvalidOperationException("netsh.exe " + arguments + " failed:\n" + commandReturn.output);
            }
        }

        /// <summary>
        /// Quotes a value for netsh.exe as the installer does, escaping inner quotes.
        /// </summary>
        private static string Quote(string value)
        {
            return "\"" + (value ?? "").Replace("\"", "\\\"") + "\"";
        }
    }
}
