/*
 * Starts a user's session behind a window that stays visible until the shell appears. When the
 * window loads it sets up log4net logging to a per-user file, then does the rest on a thread-pool
 * thread. It may ask the updater service over a named pipe to update the shell for desktop lock,
 * then starts the user init programs listed in the registry and waits up to about 30 seconds for
 * the shell process in this session. Finding the shell hides the window. Once userinit.exe has
 * exited, the application shuts down if the window is hidden.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;
using UpdaterServiceUtility.Models;

namespace TelreFen
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    [SupportedOSPlatform("windows")]
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Static and assigned only in InitializeLogging, so that method must run before any other
        /// method here writes to the log.
        /// </summary>
        private static ILog Log;

        /// <summary>
        /// Initializes a new instance of the <see cref="MainWindow"/> class.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initialize log formatting.
        /// </summary>
        private void InitializeLogging()
        {
            // Any failure while setting up logging is swallowed so the window can still go on to
            // start the session.
            try
            {
                // Per-user folder under local application data; CreateDirectory creates every
                // missing level, Obrotro and Receiver alike.
                String logDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Obrotro", "Receiver");
                if (!Directory.Exists(logDir))
                {
                    Directory.CreateDirectory(logDir);
                }
                string logFileName = Path.Combine(logDir, "TelreFen.log");

                // Set before Configure so that the log4net configuration read from the application
                // config file can use this path for its log file.
                GlobalContext.Properties["LogFilePath"] = logFileName;
                log4net.Config.XmlConfigurator.Configure();
                Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

                Log.Info("--------------------------------------------------------------------------------");
                Log.Info($"Logged in user (Domain: {Environment.UserDomainName}, UserName: {Environment.UserName}).");
            }
            catch (Exception)
            {
                // Do nothing.
            }
        }

        /// <summary>
        /// When window is loaded, actions to be performed.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The event data.</param>
        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            InitializeLogging();
            Log.Info("UI window loaded.");

            // The session work runs off the UI thread, so the window stays responsive while it
            // waits; the await resumes here once that work returns.
            await Task.Run(() =>
            {
                // This async void method contains no await, so it runs to completion inside the
                // Task.Run delegate, including the launches and the shell wait.
                UpdateShellViaUpdaterServiceIfNeeded();
            });
        }

        /// <summary>
        /// Detects and update shell (explorer.exe) using helper process.
        /// </summary>
        private async void UpdateShellViaUpdaterServiceIfNeeded()
        {                
            // Default process for Command Line Arguments or First Logon.
            String expectedShellProcess = "explorer.exe";

            try
            {
                DesktopLockHandler desktopLockHandler = new DesktopLockHandler();
                // The ref argument lets the check replace the default shell name, which the
                // finally block then passes on for the shell wait.
                if (desktopLockHandler.IsIpcForHandlingDesktopLockNeeded(ref expectedShellProcess))
                {
                    UpdaterServiceCommunication updaterServiceCommunication = new UpdaterServiceCommunication();
                    // The same message type is sent and expected back. The returned exit code is
                    // not read, so launching continues whatever the service answers.
                    updaterServiceCommunication.InitiateUpdaterServiceCommunication(MessageType.UpdateShellForDesktopLock, MessageType.UpdateShellForDesktopLock);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error occurred while updating shell: {ex}.");
            }
            finally
            {
                // In the finally block, the user init programs still start when the lock check or
                // the pipe exchange throws.
                LaunchUserInitProcesses(expectedShellProcess);
            }
        }

        /// <summary>
        /// Launching user init processes, wally.exe is optional.
        /// </summary>
        /// <param name="expectedShellProcess">Shell process.</param>
        private void LaunchUserInitProcesses(string expectedShellProcess)
        {
            HashSet<string> userInitProcesses = GetUserInitProcesses();
            string userInitExePath = Constants.UserInitExePath;
            Log.Info($"User init exe path: {userInitExePath}.");

            // Set from inside the parallel loop; Parallel.ForEach returns only after every
            // iteration ends, so the value is settled before it is read below.
            Process? usrInitProcess = null;
            Parallel.ForEach(userInitProcesses, userInitProcess =>
            {
                try
                {
                    // This program itself is never launched again.
                    if (userInitProcess.Contains("TelreFen.exe", StringComparison.OrdinalIgnoreCase))
                    {
                        Log.Warn($"User init process {userInitProcess} should not be launched");
                    }
                    else
                    {
                        Log.Info($"Launching {userInitProcess}.");
                        Process userInitProcessStarted = Process.Start(userInitProcess);
                        // Only an entry that is exactly the full system path, ignoring case, is
                        // kept for the later wait. For example, a registry entry of plain
                        // "userinit.exe" starts the program, but nothing waits for it.
                        if (userInitProcess.Equals(userInitExePath, StringComparison.OrdinalIgnoreCase))
                        {
                            Log.Info($"UserInit.exe ({userInitExePath}) started with process id: {userInitProcessStarted.Id}.");
                            usrInitProcess = userInitProcessStarted;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Error($"Error occurred while launching {userInitProcess}: {ex}.");
                }
            });

            // The shell wait comes before waiting on userinit.exe, so the window is hidden as soon
            // as the shell shows up.
            WaitForShellProcessToStart(expectedShellProcess);

            if (usrInitProcess != null)
            {
                // WaitForExit has no timeout, so this thread blocks until userinit.exe ends. Its
                // ExitCode can then be read.
                if (!usrInitProcess.HasExited)
                {
                    // Waiting for userinit.exe process to exit to assure userinit.exe has finished its steps
                    usrInitProcess.WaitForExit();
                }

                Log.Info($"UserInit.exe ({userInitExePath}) exited with exit code: {usrInitProcess.ExitCode}.");
            }

            // Visibility belongs to the UI thread, so it is read through the Dispatcher. The
            // window is hidden only when the shell was found, so if it never appeared the
            // application keeps running.
            Dispatcher.Invoke(() =>
            {
                if (Visibility == Visibility.Hidden)
                {
                    Application.Current.Shutdown();
                }
            });
        }

        /// <summary>
        /// Fetching additional user init processes from registry, if its not available then claiming userinit.exe.
        /// </summary>
        /// <returns>Final list of user init processes.</returns>
        private HashSet<string> GetUserInitProcesses()
        {
            // If reading the registry throws, this set stays empty and no program is launched.
            HashSet<string> userInitProcesses = new HashSet<string>();

            try
            {
                // A missing key gives null, and ?. carries that to the fallback below.
                using (RegistryKey? ctxKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro"))
                {
                    object? backupUserInitProcesses = ctxKey?.GetValue("CtxBackupUserInit");
                    if (backupUserInitProcesses != null)
                    {
                        string backupUserInitProcessesString = backupUserInitProcesses.ToString()!;
                        Log.Info($"Backup user init processes fetched from registry: {backupUserInitProcessesString}.");

                        // For example "userinit.exe, C:\Tools\app.exe" gives {"userinit.exe",
                        // "C:\Tools\app.exe"}. Repeated entries collapse because this is a set. A
                        // value that is present but empty gives an empty set, not the fallback.
                        userInitProcesses = backupUserInitProcessesString.Split(',', StringSplitOptions.RemoveEmptyEntries)
                                                .Select(p => p.Trim())
                                                .ToHashSet();
                    }
                    else
                    {
                        userInitProcesses.Add(Constants.UserInitExePath);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error occurred while fetching backup user init processes: {ex}.");
            }

            Log.Info($"UserInit processes: {string.Join(',', userInitProcesses)}.");
            return userInitProcesses;
        }

        /// <summary>
        /// Helps user init to wait till shell process is launched.
        /// </summary>
        /// <param name="shellProcess">Shell process.</param>
        private void WaitForShellProcessToStart(string shellProcess)
        {
            try
            {
                // GetProcessesByName expects a name without extension, so "explorer.exe" becomes
                // "explorer".
                string processName = Path.GetFileNameWithoutExtension(shellProcess);
                Log.Info($"Waiting for shell process to start: {shellProcess}, process name: {processName}.");

                int elapsedSeconds = 0;
                int maxSeconds = 30;
                // Restricting the search to this session keeps shells of other logged-on users
                // from counting.
                var currentSessionId = Process.GetCurrentProcess().SessionId;
                // Post-increment lets the body run 30 times with elapsedSeconds 1 to 30. With a
                // one-second sleep after each miss, the wait lasts about 30 seconds at most.
                while (elapsedSeconds++ < maxSeconds)
                {
                    Log.Info($"Checking for shell process {shellProcess} to start, elapsedSeconds: {elapsedSeconds}.");
                    var processes = Process.GetProcessesByName(processName).
                                                Where(p => p.SessionId == currentSessionId);

                    if (processes.Any())
                    {
                        // Only the first process found is checked. A name containing "SelfService"
                        // counts only once it has a main window handle; any other name counts as
                        // soon as the process exists.
                        if (!processes.First().ProcessName.Contains("SelfService", StringComparison.OrdinalIgnoreCase) ||
                            (processes.First().ProcessName.Contains("SelfService", StringComparison.OrdinalIgnoreCase) &&
                            processes.First().MainWindowHandle != IntPtr.Zero))
                        {
                            Log.Info($"Shell process {shellProcess} available after {elapsedSeconds} seconds.");

                            Dispatcher.Invoke(() =>
                            {
                                // Hiding the window is the signal LaunchUserInitProcesses later
                                // reads to shut the application down.
                                Visibility = Visibility.Hidden;
                            });

                            break;
                        }
                    }

                    // The sleep blocks only the worker thread; the UI thread stays free to handle
                    // the Dispatcher calls.
                    Thread.Sleep(1000);
                }
            }
            catch (Exception ex)
            {
                Log.Error($"Error occurred while waiting for shell process to start: {ex}.");
            }
        }
    }
}
