// Stand-in state of the Windows host that the program drives (Service Control Manager, WMI):
// plain text files in the folder that WINDOWS_HOST_DIR names (default: windows-host in the current folder).
using System;
using System.IO;

namespace WindowsHost
{
    internal static class HostState
    {
        internal static string FilePath(string folder, string name)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("WINDOWS_HOST_DIR") ?? "windows-host", folder, name);
        }

        // services/<name> holds one line: "<StartMode> <Status>"; null when the service is not installed.
        internal static string[] ReadService(string name)
        {
            string path = FilePath("services", name);
            return File.Exists(path) ? File.ReadAllText(path).Split(new[] { ' ', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries) : null;
        }

        internal static void WriteService(string name, string startMode, string status)
        {
            File.WriteAllText(FilePath("services", name), startMode + " " + status + "\n");
        }
    }
}
