// Stand-in for the Windows Task Scheduler (Microsoft.Win32.TaskScheduler): only the members that Program.cs calls.
// A registered task is the file tasks/<name>, in Key=Value lines, in the folder that WINDOWS_HOST_DIR names
// (default: windows-host in the current folder).
using System;
using System.Collections.Generic;
using System.IO;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskRunLevel { LUA, Highest }

    public enum TaskLogonType { None, Password, S4U, InteractiveToken, Group, ServiceAccount, InteractiveTokenOrPassword }

    public abstract class Trigger
    {
        public bool Enabled { get; set; } = true;
    }

    public class BootTrigger : Trigger { }

    public abstract class Action { }

    public class ExecAction : Action
    {
        public ExecAction(string path, string arguments = null, string workingDirectory = null)
        {
            Path = path;
            Arguments = arguments;
        }

        public string Path { get; }
        public string Arguments { get; }
    }

    public class RegistrationInfo
    {
        public string Description { get; set; }
    }

    public class TaskPrincipal
    {
        public TaskRunLevel RunLevel { get; set; }
        public string UserId { get; set; }
        public TaskLogonType LogonType { get; set; }
    }

    public class TaskSettings
    {
        public bool AllowDemandStart { get; set; }
    }

    public class TaskDefinition
    {
        public RegistrationInfo RegistrationInfo { get; } = new RegistrationInfo();
        public List<Trigger> Triggers { get; } = new List<Trigger>();
        public List<Action> Actions { get; } = new List<Action>();
        public TaskPrincipal Principal { get; } = new TaskPrincipal();
        public TaskSettings Settings { get; } = new TaskSettings();
    }

    public class Task
    {
        internal Task(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    public class TaskFolder
    {
        public Task RegisterTaskDefinition(string path, TaskDefinition definition)
        {
            List<string> lines = new List<string> { "Description=" + definition.RegistrationInfo.Description };
            foreach (Trigger trigger in definition.Triggers)
            {
                lines.Add("Trigger=" + trigger.GetType().Name);
                lines.Add("TriggerEnabled=" + trigger.Enabled);
            }
            foreach (ExecAction action in definition.Actions)
            {
                lines.Add("ExecPath=" + action.Path);
                lines.Add("ExecArguments=" + action.Arguments);
            }
            lines.Add("RunLevel=" + definition.Principal.RunLevel);
            lines.Add("UserId=" + definition.Principal.UserId);
            lines.Add("LogonType=" + definition.Principal.LogonType);
            lines.Add("AllowDemandStart=" + definition.Settings.AllowDemandStart);
            string file = TaskService.FilePath(path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllLines(file, lines);
            return new Task(path);
        }
    }

    public class TaskService : IDisposable
    {
        public TaskFolder RootFolder { get; } = new TaskFolder();

        public TaskDefinition NewTask()
        {
            return new TaskDefinition();
        }

        public Task GetTask(string taskPath)
        {
            return File.Exists(FilePath(taskPath)) ? new Task(taskPath) : null;
        }

        public void Dispose() { }

        internal static string FilePath(string taskPath)
        {
            return Path.Combine(Environment.GetEnvironmentVariable("WINDOWS_HOST_DIR") ?? "windows-host", "tasks", taskPath);
        }
    }
}
