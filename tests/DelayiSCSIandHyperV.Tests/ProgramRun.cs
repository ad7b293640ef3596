using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

namespace DelayiSCSIandHyperV.Tests
{
    // The built exe copied under its instruction name into a fresh working folder with WindowsHost.dll,
    // the host state of the case under WINDOWS_HOST_DIR, and mono started there, as the program's users do.
    public sealed class ProgramRun : IDisposable
    {
        private static readonly string BuildDir = typeof(ProgramRun).Assembly
            .GetCustomAttributes<AssemblyMetadataAttribute>().Single(a => a.Key == "ProgramBuildDir").Value;

        public readonly string Dir = Directory.CreateTempSubdirectory("delay-iscsi-").FullName;
        public string Output = "";

        public string Log => File.ReadAllText(Path.Combine(Dir, @"C:\VELRANEX Scripts\log.txt"));

        private string HostFile(string name) => Path.Combine(Dir, "windows-host", name);

        public void Write(string name, string text)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(HostFile(name)));
            File.WriteAllText(HostFile(name), text + "\n");
        }

        public string Read(string name) => File.Exists(HostFile(name)) ? File.ReadAllText(HostFile(name)).Trim() : null;

        // Ping and the wait for an active iSCSI session retry for ever by design, hence the time limit.
        public void Start(string exeName, string input = "", Action<string> onLine = null)
        {
            File.Copy(Path.Combine(BuildDir, "DelayiSCSIandHyperV.exe"), Path.Combine(Dir, exeName));
            File.Copy(Path.Combine(BuildDir, "WindowsHost.dll"), Path.Combine(Dir, "WindowsHost.dll"));
            ProcessStartInfo info = new ProcessStartInfo("mono", new[] { exeName })
            {
                WorkingDirectory = Dir,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.Environment["WINDOWS_HOST_DIR"] = Path.Combine(Dir, "windows-host");
            using Process process = Process.Start(info);
            DataReceivedEventHandler read = (sender, e) =>
            {
                if (e.Data == null) return;
                lock (this) Output += e.Data + "\n";
                onLine?.Invoke(e.Data);
            };
            process.OutputDataReceived += read;
            process.ErrorDataReceived += read;
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            process.StandardInput.Write(input);
            process.StandardInput.Close();
            if (!process.WaitForExit(30000))
            {
                process.Kill();
                Assert.Fail("The program did not end in time. It printed:\n" + Output);
            }
            process.WaitForExit();
        }

        public void Dispose() => Directory.Delete(Dir, true);
    }
}
