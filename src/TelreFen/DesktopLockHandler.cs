using System;
using System.Runtime.Versioning;
using log4net;
using Microsoft.Win32;

namespace TelreFen
{
    /// <summary>
    /// This class decides whether the shell must be set for desktop lock. Only the updater service
    /// may write the Winlogon key, so the shell itself is set there.
    /// </summary>
    [SupportedOSPlatform("windows")]
    internal class DesktopLockHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType);

        /// <summary>
        /// Checks whether the updater service must be asked to set the desktop lock shell.
        /// </summary>
        /// <param name="expectedShellProcess">Shell process; set to the desktop lock shell when one is configured.</param>
        /// <returns>True when desktop lock is configured and Winlogon does not name its shell yet.</returns>
        public bool IsIpcForHandlingDesktopLockNeeded(ref string expectedShellProcess)
        {
            string? desktopLockShell;
            using (RegistryKey? ctxKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Obrotro"))
            {
                desktopLockShell = ctxKey?.GetValue("CtxDesktopLockShell")?.ToString();
            }

            if (string.IsNullOrEmpty(desktopLockShell))
            {
                Log.Info("Desktop lock is not configured.");
                return false;
            }

            expectedShellProcess = desktopLockShell;

            string? currentShell;
            using (RegistryKey? winlogonKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon"))
            {
                currentShell = winlogonKey?.GetValue("Shell")?.ToString();
            }

            Log.Info($"Desktop lock shell: {desktopLockShell}, current shell: {currentShell}.");
            return !desktopLockShell.Equals(currentShell, StringComparison.OrdinalIgnoreCase);
        }
    }
}
