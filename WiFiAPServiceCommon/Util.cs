using System;
using System.Diagnostics;
using System.IO;
using IWshRuntimeLibrary;
using Microsoft.Win32;

namespace WiFiAPService
{
    /// <summary>
    /// Registry, process, file and shortcut helpers shared by the installer and the service.
    /// </summary>
    public static class Util
    {
        private const string REG_KEY = @"Software\GalnotiaDev\WiFiAPService";

        /// <summary>
        /// Set by UpdateReg when it fails.
        /// </summary>
        public static string LastError
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns false when no configuration is stored. A key whose values are of the wrong kind,
        /// or that has no install path, throws InvalidConfigurationException.
        /// </summary>
        public static bool ReadReg(RegConfig config)
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REG_KEY))
            {
                if (key == null)
                {
                    return false;
                }

                try
                {
                    config.InstallPath = (string)key.GetValue("InstallPath");
                    config.Ssid = (string)key.GetValue("Ssid");
                    config.Key = (string)key.GetValue("Key");
                    config.Debug = (int)key.GetValue("Debug", 0) != 0;
                }
                catch (InvalidCastException e)
                {
                    throw new InvalidConfigurationException("A configuration value in HKLM\\" + REG_KEY + " has the wrong type.", e);
                }

                if (config.InstallPath == null)
                {
                    throw new InvalidConfigurationException("HKLM\\" + REG_KEY + " holds no InstallPath.");
                }
            }
            return true;
        }

        /// <summary>
        /// Writes every value of the configuration, an unset SSID or key as an empty string.
        /// </summary>
        public static bool UpdateReg(RegConfig config)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(REG_KEY))
                {
                    key.SetValue("InstallPath", config.InstallPath ?? "", RegistryValueKind.String);
                    key.SetValue("Ssid", config.Ssid ?? "", RegistryValueKind.String);
                    key.SetValue("Key", config.Key ?? "", RegistryValueKind.String);
                    key.SetValue("Debug", config.Debug ? 1 : 0, RegistryValueKind.DWord);
                }
                return true;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return false;
            }
        }

        /// <summary>
        /// Runs the program, waits for it and captures its standard output. When the program
        /// cannot be started, ex holds the reason and exitCode is -1.
        /// </summary>
        public static CommandReturn RunCommand(string fileName, string arguments)
        {
            CommandReturn commandReturn = new CommandReturn();
            try
            {
                using (Process process = new Process())
                {
                    process.StartInfo.FileName = fileName;
                    process.StartInfo.Arguments = arguments;
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.Start();
                    commandReturn.output = process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    commandReturn.exitCode = process.ExitCode;
                }
            }
            catch (Exception e)
            {
                commandReturn.exitCode = -1;
                commandReturn.ex = e;
            }
            return commandReturn;
        }

        /// <summary>
        /// Copies a folder with everything below it, overwriting files that exist.
        /// </summary>
        public static void CopyDir(string source, string destination, bool print)
        {
            Directory.CreateDirectory(destination);
            foreach (string file in Directory.GetFiles(source))
            {
                string destFile = Path.Combine(destination, Path.GetFileName(file));
                if (print)
                {
                    Console.WriteLine("Copying {0}...", destFile);
                }
                File.Copy(file, destFile, true);
            }
            foreach (string dir in Directory.GetDirectories(source))
            {
                CopyDir(dir, Path.Combine(destination, Path.GetFileName(dir)), print);
            }
        }

        public static void CreateShortcut(string shortcutPath, string targetPath, string workingDirectory)
        {
            WshShell shell = new WshShell();
            IWshShortcut shortcut = (IWshShortcut)shell.CreateShortcut(shortcutPath);
            shortcut.TargetPath = targetPath;
            shortcut.WorkingDirectory = workingDirectory;
            shortcut.Save();
        }
    }
}
