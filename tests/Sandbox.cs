using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace WiFiAPService.Tests
{
    /// <summary>
    /// A machine of the test's own: a copy of the package folder, a registry folder, a temp folder
    /// and the stand-ins' state. The installer runs in it as a process under mono, with stubs/
    /// first on PATH and the answers to its prompts on standard input.
    /// </summary>
    sealed class Sandbox : IDisposable
    {
        static readonly string Root = FindRoot(AppDomain.CurrentDomain.BaseDirectory);

        public readonly string Dir = Path.Combine(Path.GetTempPath(), "wifiap-test-" + Guid.NewGuid().ToString("N"));
        public string Package { get { return Path.Combine(Dir, "pkg"); } }
        public string InstallDir { get { return Path.Combine(Package, "Galnotia Development", "WiFiAPService"); } }
        public string ShortcutDir { get { return Path.Combine(Package, "Programs", "WiFi Access Point Service"); } }
        string RegFile { get { return Path.Combine(Dir, "reg", "LocalMachine", "software", "galnotiadev", "wifiapservice", "values.xml"); } }
        string Services { get { return Path.Combine(Dir, "host", "services"); } }
        public string Output;

        public Sandbox()
        {
            Util.CopyDir(Path.Combine(Root, "package"), Package, false);
            Directory.CreateDirectory(Path.Combine(Dir, "tmp"));
        }

        /// <summary>
        /// Runs the installer and waits for it and any copy of it that it started (those share its
        /// standard output).
        /// </summary>
        public int Run(string input, params string[] args)
        {
            return Start("mono", "WiFiAPServiceInstaller.exe " + string.Join(" ", args), input);
        }

        /// <summary>
        /// Runs a stand-in from stubs/ in the same environment.
        /// </summary>
        public string Host(string program, string args)
        {
            Start(Path.Combine(Root, "stubs", program), args, "");
            return Output;
        }

        int Start(string fileName, string args, string input)
        {
            ProcessStartInfo info = new ProcessStartInfo(fileName, args)
            {
                UseShellExecute = false,
                WorkingDirectory = Package,
                RedirectStandardInput = true,
                RedirectStandardOutput = true
            };
            info.EnvironmentVariables["PATH"] = Path.Combine(Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            info.EnvironmentVariables["TMPDIR"] = Path.Combine(Dir, "tmp");
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "reg");
            info.EnvironmentVariables["WIFIAP_HOST_STATE"] = Path.Combine(Dir, "host");
            using (Process process = Process.Start(info))
            {
                process.StandardInput.Write(input);
                process.StandardInput.Close();
                Output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        /// <summary>
        /// Setup on a fresh machine, answering yes throughout.
        /// </summary>
        public void Setup(params string[] args)
        {
            if (Run("\ny\ny\ny\nHomeNet\nsecret123\ny\ny\n", args) != 0)
            {
                throw new InvalidOperationException(Output);
            }
        }

        public string RegValue(string name)
        {
            if (!File.Exists(RegFile))
            {
                return null;
            }
            return XDocument.Load(RegFile).Root.Elements("value")
                .Where(v => (string)v.Attribute("name") == name).Select(v => v.Value).SingleOrDefault();
        }

        public void WriteConfig(string debugType, string debugValue)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(RegFile));
            File.WriteAllText(RegFile, "<values><value name=\"InstallPath\" type=\"string\">" + InstallDir + "</value>" +
                "<value name=\"Ssid\" type=\"string\">HomeNet</value><value name=\"Key\" type=\"string\">secret123</value>" +
                "<value name=\"Debug\" type=\"" + debugType + "\">" + debugValue + "</value></values>");
        }

        /// <summary>
        /// What sc.exe's stand-in keeps of a service, or null.
        /// </summary>
        public string ServiceSetting(string service, string setting)
        {
            string path = Path.Combine(Services, service, setting);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }

        public string ServiceState(string service)
        {
            return Host("sc.exe", "query " + service);
        }

        /// <summary>
        /// The service starts the network in its OnStart, after sc.exe has returned.
        /// </summary>
        public string WaitForNetwork(string status)
        {
            for (int i = 0; i < 100 && !Host("netsh.exe", "wlan show hostednetwork").Contains(status); i++)
            {
                Thread.Sleep(200);
            }
            return Output;
        }

        public void Dispose()
        {
            // sc.exe's stand-in waits for the service process to end.
            Host("sc.exe", "stop wifiap");
            Directory.Delete(Dir, true);
        }

        static string FindRoot(string dir)
        {
            return File.Exists(Path.Combine(dir, "WiFiAPService.slnx")) ? dir : FindRoot(Path.GetDirectoryName(dir.TrimEnd('/')));
        }
    }
}
