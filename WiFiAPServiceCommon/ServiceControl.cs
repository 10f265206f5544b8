using System;
using System.Text.RegularExpressions;

namespace WiFiAPService
{
    /// <summary>
    /// Controls Windows services through the service controller's own client, sc.exe. A call
    /// that fails returns false or null and leaves sc.exe's message in LastError.
    /// </summary>
    public class ServiceControl
    {
        private const int ERROR_SERVICE_DOES_NOT_EXIST = 1060;

        public enum ServiceType
        {
            OWN_PROCESS = 0x10
        }

        public enum ServiceStartType
        {
            AUTO_START = 2,
            DEMAND_START = 3
        }

        public enum ServiceErrorControl
        {
            NORMAL = 1
        }

        public enum ServiceState
        {
            START_PENDING = 2,
            RUNNING = 4
        }

        public string LastError
        {
            get;
            private set;
        }

        /// <summary>
        /// False when no such service is installed; any other failure throws.
        /// </summary>
        public bool ServiceExists(string name)
        {
            CommandReturn commandReturn = RunSc("query " + name);
            if (commandReturn.exitCode == 0)
            {
                return true;
            }
            if (ErrorCode(commandReturn) == ERROR_SERVICE_DOES_NOT_EXIST)
            {
                return false;
            }
            throw new InvalidOperationException(LastError);
        }

        public bool CreateService(string name, string displayName, ServiceType serviceType, ServiceStartType startType,
            ServiceErrorControl errorControl, string binaryPath, string[] dependencies, string serviceStartName, string password)
        {
            string arguments = "create " + name + " binPath= " + Quote(binaryPath) + " DisplayName= " + Quote(displayName) +
                " type= " + ScWord(serviceType) + " start= " + ScWord(startType) + " error= " + ScWord(errorControl);
            if (dependencies != null && dependencies.Length > 0)
            {
                arguments += " depend= " + Quote(string.Join("/", dependencies));
            }
            if (serviceStartName != null)
            {
                arguments += " obj= " + Quote(serviceStartName);
            }
            if (password != null)
            {
                arguments += " password= " + Quote(password);
            }
            return RunSc(arguments).exitCode == 0;
        }

        public bool StartService(string name)
        {
            return RunSc("start " + name).exitCode == 0;
        }

        public bool StopService(string name)
        {
            return RunSc("stop " + name).exitCode == 0;
        }

        public bool DeleteService(string name)
        {
            return RunSc("delete " + name).exitCode == 0;
        }

        /// <summary>
        /// Reads N from the "STATE : N NAME" line of sc.exe query; null when the query fails.
        /// </summary>
        public ServiceState? GetServiceState(string name)
        {
            CommandReturn commandReturn = RunSc("query " + name);
            if (commandReturn.exitCode != 0)
            {
                return null;
            }
            Match match = Regex.Match(commandReturn.output, @"STATE\s*:\s*(\d+)");
            if (!match.Success)
            {
                LastError = "sc.exe query gave no state:\n" + commandReturn.output;
                return null;
            }
            return (ServiceState)int.Parse(match.Groups[1].Value);
        }

        /// <summary>
        /// Runs sc.exe and, on failure, keeps its message (or why it could not run) in LastError.
        /// </summary>
        private CommandReturn RunSc(string arguments)
        {
            CommandReturn commandReturn = Util.RunCommand("sc.exe", arguments);
            if (commandReturn.ex != null)
            {
                LastError = "Could not run sc.exe: " + commandReturn.ex.Message;
            }
            else if (commandReturn.exitCode != 0)
            {
                LastError = commandReturn.output.Trim();
            }
            return commandReturn;
        }

        /// <summary>
        /// The code of a "[SC] call FAILED code:" line, or 0 when there is none.
        /// </summary>
        private static int ErrorCode(CommandReturn commandReturn)
        {
            Match match = Regex.Match(commandReturn.output ?? "", @"FAILED (\d+):");
            return match.Success ? int.Parse(match.Groups[1].Value) : 0;
        }

        /// <summary>
        /// sc.exe names each option by the first word of the member: OWN_PROCESS is "own",
        /// AUTO_START "auto", NORMAL "normal".
        /// </summary>
        private static string ScWord(Enum value)
        {
            return value.ToString().Split('_')[0].ToLower();
        }

        private static string Quote(string value)
        {
            return "\"" + value + "\"";
        }
    }
}
