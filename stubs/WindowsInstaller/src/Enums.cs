// Stand-in for Windows Installer (DTF): the enums and the UI handler delegate GarneZo uses.
using System;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// Only the silent level is defined here; the DTF InstallUIOptions enum also has levels such as
    /// Basic, Reduced and Full.
    /// </summary>
    public enum InstallUIOptions { Silent = 2 }

    /// <summary>Flag n lets messages of type n (InstallMessage value >> 24) reach the external UI.</summary>
    [Flags]
    public enum InstallLogModes
    {
        FatalExit = 1 << 0, Error = 1 << 1, Warning = 1 << 2, User = 1 << 3, Info = 1 << 4, FilesInUse = 1 << 5,
        ResolveSource = 1 << 6, OutOfDiskSpace = 1 << 7, ActionStart = 1 << 8, ActionData = 1 << 9, Progress = 1 << 10,
        CommonData = 1 << 11, Verbose = 1 << 12, Terminate = 1 << 13, ShowDialog = 1 << 14, RMFilesInUse = 1 << 25
    }

    public enum InstallMessage
    {
        FatalExit = 0x00000000, Error = 0x01000000, Warning = 0x02000000, User = 0x03000000, Info = 0x04000000,
        FilesInUse = 0x05000000, ResolveSource = 0x06000000, OutOfDiskSpace = 0x07000000, ActionStart = 0x08000000,
        ActionData = 0x09000000, Progress = 0x0A000000, CommonData = 0x0B000000, Initialize = 0x0C000000,
        Terminate = 0x0D000000, ShowDialog = 0x0E000000, RMFilesInUse = 0x19000000, InstallStart = 0x1A000000,
        InstallEnd = 0x1B000000
    }

    public enum MessageResult { OK = 1 }
    public enum MessageButtons { OK }
    public enum MessageIcon { None }
    public enum MessageDefaultButton { Button1 }

    public delegate MessageResult ExternalUIHandler(InstallMessage messageType, string message, MessageButtons buttons, MessageIcon icon, MessageDefaultButton defaultButton);
}
