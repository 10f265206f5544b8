/*
 * Runs a console installer for a Windows service that provides a hosted Wi-Fi network. It parses
 * the flags and then sets up, uninstalls, starts or stops the service, or clears the service's
 * debug setting. Setup reads the registry configuration and probes the system into a shared
 * InstallState. It then copies files, writes the registry, can create shortcuts, starts the
 * required system services, configures the hosted network through netsh.exe and registers the
 * service. Each finished step sets a Rollback flag, and Exit undoes the flagged steps by calling
 * Main again with --uninstall. An uninstall started by the user first relaunches a copy of itself
 * from the temp folder, then undoes the flagged steps in a fixed order.
 */
using System;
using System.IO;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;
using System.Threading;

namespace WiFiAPService 
{
    /// <summary>
    /// All state lives in static fields, so Main, its recursive calls and Exit all see the same
    /// flags and the same InstallState.
    /// </summary>
    class Installer 
    {
        /// <summary>
        /// These files make up an install, named relative to both the source folder and the install
        /// path. CheckEnv requires each one, InstallBinaries copies each one, UninstallBinaries
        /// deletes each one, and CreateShortcuts links all of them except the service executable
        /// and the library.
        /// </summary>
        static string[] serviceFiles = {"WiFiAPService.exe", "WiFiAPServiceInstaller.exe", 
                                        "WiFiAPServiceCommon.dll", "Setup.bat", 
                                        "Start Service.bat", "Stop Service.bat", 
                                        "Uninstall.bat", "LICENSE.txt" };

        /// <summary>
        /// Holds the message of the latest failure in the service helpers. Each failure overwrites
        /// it, and only the Internet Connection Sharing check prints it.
        /// </summary>
        static string lastError = null;
        /// <summary>
        /// Set by --debug. It adds diagnostic console output and is saved into the registry
        /// configuration during setup.
        /// </summary>
        static bool debugEnabled = false;
        /// <summary>
        /// Setup sets this before any step. An uninstall that Exit runs as a rollback then skips
        /// the temp-folder relaunch and the final key prompt, and works in this process on the
        /// current installState.
        /// </summary>
        static bool rollingBack = false;
        /// <summary>
        /// Set by --no-auto, so a newly created service is demand-start rather than auto-start.
        /// </summary>
        static bool noAuto = false;
        /// <summary>
        /// Set by --bridged, which drops the Internet Connection Sharing check and that service
        /// dependency.
        /// </summary>
        static bool bridgeMode = false;

        /// <summary>
        /// One service-control helper, shared by every query and change to a service.
        /// </summary>
        static ServiceControl sc = new ServiceControl();
        /// <summary>
        /// Shared by setup, the uninstall branch and Exit. It stays null until CheckEnv fills it or
        /// --state supplies it, and the uninstall branch reads null as a cue to probe the system
        /// itself.
        /// </summary>
        static InstallState installState = null;

        /// <summary>
        /// Sentinel placed in validChoices so that Prompt accepts any typed text and returns it in
        /// its original case.
        /// </summary>
        private const string CHOICE_STRING = "\0";
        /// <summary>
        /// Prompt returns this when Console.ReadLine yields null, meaning input has ended. Callers
        /// compare against it and leave through Exit(1), which rolls back the flagged steps.
        /// </summary>
        private const string CHOICE_ABORT = "\0\0";

        /// <summary>
        /// Setup main method
        /// 
        /// <para>
        /// Valid Option/Parameter combinations: <br/>
        /// <list type="table">
        /// 
        ///     <listheader>
        ///         <term><i>Operation</i></term>
        ///         <description><i>Parameter Combination</i></description>
        ///     </listheader>
        ///     
        ///     <item>
        ///         <term>Install:</term>
        ///         <description>--setup [--debug]</description>
        ///     </item>
        ///     
        ///     <item>
        ///         <term>Uninstall:</term>
        ///         <description>--uninstall [--debug]</description>
        ///     </item>
        ///     
        ///     <item>
        ///         <term>Disable debugging:</term>
        ///         <description>--no-debug</description>
        ///     </item>
        ///     
        ///     <item>
        ///         <term>Start Service:</term>
        ///         <description>--start</description>
        ///     </item>
        ///     
        ///     <item>
        ///         <term>Stop Service:</term>
        ///         <description>--stop</description>
        ///     </item>
        ///     
        /// </list>
        /// </para>
        /// </summary>
        /// <param name="args">Command line argument list</param>
        public static int Main(string[] args)
        {
            // Holds the single operation flag. Modifier flags may appear in any order around it.
            string option = null;

            foreach (String s in args) 
            {
                // Flags are lowercased before matching, so --SETUP and --setup are the same.
                // Recursive calls and the temp relaunch are still given the original args.
                String arg = s.ToLower();
                if (arg.Equals("--debug"))
                {
                    debugEnabled = true;
                }
                else if (arg.StartsWith("--state="))
                {
                    // Everything after the first '=' must parse as an integer, otherwise int.Parse
                    // throws. The uninstall branch passes the value on when it relaunches itself
                    // from the temp folder.
                    int state = int.Parse(arg.Split('=')[1]);
                    installState = (InstallState)state;
                }
                else if (arg.Equals("--no-auto"))
                {
                    noAuto = true;
                }
                else if (arg.Equals("--bridged"))
                {
                    bridgeMode = true;
                }
                else if (arg.Equals("--setup") || arg.Equals("--install") || arg.Equals("--start") || 
                    arg.Equals("--stop") || arg.Equals("--uninstall") || arg.Equals("--no-debug"))
                {
                    // Only one operation may be given. For example, --setup --start prints help
                    // and returns 1.
                    if (option != null)
                    {
                        Console.Write("\nERROR: Too many arguments\n");
                        PrintHelp();
                        return 1;
                    }
                    option = arg;
                }
                else if (arg.Equals("/h") || arg.Equals("-h") ||
                        arg.Equals("--help") || arg.Equals("/?") || arg.Equals("-?"))
                {
                    // PrintHelp waits for a key, and Main then returns 1 without doing anything.
                    PrintHelp();
                    return 1;
                }
                else
                {
                    Console.Write("\nERROR: Unrecognized argument: " + arg + "\n");
                    PrintHelp();
                    return 1;
                }
            }

            // No operation flag means setup. The args are copied with --setup appended and Main
            // runs again, parsing the modifiers a second time. For example, no args become
            // --setup, and --debug becomes --debug --setup.
            if (option == null)
            {
                string[] newArgs = new String[args.Length + 1];
                for (int i = 0; i < args.Length; i++)
                {
                    newArgs[i] = args[i];
                }
                newArgs[newArgs.Length-1] = "--setup";
                return Main(newArgs);
            }
            
            if (option.Equals("--setup") || option.Equals("--install"))
            {
                // Util.ReadReg fills this when a configuration exists. Later prompts offer its
                // values as defaults, and Util.UpdateReg writes the answers back.
                RegConfig config = new RegConfig();

                // With Abort attached, Ctrl+C is cancelled instead of ending the process between
                // install steps.
                Console.CancelKeyPress += Abort;
                rollingBack = true;

                Console.WriteLine("\nChecking for existing install...");
                try
                {
                    // A false result from ReadReg means there is no configuration, so CheckEnv
                    // only probes the service. A configuration that exists but fails validation
                    // throws instead and is handled in the catch below.
                    if (!Util.ReadReg(config))
                    {
                        if (debugEnabled)
                        {
                            Console.WriteLine("\nNo existing configuration detected.");
                        }
                        installState = CheckEnv(null);
                    }
                    else
                    {
                        installState = CheckEnv(config);
                    }
                }
                catch (InvalidConfigurationException ex)
                {
                    Console.WriteLine("\nWARNING: An existing configuration was detected but is invalid.  Generating new configuration.");
                    if (debugEnabled)
                    {
                        Console.WriteLine(ex.ToString());
                    }

                    // The system is probed as if there were no configuration. RegInvalid then
                    // forces the file-install block below to rewrite the registry.
                    installState = CheckEnv(null);
                    if (installState != null)
                    {
                        installState.RegInvalid = true;
                    }
                }

                // CheckEnv returns null only when a probe throws. installState is then still null,
                // so Exit has nothing to roll back.
                if (installState == null) 
                {
                    Console.WriteLine("\nERROR could not determine install state.");
                    return Exit(1);
                }

                if (installState.BinariesInvalid)
                {
                    Console.WriteLine("An install is present, but seems to be corrupted.  Reinstalling...\n");
                }

                // Files and registry are written when the files are corrupt or missing, or the
                // registry was invalid. An intact earlier install skips straight to the service
                // checks and keeps its install path.
                if (installState.BinariesInvalid || installState.RegInvalid || !installState.BinariesPresent)
                {

                    string programFilesDir;
                    // An install path from the existing configuration is offered as the default.
                    // Otherwise a fixed folder under the 32-bit Program Files folder is offered.
                    if (config.InstallPath != null && !config.InstallPath.Equals(""))
                    {
                        programFilesDir = config.InstallPath;
                    }
                    else
                    {
                        programFilesDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86), "Galnotia Development", "WiFiAPService");
                    }
                    // CHOICE_STRING accepts any typed path. ENTER returns programFilesDir, which
                    // is also the {0} shown in brackets on the prompt line.
                    config.InstallPath = Prompt("Please choose a location to install the configuration utility and service executables to.  Press ENTER to use the default location shown in brackets.", 
                            "Install Path [{0}]: ", new String[] { CHOICE_STRING }, programFilesDir, false, true, programFilesDir);

                    if (config.InstallPath == CHOICE_ABORT)
                    {
                        return Exit(1);
                    }

                    if (debugEnabled)
                    {
                        Console.WriteLine("Updating Regsitry...\n");
                    }
                    // The registry is written before the files are copied. The install path is
                    // then stored even if copying fails, and the rollback reads it back from the
                    // registry to find the folder to clean.
                    if (!Util.UpdateReg(config))
                    {
                        Console.WriteLine("ERROR: The was a problem writing configuration to the registy.\nDetails:\n" + Util.LastError);
                        return Exit(1);
                    }
                    
                    // Each Rollback flag is set only after its step has succeeded, except the
                    // binaries, which a failed copy may have left partway. A failure then undoes
                    // only those steps, for example the registry but not yet the shortcuts.
                    installState.RegPresent = true;
                    installState.RollbackReg = true;

                    if (!InstallBinaries(config.InstallPath))
                    {
                        // If the folder was never created, nothing is marked for removal. If it
                        // exists, rollback deletes whichever listed files reached it and any empty
                        // folders above it.
                        installState.RollbackBins = Directory.Exists(config.InstallPath);
                        return Exit(1);
                    }
                    
                    installState.BinariesPresent = true;
                    installState.RollbackBins = true;
                    
                    // ENTER selects y, the default. The screen is cleared after the answer.
                    string choice = Prompt(null, "Would you like to create start menu shortcuts for controlling and configuring the network? [Y/n]: ",
                            new String[] { "y", "n" }, "y", false, true);

                    if (choice == CHOICE_ABORT) 
                    {
                        return Exit(1);
                    }
                    
                    if (choice.Equals("y")) 
                    {
                        // The result of CreateShortcuts is not checked. The flag below is set even
                        // after a partial failure, and rollback then removes whatever shortcut
                        // folder exists.
                        CreateShortcuts(config.InstallPath);
                        installState.RollbackShortcuts = true;
                    }
                    
                }
                
                if (debugEnabled)
                {
                    Console.WriteLine("Checking that requred services are in their correct states...\n");
                }
                
                // Only FALSE and ERROR are handled, because a running WLAN AutoConfig service
                // needs no action. If the user declines to start it, setup carries on anyway.
                switch (ServiceRunning("Wlansvc", "WLAN AutoConfig", debugEnabled))
                {
                    case Ternary.FALSE:
                        string choice = Prompt(null, "The WLAN AutoConfig service is not running, would you like to start it now? [Y/n]: ",
                                new String[] { "y", "n" }, "y", false, false);

                        if (choice == CHOICE_ABORT)
                        {
                            return Exit(1);
                        }

                        if (choice.Equals("y"))
                        {
                            
                            if (!StartService("Wlansvc", "WLAN AutoConfig", true)) 
                            {
                                return Exit(1);
                            }
                        }
                        break;

                    case Ternary.ERROR:
                        return Exit(1);
                }

                // In bridged mode Internet Connection Sharing is neither checked nor made a
                // dependency of the service.
                if (!bridgeMode)
                {
                    // Same handling as the WLAN check. Here ERROR also prints the lastError left
                    // by ServiceRunning before exiting.
                    switch (ServiceRunning("SharedAccess", "Internet Connection Sharing", debugEnabled))
                    {
                        case Ternary.FALSE:
                            string choice = Prompt(null, "The Internet Connection Sharing service is not running, would you like to start it now? [Y/n]: ",
                                       new String[] { "y", "n" }, "y", false, false);

                            if (choice == CHOICE_ABORT)
                            {
                                return Exit(1);
                            }

                            if (choice.Equals("y"))
                            {

                                if (!StartService("SharedAccess", "Internet Connection Sharing", true))
                                {
                                    return Exit(1);
                                }
                            }
                            break;

                        case Ternary.ERROR:
                            Console.WriteLine(lastError);
                            return Exit(1);

                        default:
                            break;
                    }
                }

                // An existing access-point service is stopped before the network settings change.
                // At the end of setup it reads as not running, and the user is offered a restart
                // there.
                if (installState.ServicePresent)
                {
                    if (ServiceRunning("wifiap", "WiFi Acess Point", debugEnabled) == Ternary.TRUE)
                    {
                        if (!StopService("wifiap", "WiFi Access Point", true))
                        {
                            return Exit(1);
                        }
                    }
                }

                string ssid;
                // An empty stored value counts as none. With a stored SSID such as Home, the
                // prompt ends in [Home] and ENTER keeps Home. With none stored, defaultChoice is
                // null, so ENTER reaches the CHOICE_STRING branch of Prompt and returns an empty
                // string.
                if (config.Ssid != null && !config.Ssid.Equals(""))
                {
                    ssid = config.Ssid;
                }
                else
                {
                    ssid = null;
                }
                config.Ssid = Prompt(null, "Enter network name or SSID for new network{0}: ", new String[] { CHOICE_STRING }, ssid,
                    false, false, ssid != null ? " [" + ssid + "]" : "");
                
                if (config.Ssid == CHOICE_ABORT)
                {
                    return Exit(1);
                }

                string key;
                if (config.Key != null && !config.Key.Equals(""))
                {
                    key = config.Key;
                }
                else
                {
                    key = null;
                }

                // Defaults work as for the SSID: ENTER keeps the stored password, or gives an
                // empty string when none is stored.
                config.Key = Prompt(null, "Enter network password{0}: ", new String[] { CHOICE_STRING }, key,
                    false, false, key != null ? " [" + key + "]" : "");

                if (config.Key == CHOICE_ABORT)
                {
                    return Exit(1);
                }

                // The answers and the debug setting go to the registry before netsh is run, so the
                // service later reads the same values the network was set up with.
                config.Debug = debugEnabled;
                Util.UpdateReg(config);

                Console.WriteLine("\nConfiguring network...\n");
                // InstallHostedNetwork prints its own error. A failure leads to Exit(1), which
                // rolls back every step flagged so far, including the registry and the copied
                // files.
                if (InstallHostedNetwork(config))
                {
                    installState.RollbackNetConfig = true;
                }
                else
                {
                    return Exit(1);
                }
                
                // Creation is offered only when CheckEnv found no service. An existing service
                // keeps its start type and dependencies, so --no-auto and --bridged do not affect
                // it.
                if (!installState.ServicePresent)
                {

                    string choice = Prompt(null, "The WiFi Acess Point service is not installed, would you like to install it now? [Y/n]: ",
                            new String[] { "y", "n" }, "y", false, true);

                    if (choice == CHOICE_ABORT)
                    {
                        return Exit(1);
                    }

                    if (choice.Equals("y"))
                    {

                        // The service runs the executable at the install path. The files are there
                        // either because they were just copied or because CheckEnv found every
                        // listed file in place.
                        string binPath = Path.Combine(config.InstallPath, "WiFiAPService.exe");
                        ServiceControl.ServiceStartType startType;
                        if (noAuto)
                        {
                            startType = ServiceControl.ServiceStartType.DEMAND_START;
                        }
                        else
                        {
                            startType = ServiceControl.ServiceStartType.AUTO_START;
                        }
                        string[] dependencies;
                        // The Service Control Manager starts the listed dependencies before this
                        // service. Bridged mode leaves out SharedAccess, so Internet Connection
                        // Sharing is not started for it.
                        if (bridgeMode)
                        {
                            dependencies = new string[] { "Wlansvc" };
                        }
                        else
                        {
                            dependencies = new string[] { "Wlansvc", "SharedAccess" };
                        }
                        
                        if (!InstallService(binPath, startType, dependencies, true))
                        {
                            // Abort called with null arguments does nothing. Exit(1) then rolls
                            // back the network configuration, files, shortcuts and registry
                            // flagged earlier.
                            Abort(null, null);
                            return Exit(1);
                        }
                        
                        installState.ServicePresent = true;
                        installState.RollbackService = true;

                    }
                    
                }

                // From here setup counts as complete. With every flag cleared, Exit no longer
                // rolls anything back, so a failure to start the service below leaves the install
                // in place.
                installState.RollbackBins = false;
                installState.RollbackNetConfig = false;
                installState.RollbackReg = false;
                installState.RollbackService = false;
                installState.RollbackShortcuts = false;

                // FALSE also covers a user who declined to install the service. The message is
                // printed, and setup still reports success and returns 0.
                switch (ServiceExists("wifiap", "WiFi Acess Point", debugEnabled))
                {
                    case Ternary.TRUE:

                        switch (ServiceRunning("wifiap", "WiFi Acess Point", debugEnabled))
                        {

                            case Ternary.TRUE:

                                break;

                            case Ternary.FALSE:

                                string choice = Prompt("The service is installed but has not been started.\n\n" +
                                            "NOTICE: Before starting the service, please ensure that Internet Connection\n" +
                                            "Sharing has been enabled and properly configured as described in ReadMe.htm\n",
                                            "Would you like to start the service now? [Y/n]: ",
                                            new string[] {"y", "n"}, "y", false, true);

                                if (choice == CHOICE_ABORT)
                                {
                                    return Exit(1);
                                }

                                if (choice.Equals("y"))
                                {
                                    // A failure to start is reported, but setup still ends with
                                    // exit code 0 and no rollback.
                                    if (!StartService("wifiap", "WiFi Acess Point", true))
                                    {   
                                        Console.WriteLine("Installtion was successful, but the service failed to start.  Try\n" +
                                                          "rebooting and see if the network starts.");
                                    }
                                }

                                break;

                            case Ternary.ERROR:

                                Console.WriteLine("\nError checking service state.");
                                break;

                            default:

                                break;

                        }
                    break;

                    case Ternary.FALSE:
                    case Ternary.ERROR:

                        Console.WriteLine("\nError locating service.");
                        break;


                }

                
                Console.Write("Setup completed successfully.");
                return Exit(0);

            }
            else if (option.Equals("--uninstall"))
            {
                // Its InstallPath tells UninstallBinaries where the program files are. It stays as
                // constructed if the registry yields nothing.
                RegConfig config = new RegConfig();

                try
                {
                    Console.WriteLine();

                    // An uninstall started by the user relaunches itself from the temp folder. A
                    // rollback from Exit has rollingBack set and runs here, in place.
                    if (!rollingBack) 
                    {
                        try
                        {
                            // Run filesystem cleanup from system temp folder
                            if (installState != null)
                            {
                                String[] newArgs = new String[args.Length + 1];
                                Array.Copy(args, newArgs, args.Length);
                                // The state is passed on so that the relaunched copy undoes
                                // exactly the same steps. The child parses it with int.Parse in
                                // the argument loop, so the string form must be an integer.
                                newArgs[newArgs.Length - 1] = "--state=" + (string)installState;
                                // RunFromTemp returns false after it starts the temp copy, and
                                // this process returns 0 at once. Only the copy already running
                                // from temp gets true and goes on to remove things.
                                if (!RunFromTemp(newArgs))
                                {
                                    return 0;
                                }
                            }
                            else if (!RunFromTemp(args))
                            {
                                return 0;
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure while copying or starting the temp copy ends here, before
                            // anything has been removed.
                            Console.WriteLine("\nERROR: There was a problem copying the installer to a temp directory\n");
                            if (debugEnabled)
                            {
                                Console.WriteLine(e.ToString() + '\n');
                            }
                            Console.Write("Press any key to exit...");
                            Console.ReadKey();
                            return 1;
                        }
                    }

                    // When neither --state nor a rollback supplied a state, the steps to undo are
                    // worked out from what is found on the system.
                    if (installState == null)
                    {
                        // If registry exists check install and retain config
                        try
                        {
                            if (!Util.ReadReg(config))
                            {

                                Console.WriteLine("\nNo existing configuration detected.");
                                installState = CheckEnv(null);
                                
                                if (installState == null)
                                {
                                    Console.Write("\nAn error occured when checking install.\n\nPress any key to exit...");
                                    return 1;
                                }

                                // With no configuration there is no install path. Only the hosted
                                // network and, if one is found, the service are undone.
                                installState.RollbackNetConfig = true;
                                installState.RollbackService = installState.ServicePresent;
                            }
                            else
                            {
                                // With a configuration, everything found is undone. Shortcuts are
                                // assumed to exist whenever the program files do, and the hosted
                                // network is always disabled.
                                installState = CheckEnv(config);
                                installState.RollbackReg = installState.RegPresent;
                                installState.RollbackNetConfig = true;
                                installState.RollbackBins = installState.BinariesPresent;
                                installState.RollbackShortcuts = installState.BinariesPresent;
                                installState.RollbackService = installState.ServicePresent;
                            }
                        }
                        catch (InvalidConfigurationException e)
                        {
                            if (debugEnabled)
                            {
                                Console.WriteLine("\n" + e.ToString());
                            }
                            // An invalid configuration is removed along with the hosted network
                            // and any service. Program files are left in place because no usable
                            // install path is known.
                            installState = CheckEnv(null);
                            installState.RollbackNetConfig = true;
                            installState.RollbackService = installState.ServicePresent;
                            installState.RollbackReg = true;
                        }
                    }
                    else
                    {
                        // With a given state, the registry is read only for InstallPath, and any
                        // error from the read is ignored.
                        try
                        {
                            Util.ReadReg(config); // Read Regidtry anyway for InstallPath
                        }
                        catch (Exception e)
                        {
                            if (debugEnabled)
                            {
                                Console.WriteLine(e.ToString());
                            }
                        }
                    }

                    // The steps run in a fixed order. The service is stopped and deleted first, so
                    // its executable is no longer running when the program files are deleted, and
                    // the registry goes last.
                    if (installState.RollbackService)
                    {
                        UninstallService(true);

                    }
                    
                    if (installState.RollbackNetConfig)
                    {
                        Console.WriteLine("Disabling hosted network...");
                        UninstallHostedNetwork();
                    }
                    
                    if (installState.RollbackBins)
                    {
                        // The result is not used. A failure prints its own message, and the
                        // shortcut and registry steps still run.
                        UninstallBinaries(config.InstallPath);
                    }

                    if (installState.RollbackShortcuts)
                    {

                        Console.WriteLine("Deleting start menu shortcuts...");
                        // This is the same Start Menu path that CreateShortcuts builds, and the
                        // whole folder is deleted recursively.
                        string shortcutDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu),
                            "Programs", "WiFi Access Point Service");
                        if (Directory.Exists(shortcutDir))
                        {
                            Directory.Delete(shortcutDir, true);
                        }
                        Console.WriteLine("Start menu shortcuts removed.\n");
                    }

                    if (installState.RollbackReg)
                    {

                        RegistryKey software = null;
                        RegistryKey ignDev = null;

                        try
                        {

                            Console.WriteLine("Removing registry entries...");
                            // Opens the machine-wide Software key for writing. The configuration
                            // subkey is removed, and the key above it is removed only if no other
                            // subkeys remain under it.
                            software = Registry.LocalMachine.OpenSubKey("Software", true);
                            ignDev = software.OpenSubKey("GalnotiaDev", true);
                            if (ignDev != null)
                            {

                                // Passing false means no exception is thrown when the subkey is
                                // already gone.
                                ignDev.DeleteSubKey("WiFiAPService", false);
                                // If only subkey, delete key
                                if (ignDev.GetSubKeyNames().Length == 0)
                                {
                                    // Both keys are closed before the parent key is deleted. The
                                    // finally block closes them again and ignores any error from
                                    // doing so.
                                    ignDev.Close();
                                    software.DeleteSubKey("GalnotiaDev", false);
                                    software.Close();
                                }

                            }
                            Console.WriteLine("Registry entries removed.\n");
                        }
                        finally
                        {

                            if (ignDev != null)
                            {
                                try
                                {
                                    ignDev.Close();
                                }
                                catch (Exception)
                                {
                                    // Key has been deleted
                                }
                            }
                            if (software != null)
                            {
                                try
                                {
                                    software.Close();
                                }
                                catch (Exception)
                                {
                                    // Key has been deleted
                                }
                            }
                        }
                    }

                    // A rollback run skips this pause, because Exit pauses on its own.
                    if (!rollingBack)
                    {
                        Console.Write("\nUninstall completed.\n\nPress any key to exit...");
                        Console.ReadKey();
                    }
                    return 0;
                }
                catch (Exception e)
                {
                    // Any exception from the steps above ends the uninstall here, and the steps
                    // after the failing one are not done.
                    Console.WriteLine(e.Message);
                    Console.WriteLine("\nERROR: Uninstall failed\n\nPress any key to exit...");
                    Console.ReadKey();
                    return 1;
                }
            }
            else if (option.Equals("--start"))
            {
                Console.WriteLine();
                if (StartService("wifiap", "WiFi Acess Point", true))
                {
                    // Waits for ENTER so the result stays on screen. The exit code gives the start
                    // result.
                    Console.ReadLine();
                    return 0; // Success
                }
                Console.ReadLine();
                return 1; // Failure
            }
            else if (option.Equals("--stop")) 
            {

                Console.WriteLine();

                // Same as --start: the exit code gives the stop result after ENTER.
                if (StopService("wifiap", "WiFi Acess Point", true))
                {
                    Console.ReadLine();
                    return 0; // Success
                }

                Console.ReadLine();
                return 1; // Failure

            } 
            else if (option.Equals("--no-debug"))
            {

                RegConfig config = new RegConfig();

                Console.WriteLine();
                // Validate config
                try
                {
                    // The configuration must exist and be valid, because it is written back whole
                    // with only Debug changed.
                    if (!Util.ReadReg(config))
                    {
                        Console.Write("No configuration detected.  Is the tool installed?\n\nPress any key to exit...");
                        Console.ReadKey();
                        return 1;
                    }
                }
                catch (InvalidConfigurationException e)
                {
                    Console.Write("A configuration is present but appears to be corrupt.\n\nDetails: " 
                        + e.ToString() + "\nPress any key to exit...");
                    Console.ReadKey();
                    return 1;
                }

                Console.WriteLine("Disabling service debug logging...");
                config.Debug = false;
                if (!Util.UpdateReg(config))
                {

                    Console.Write("An error occured when attempting to update the regsitry\n\nDetails: " + Util.LastError +
                        "\nPress any key to exit...");
                    Console.ReadKey();
                    return 1;
                }
                else
                {
                    Console.Write("Registry updated successfully.\nPress any key to exit...");
                    Console.ReadKey();
                    return 0;
                }
            }


            return 1;
        }

        /// <summary>
        /// Builds an InstallState from the system. The service check runs first; with a
        /// configuration, the registry counts as present and the install folder and each listed
        /// file are checked. A missing folder sets BinariesInvalid without BinariesPresent, while a
        /// missing file sets both. The Documentation folder is not checked. Any exception is
        /// printed and yields null.
        /// </summary>
        private static InstallState CheckEnv(RegConfig config)
        {

            InstallState installState = new InstallState();

            try
            {
                installState.ServicePresent = sc.ServiceExists("wifiap");

                if (config == null)
                {
                    return installState;
                }

                installState.RegPresent = true;

                if (Directory.Exists(config.InstallPath))
                {
                    installState.BinariesPresent = true;
                }
                else
                {
                    installState.BinariesInvalid = true;
                    return installState;
                }

                foreach (string file in serviceFiles)
                {
                    if (!File.Exists(Path.Combine(config.InstallPath, file)))
                    {
                        installState.BinariesInvalid = true;
                        return installState;
                    }
                }

                return installState;
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                return null;
            }
            
        }

        /// <summary>
        /// Returns true when this process already runs from the WiFiAP folder in the temp path.
        /// Otherwise it copies the executable and WiFiAPServiceCommon.dll there, starts that copy
        /// with the same arguments and returns false without waiting. Copy and start exceptions
        /// reach the caller.
        /// </summary>
        private static Boolean RunFromTemp(string[] args)
        {

            UriBuilder uri = new UriBuilder(Assembly.GetExecutingAssembly().Location);
            // The URI form escapes characters such as spaces, and unescaping its path gives the
            // file path back.
            String pathToSelf = Uri.UnescapeDataString(uri.Path);
            string tempPath = Path.Combine(Path.GetTempPath(), "WiFiAP");
            
            // Both paths are compared in their full form and without regard to case, as the temp
            // path may be given in short or differently cased form.
            if (!Directory.GetParent(pathToSelf).FullName.Equals(Path.GetFullPath(tempPath), StringComparison.OrdinalIgnoreCase))
            {
                if (Directory.Exists(tempPath))
                {
                    // Any earlier copy is deleted first, because File.Copy without overwrite
                    // throws when the target file exists.
                    Directory.Delete(tempPath, true);
                }
                Directory.CreateDirectory(tempPath);
                File.Copy(pathToSelf, Path.Combine(tempPath, Path.GetFileName(pathToSelf)));
                // The library is taken from the running executable's own folder, since the copy
                // needs it next to it to load.
                File.Copy(Path.Combine(Directory.GetParent(pathToSelf).FullName, "WiFiAPServiceCommon.dll"),
                    Path.Combine(tempPath, "WiFiAPServiceCommon.dll"));

                Process installerProcess = new Process();
                // Shell execute starts the copy as a separate process, so this process can return
                // at once.
                installerProcess.StartInfo.UseShellExecute = true;
                installerProcess.StartInfo.RedirectStandardOutput = false;
                installerProcess.StartInfo.FileName = Path.Combine(tempPath, Path.GetFileName(pathToSelf));

                // NOTE: Does not deal with quoted parameters.  None are implemented at the moment however.
                installerProcess.StartInfo.Arguments = String.Join(" ", args);
                installerProcess.Start();
                
                return false;
            }

            return true;
        }
        
        /// <summary>
        /// Copies each listed file from the current working directory, overwriting older copies,
        /// then copies the Documentation folder. The first missing source file stops the copy and
        /// returns false, with earlier files already copied. Any exception also returns false.
        /// </summary>
        private static Boolean InstallBinaries(string installPath)
        {
            try
            {
                if (!Directory.Exists(installPath))
                {
                    Console.WriteLine("Creaing direcotry: {0}...", installPath);
                    Directory.CreateDirectory(installPath);
                }

                // Sources come from the current directory, not the executable's folder, so setup
                // must be started from the folder that holds the extracted files.
                string workingDir = Directory.GetCurrentDirectory();

                if (debugEnabled)
                {
                    Console.WriteLine("working Directory: {0}\n", workingDir);
                }

                foreach (String filename in serviceFiles)
                {

                    string sourcePath = Path.Combine(workingDir, filename);

                    if (!File.Exists(sourcePath))
                    {
                        Console.WriteLine("ERROR: {0} Does not exist in the source directory.  Please ensure that all files" +
                            " have been extracted from the install zip into the same location and run setup again\n", filename);
                        return false;
                    }

                    string destPath = Path.Combine(installPath, filename);

                    Console.WriteLine("Copying {0}...", Path.GetFileName(destPath));
                    File.Copy(sourcePath, destPath, true);

                }

                // Copy Documentation
                string docSource = Path.Combine(workingDir, "Documentation");
                // Missing documentation fails the whole copy after the program files have already
                // been copied, and the caller then rolls them back.
                if (!Directory.Exists(docSource))
                {
                    Console.WriteLine("\nERROR: {0} Does not exist in the source directory.  Please ensure that all files" +
                        " have been extracted from the install zip into the same location and run setup again", docSource);
                    return false;
                }

                string docDest = Path.Combine(installPath, "Documentation");
                Console.WriteLine("Copying {0}...", Path.GetFileName(docDest));
                Util.CopyDir(docSource, docDest, debugEnabled);
                
                Console.WriteLine("\nDONE.  Program files copied successfully.\n");

            }
            catch (Exception e)
            {
                Console.WriteLine("ERROR: There was a problem copying the service executables.\nDetails: {0}\n", e.Message);
                return false;

            }

            return true;
        
        }

        /// <summary>
        /// Deletes only the listed files and the Documentation folder, so other files in the
        /// install folder remain. It then removes empty folders upward, and any exception prints an
        /// error and returns false.
        /// </summary>
        private static Boolean UninstallBinaries(string installPath)
        {
            try
            {
                Console.WriteLine("Deleting program files...");
                foreach (string file in serviceFiles)
                {
                    // Delete files
                    string path = Path.Combine(installPath, file);
                    if (File.Exists(path))
                    {
                        Console.WriteLine("Deleting: {0}...", Path.GetFileName(path));
                        File.Delete(path);
                    }
                }

                // Delete Documentation
                Console.WriteLine("Deleting directory: Documentation...");
                string docPath = Path.Combine(installPath, "Documentation");
                if (Directory.Exists(docPath))
                {
                    Directory.Delete(docPath, true);
                }

                // Delete parents while empty
                string dirPath = installPath;
                // Walks up while each folder is empty. For example, if ...\Vendor\WiFiAPService is
                // empty, it is deleted, then Vendor if that is now empty, and the walk stops at
                // the first folder that still has entries. A leftover file stops it at the first
                // step.
                while (Directory.GetFileSystemEntries(dirPath).Length == 0)
                {
                    Console.WriteLine("Deleting directory: {0}...", Path.GetFileName(dirPath));
                    Directory.Delete(dirPath, false);
                    dirPath = Directory.GetParent(dirPath).FullName;
                }

                Console.WriteLine("\nProgram files removed.\n");

            }
            catch (Exception ex) 
            {

                if (debugEnabled)
                {
                    Console.WriteLine(ex.ToString());
                }
                Console.WriteLine("\nERROR: Failed to uninstall program files");
                return false;

            }

            return true;

        }

        /// <summary>
        /// Creates a folder under the all-users Start Menu Programs. It adds a shortcut for each
        /// listed file except the service executable and library, plus one to the Documentation
        /// folder. A failure prints, sets lastError and returns false.
        /// </summary>
        private static Boolean CreateShortcuts(string installPath)
        {

            try
            {

                string shortcutDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonStartMenu), 
                    "Programs", "WiFi Access Point Service");

                if (!Directory.Exists(shortcutDir))
                {
                    Directory.CreateDirectory(shortcutDir);
                }

                // Do not create shortcuts for the service executable or the common library
                foreach (string file in serviceFiles)
                {
                    // A shortcut is named after its file without the extension, so Start
                    // Service.bat becomes Start Service.lnk.
                    if (!file.Equals("WiFiAPService.exe") && !file.Equals("WiFiAPServiceCommon.dll"))
                    {
                        Util.CreateShortcut(Path.Combine(shortcutDir, Path.GetFileNameWithoutExtension(file) + ".lnk"),
                            Path.Combine(installPath, file), installPath);
                    }
                }

                Util.CreateShortcut(Path.Combine(shortcutDir, "Documentation.lnk"), Path.Combine(installPath, "Documentation"), "");
                Console.WriteLine("DONE.  Start menu group created successfully.\n");
                return true;

            }
            catch (Exception ex)
            {
                Console.WriteLine("ERROR. There was a problem creating start menu shortcuts\nDetails: {0}", ex.Message);
                lastError = ex.Message;
                return false;
            }
        
        }
        
        /// <summary>
        /// Wraps sc.StartService. Both a false return and an exception set lastError and return
        /// false; print only controls the console output.
        /// </summary>
        private static Boolean StartService(string name, string friendlyName, Boolean print) 
        {

            try
            {
                if (print)
                {
                    Console.WriteLine("Starting the {0} service...", friendlyName);
                }
                if (sc.StartService(name))
                {
                    if (print)
                    {
                        Console.WriteLine("DONE. The {0} service started successfully.\n", friendlyName);
                    }
                }
                else
                {
                    if (print)
                    {
                        Console.WriteLine("ERROR: Failed to start service." + "Details: {0}\n", sc.LastError);
                    }
                    lastError = sc.LastError;
                    return false;
                }
            }
            catch (Exception e)
            {
                if (print)
                {
                    Console.WriteLine("ERROR: Failed to start service." + "Details: {0}\n", e.Message);
                }
                lastError = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Mirrors StartService for sc.StopService, with the same lastError and print handling.
        /// </summary>
        private static Boolean StopService(string name, string friendlyName, Boolean print)
        {
            try
            {
                if (print)
                {
                    Console.WriteLine("Stopping the {0} service...", friendlyName);
                }
                if (sc.StopService(name))
                {
                    if (print)
                    {
                        Console.WriteLine("DONE. The {0} service stopped successfully.\n", friendlyName);
                    }
                }
                else
                {
                    if (print)
                    {
                        Console.WriteLine("ERROR: Failed to stop service.\n" + "Details: {0}\n", sc.LastError);
                    }
                    lastError = sc.LastError;
                    return false;
                }
            }
            catch (Exception e)
            {
                if (print)
                {
                    Console.WriteLine("ERROR: Failed to stop service.\n" + "Details: {0}\n", e.Message);
                }
                lastError = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Registers the service as wifiap, running in its own process with the given start type,
        /// binary path and dependencies. The opening line is printed whatever print is.
        /// </summary>
        private static Boolean InstallService(String serviceCommand, ServiceControl.ServiceStartType startType,
            string[] dependencies, Boolean print)
        {
            try
            {
                Console.WriteLine("Attempting to install the WiFi Acess Point service...");

                if (sc.CreateService("wifiap", "WiFi Access Point", ServiceControl.ServiceType.OWN_PROCESS, startType,
               ServiceControl.ServiceErrorControl.NORMAL, serviceCommand, dependencies, null, null))
                {
                    if (print)
                    {
                        Console.WriteLine("DONE. Service installed successfully.\n");
                    }
                }
                else
                {
                    if (print)
                    {
                        Console.WriteLine("ERROR: Failed to install service.\n" + "Details: {0}\n", sc.LastError);
                    }
                    lastError = sc.LastError;
                    return false;

                }
            }
            catch (Exception e)
            {

                if (print)
                {
                    Console.WriteLine("ERROR: Failed to create service.\n" + "Details: {0}\n", e.Message);
                }
                lastError = e.Message;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Stops the service first only when it exists and is running, then waits one second before
        /// deleting it. Deletion is tried even when the existence check is not TRUE, and a failure
        /// then comes back through sc.LastError.
        /// </summary>
        private static Boolean UninstallService(Boolean print)
        {
            try
            {
                if (ServiceExists("wifiap", "WiFi Access Point", true) == Ternary.TRUE
                    && ServiceRunning("wifiap", "WiFi Access Point", debugEnabled) == Ternary.TRUE)
                {
                    if (!StopService("wifiap", "WiFi Access Point", true))
                    {
                        Console.Write("ERROR: Could not stop service\n");
                        return false;
                    }
                    Console.WriteLine("Giving the service executable a moment to terminate...");
                    // The pause gives the stopped process time to exit, so the program files can
                    // be deleted afterwards.
                    Thread.Sleep(1000);
                }

                if (print)
                {
                    Console.WriteLine("Attempting to uninstall service...");
                }
                if (sc.DeleteService("wifiap"))
                {
                    if (print)
                    {
                        Console.WriteLine("DONE. Service uninstalled successfully.\n");
                    }
                }
                else
                {
                    if (print)
                    {
                        Console.WriteLine("ERROR: Failed to uninstall service." + "Details: {0}\n", sc.LastError);
                    }
                    lastError = sc.LastError;
                    return false;
                }
            }
            catch (Exception e)
            {
                if (print)
                {
                    Console.WriteLine("ERROR: Failed to delete service.\n" + "Details: {0}\n", e.Message);
                }
                lastError = e.Message;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Maps the check to Ternary so callers can tell a missing service from a failed query. An
        /// exception gives ERROR and prints nothing.
        /// </summary>
        private static Ternary ServiceExists(string name, string friendlyName, Boolean print)
        {

            try
            {
                if (print)
                {
                    Console.WriteLine("Checking if the {0} service is installed...", friendlyName);
                }

                if (sc.ServiceExists(name))
                {
                    if (print)
                    {
                        Console.WriteLine("The {0} service is installed.\n", friendlyName);
                    }
                    return Ternary.TRUE;
                }
                else
                {
                    if (print)
                    {
                        Console.WriteLine("The {0} service is not installed.\n", friendlyName);
                    }
                    return Ternary.FALSE;
                }
            }
            catch (Exception ex)
            {
                lastError = ex.Message;
                return Ternary.ERROR;
            }
        }

        /// <summary>
        /// A null state from GetServiceState means the query failed. START_PENDING counts as
        /// running, so a service that is still starting is not started again; every other state
        /// counts as not running.
        /// </summary>
        private static Ternary ServiceRunning(string name, string friendlyName, Boolean print)
        {
            try
            {
                if (print)
                {
                    Console.WriteLine("Checking the state of the {0} service...", friendlyName);
                }
                ServiceControl.ServiceState? serviceState;
                serviceState = sc.GetServiceState(name);

                if (serviceState == null)
                {
                    if (print)
                    {
                        Console.WriteLine("ERROR: Could not determine the state of the {0} service.\n", friendlyName);
                    }
                    lastError = sc.LastError;
                    return Ternary.ERROR;
                }

                if (serviceState == ServiceControl.ServiceState.RUNNING
                    || serviceState == ServiceControl.ServiceState.START_PENDING)
                {
                    if (print)
                    {
                        Console.WriteLine("The {0} service is running.\n", friendlyName);
                    }
                    return Ternary.TRUE;
                }
                else
                {
                    if (print)
                    {
                        Console.WriteLine("The {0} service is not running.\n", friendlyName);
                    }
                    return Ternary.FALSE;
                }

            }
            catch (Exception e)
            {
                lastError = e.Message;
                return Ternary.ERROR;
            }
        }

        /// <summary>
        /// Runs netsh to allow the hosted network with the given SSID and key, each quoted. An
        /// exception from running netsh (ex is set) and a non-zero exit code both print the output
        /// and return false, and the caller rolls back.
        /// </summary>
        private static Boolean InstallHostedNetwork(RegConfig config)
        {
            CommandReturn commandReturn;
            commandReturn = Util.RunCommand("netsh.exe",
                "wlan set hostednetwork mode=allow ssid=" + QuoteArgument(config.Ssid) + " key=" + QuoteArgument(config.Key) + " keyUsage=persistent");

            if (commandReturn.ex != null)
            {
                Abort(null, null);
                Console.WriteLine("ERROR: An error occured while calling netsh.exe.\nExit code: {0}\nOutput:\n{1}\nDetails:\n{2}\n",
                    commandReturn.exitCode, commandReturn.output, commandReturn.ex.ToString());
                return false;
            }

            if (commandReturn.exitCode != 0)
            {
                Abort(null, null);
                Console.WriteLine("ERROR: Bad exit code from netsh.exe\nnetsh.exe Exit code: {0}\nOutput:\n{1}\n",
                    commandReturn.exitCode, commandReturn.output);
                return false;
            }

            Console.WriteLine("DONE. Network configured successfully.\n");
            return true;
        }

        /// <summary>
        /// Wraps the value in double quotes and escapes each embedded quote with a backslash; null
        /// becomes an empty quoted string. For example, ab"c becomes "ab\"c", and My Net becomes
        /// "My Net".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? "").Replace("\"", "\\\"") + "\"";
        }

        /// <summary>
        /// Used by uninstall to set the hosted network back to mode=disallow. A failure is printed
        /// and returns false, and the uninstall goes on.
        /// </summary>
        private static Boolean UninstallHostedNetwork()
        {

            CommandReturn commandReturn = Util.RunCommand("netsh.exe", "wlan set hostednetwork mode=disallow");
            
            if (commandReturn.ex != null)
            {
                Console.WriteLine("ERROR: An error occured while calling netsh.exe.\nExit code: {0}\nOutput:\n{1}\nDetails:\n{2}\n",
                    commandReturn.exitCode, commandReturn.output, commandReturn.ex.ToString());
                return false;
            }

            if (commandReturn.exitCode != 0)
            {
                Console.WriteLine("ERROR: Bad exit code from netsh.exe\nnetsh.exe Exit code: {0}\nOutput:\n{1}\n",
                    commandReturn.exitCode, commandReturn.output);
                return false;
            }
            
            Console.WriteLine("Hosted network disabled.\n");
            return true;

        }
        /// <summary>
        /// Repeats until it gets a usable answer. ENTER returns defaultChoice when one is given, a
        /// lowercased answer equal to a listed choice returns that choice, and CHOICE_STRING
        /// accepts any text. End of input returns CHOICE_ABORT. stringArgs fill the {0}
        /// placeholders in both texts.
        /// </summary>
        private static string Prompt(string promptText, string promtLine,
            string[] validChoices, string defaultChoice, Boolean clearBefore, Boolean clearAfter, params Object[] stringArgs)
        { 
            Boolean retry = false;
            String input;
            string chosen = null;

            while (true)
            {
                if (clearBefore)
                {
                    Console.Clear();
                }
                Console.WriteLine();
                if (retry)
                {
                    Console.WriteLine("ERROR: \"{0}\" is an invalid choice.  Please try again.", chosen);
                    if (defaultChoice != null)
                    {
                        Console.WriteLine("Press ENTER to select the default choice.");
                    }
                    Console.WriteLine();
                }

                if (promptText != null)
                {
                    Console.WriteLine(promptText, stringArgs);
                    Console.WriteLine();
                }

                Console.Write(promtLine, stringArgs);

                input = Console.ReadLine();

                if (input == null)
                {
                    return Installer.CHOICE_ABORT;
                }

                // chosen is lowercased for matching, but CHOICE_STRING returns input in its
                // original case, so an SSID such as MyNet keeps its capitals.
                chosen = input.ToLower();

                // The screen is cleared before validation, so a rejected answer appears again on a
                // fresh screen in the error line of the next pass.
                if (clearAfter) {
                    Console.Clear();
                }

                if (chosen.Equals("") && defaultChoice != null)
                {
                    return defaultChoice;
                }

                // Choices are tried in order, and CHOICE_STRING accepts whatever comes before it
                // fails to match; callers here pass it alone. A typed Y matches y, while a typed
                // yes matches nothing and loops with an error.
                foreach(string choice in validChoices)
                {
                    if (chosen.Equals(choice)) 
                    {
                        return choice;
                    } 
                    else if (choice == CHOICE_STRING) 
                    {
                        return input;
                    }
                }

                // Loop if no matches
                retry = true;
            }
                
        }

        /// <summary>
        /// Waits for a key, so the usage text can be read before the process ends.
        /// </summary>
        private static void PrintHelp()
        {
            Console.Write("\nTo setup and install the service, double-click on \"Setup\"\n\nUsage: " + 
                       "WiFiAPServiceInstaller.exe [--debug ][--setup|--start|--stop|--uninstall]\n" + 
                       "       WiFiAPServiceInstaller.exe --no-debug\n\nCommands:\n  " + 
                       " --setup        (Default) Configures the network and installs the service" +
                       "\n   --uninstall    Uninstalls the utility and disables the network" +
                       "\n   --start        Starts the service\n   --stop         Stops the service" + 
                       "\n\nValid only when used with the --setup flag on a new install:" +
                       "\n   --no-auto      Install the service in manual startup mode" +
                       "\n   --bridged      Install the service without the ICS service as a dependency" +
                       "\n\nGlobal:\n   --debug        Enables debug output to console.  If used " +
                       "in conjunction with\n                  the --setup flag, enables debug " +
                       "output from the service to the\n" +
                       "                  event log\n   --no-debug     Disables debug mode for" +
                       " the service\n\nPress any key to exit...");
            Console.ReadKey();
        }

        /// <summary>
        /// If any Rollback flag is set, runs the uninstall branch in this process to undo those
        /// steps, and rollingBack keeps it from relaunching from temp. Its result is discarded,
        /// then Exit waits for a key and returns exitCode. Setup clears every flag before it
        /// finishes, so Exit(0) after a full setup undoes nothing.
        /// </summary>
        private static int Exit(int exitCode)
        {
            if (installState != null)
            {
                if (installState.RollbackBins || installState.RollbackNetConfig || installState.RollbackReg || 
                    installState.RollbackService || installState.RollbackShortcuts) 
                {
                    Console.WriteLine("\nStarting Rollback...");
                    Main(new string[]{"--uninstall" });
                }
            }
            Console.Write("\nPress any key to exit...");
            Console.ReadKey();
            return exitCode;
        }

        /// <summary>
        /// As a CancelKeyPress handler it sets Cancel, so Ctrl+C does not end the process. Called
        /// directly with null, it does nothing.
        /// </summary>
        private static void Abort(object sender, ConsoleCancelEventArgs args) 
        {
            if (args != null)
            {
                args.Cancel = true;
            }
        }
    }
}
