using System;
using System.IO;

namespace UpdaterServiceUtility.Models
{
    /// <summary>
    /// Constant values.
    /// </summary>
    public static class Constants
    {
        /// <summary>
        /// Full path of userinit.exe in the Windows system folder.
        /// </summary>
        public static string UserInitExePath => Path.Combine(Environment.SystemDirectory, "userinit.exe");
    }

    /// <summary>
    /// Members carry implicit values 0 to 5 in declared order, OpenWorkspace 0 through SignOut 5.
    /// Inserting or reordering changes the number of every later member.
    /// </summary>
    public enum ButtonAction
    {
        /// <summary>
        /// Open workspace.
        /// </summary>
        OpenWorkspace,

        /// <summary>
        /// action to take reboot.
        /// </summary>
        Reboot,

        /// <summary>
        /// OK.
        /// </summary>
        Ok,

        /// <summary>
        /// know more.
        /// </summary>
        KnowMore,

        /// <summary>
        /// Stay signed in.
        /// </summary>
        StaySignedIn,

        /// <summary>
        /// signout.
        /// </summary>
        SignOut
    };

    /// <summary>
    /// Values are fixed explicitly at 0, 1 and 2, so reordering the members keeps their numbers.
    /// </summary>
    public enum SilentAuStatus
    {
        /// <summary>
        /// Silent check for updates.
        /// </summary>
        CheckForUpdates = 0,

        /// <summary>
        /// Downloading.
        /// </summary>
        DownloadInProgress = 1,

        /// <summary>
        /// Install now.
        /// </summary>
        InstallNow = 2
    };

    /// <summary>
    /// Installed is pinned to 0, and Updated and Failed follow as 1 and 2.
    /// </summary>
    public enum InstallStatus
    {
        /// <summary>
        /// updated if installed.
        /// </summary>
        Installed = 0,

        /// <summary>
        /// update during periodic update.
        /// </summary>
        Updated,

        /// <summary>
        /// errored.
        /// </summary>
        Failed
    };

    /// <summary>
    /// Values follow declaration order, GPO 0 through DEFAULT 5, so a new member belongs at the end
    /// to keep existing numbers.
    /// </summary>
    public enum AUTOUPADTE_POLICY_OWNER
    {
        /// <summary>
        /// GPO.
        /// </summary>
        GPO,
        /// <summary>
        /// Share config.
        /// </summary>
        SHARED_CONFIG,
        /// <summary>
        /// command line.
        /// </summary>
        COMMAND_LINE,
        /// <summary>
        /// User.
        /// </summary>
        USER,
        /// <summary>
        /// Store front.
        /// </summary>
        STOREFRONT,
        /// <summary>
        /// Default.
        /// </summary>
        DEFAULT
    };

    /// <summary>
    /// AUTO_ENABLED is pinned to 0, which is also the default of an unset field of this type.
    /// NOT_CONFIGURED is 3.
    /// </summary>
    public enum AUTOUPDATE_STATE
    {
        /// <summary>
        /// Default state / Auto upgrade enabled.
        /// </summary>
        AUTO_ENABLED = 0,

        /// <summary>
        /// manual upgrade.
        /// </summary>
        MANUAL_ENABLED,

        /// <summary>
        /// Auto upgrade disabled.
        /// </summary>
        DISABLED,

        /// <summary>
        /// Did not get any specific state from shared config - defer to default.
        /// </summary>
        NOT_CONFIGURED
    };

    /// <summary>
    /// Registry security flags.
    /// </summary>
    public enum RegistrySecurity
    {
        /// <summary>
        /// Combines the STANDARD_RIGHTS_REQUIRED, KEY_QUERY_VALUE, KEY_SET_VALUE, KEY_CREATE_SUB_KEY, 
        /// KEY_ENUMERATE_SUB_KEYS, KEY_NOTIFY, and KEY_CREATE_LINK access rights.
        /// </summary>
        KEY_ALL_ACCESS = 0x000F003F,

        /// <summary>
        /// Reserved for system use.
        /// </summary>
        KEY_CREATE_LINK = 0x00000020,

        /// <summary>
        /// Required to create a subkey of a registry key.
        /// </summary>
        KEY_CREATE_SUB_KEY = 0x00000004,

        /// <summary>
        /// Required to enumerate the subkeys of a registry key.
        /// </summary>
        KEY_ENUMERATE_SUB_KEYS = 0x00000008,

        /// <summary>
        /// Equivalent to KEY_READ.
        /// </summary>
        KEY_EXECUTE = 0x20019,

        /// <summary>
        /// Required to request change notifications for a registry key or for subkeys of a registry key.
        /// </summary>
        KEY_NOTIFY = 0x0010,

        /// <summary>
        /// Required to query the values of a registry key.
        /// </summary>
        KEY_QUERY_VALUE = 0x0001,

        /// <summary>
        /// Combines the STANDARD_RIGHTS_READ, KEY_QUERY_VALUE, KEY_ENUMERATE_SUB_KEYS, 
        /// and KEY_NOTIFY values.
        /// </summary>
        KEY_READ = 0x20019,

        /// <summary>
        /// Required to create, delete, or set a registry value.
        /// </summary>
        KEY_SET_VALUE = 0x0002,

        /// <summary>
        /// Indicates that an application on 64-bit Windows should operate on the 32-bit registry view.
        /// </summary>
        KEY_WOW64_32KEY = 0x0200,

        /// <summary>
        /// Indicates that an application on 64-bit Windows should operate on the 64-bit registry view.
        /// </summary>
        KEY_WOW64_64KEY = 0x0100,

        /// <summary>
        /// Combines the STANDARD_RIGHTS_WRITE, KEY_SET_VALUE, and KEY_CREATE_SUB_KEY access rights.
        /// </summary>
        KEY_WRITE = 0x20006
    };

    /// <summary>
    /// Error is 0 and the default of an unset MessageType, and no member has the value 1. Members
    /// after InstallationTriggerStatus count on from 2, so Disconnect is 3 and
    /// UpdateShellForDesktopLock is 6. Any peer that compares these by number must be built with
    /// the same order.
    /// </summary>
    public enum MessageType
    {
        /// <summary>
        /// As error ocurres during message processing.
        /// </summary>
        Error,

        /// <summary>
        /// Installation trigger status.
        /// </summary>
        InstallationTriggerStatus = 2,

        /// <summary>
        /// Named pipe disconnection trigger.
        /// </summary>
        Disconnect,

        /// <summary>
        /// Checking for updates, non-LTSR only.
        /// </summary>
        CheckForUpdates,

        /// <summary>
        /// Starts application protection service silenty, if it is not running.
        /// </summary>
        StartAppProtectionSvc,

        /// <summary>
        /// Update shell for desktop lock scenarios.
        /// </summary>
        UpdateShellForDesktopLock,

        /// <summary>
        /// Starts data protection service silenty, if it is not running.
        /// </summary>
        StartDataProtectionSvc,

        /// <summary>
        /// Stops data protection service silenty, if it is running.
        /// </summary>
        StopDataProtectionSvc,

        /// <summary>
        /// Install plugin.
        /// </summary>
        InstallPlugins,

        /// <summary>
        /// Information about ADP, needed during CEB installation.
        /// </summary>
        AdpInfoFromCeb,

        /// <summary>
        /// ADP health check, needed during ADP upgrade.
        /// </summary>
        AdpHealthCheck,

        /// <summary>
        /// Install specified plugin only.
        /// </summary>
        InstallSpecifiedPluginsOnly,

        /// <summary>
        /// Install data protection drivers.
        /// </summary>
        InstallDataProtectionDrivers,

        /// <summary>
        /// Launch CDFCollector background process to collect CDF data.
        /// </summary>
        LaunchCDFCollector,

        /// <summary>
        /// Terminate CDFCollector background process.
        /// </summary>
        StopCDFCollector,

        /// <summary>
        /// Trigger ADPResourceMigrationToolsInstaller COM registration.
        /// </summary>
        RepairAuthManagerCOMRegistration
    };

    /// <summary>
    /// Values start at 1, so zero matches no member.
    /// </summary>
    public enum WindowMessageType
    {
        /// <summary>
        /// Updatee datatype.
        /// </summary>
        UPDATER_DATATYPE = 1,

        /// <summary>
        /// Receiver data type.
        /// </summary>
        RECEIVER_ACTIVEAPPS = 2
    };

    /// <summary>
    /// Installation exit codes.
    /// </summary>
    public enum InstallationExitCodes
    {
        /// <summary>
        /// Success.
        /// </summary>
        Success,

        /// <summary>
        /// Reboot required.
        /// </summary>
        RebootRequired = 3010,

        /// <summary>
        /// Already running.
        /// </summary>
        InstallAlreadyRunning = 1618,

        /// <summary>
        /// Error.
        /// </summary>
        Failure = 0x7FFFFFFF,
    }
}
