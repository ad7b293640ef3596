using System.IO;
using Xunit;

namespace DelayiSCSIandHyperV.Tests
{
    public class ProgramTests
    {
        private const string Target = "TargetName=iqn.2026-01.lan.nas:vmstore";

        // Host state of a case: the two services (null: not installed), one iSCSI target and the given sessions.
        private static ProgramRun Host(string msiscsi, string vmms, string sessions = Target)
        {
            ProgramRun run = new ProgramRun();
            if (msiscsi != null) run.Write("services/msiscsi", msiscsi);
            run.Write("services/vmms", vmms);
            run.Write("wmi/MSiSCSIInitiator_TargetClass", Target);
            run.Write("wmi/MSiSCSIInitiator_SessionClass", sessions);
            return run;
        }

        [Fact]
        public void SetupMakesTheServicesManualRegistersTheBootTaskAndCopiesItself()
        {
            using ProgramRun run = Host("Automatic Stopped", "Automatic Stopped");

            run.Start("DelayiSCSIandHyperV(Setup).exe", "300.1.1.1\n127.0.0.1\n\n");

            Assert.Contains("Invalid IP address: 300.1.1.1\nEnter the IP address of the NAS:\nValid IP address: 127.0.0.1", run.Output);
            Assert.EndsWith("Setup Completed!\n", run.Output);
            Assert.Equal("Manual Stopped", run.Read("services/msiscsi"));
            Assert.Equal("Manual Stopped", run.Read("services/vmms"));
            string task = run.Read("tasks/DelayiSCSIandHyperV");
            Assert.Contains("Trigger=BootTrigger\nTriggerEnabled=True", task);
            Assert.Contains(@"ExecPath=C:\VELRANEX Scripts\DelayiSCSIandHyperV(127.0.0.1).exe", task);
            Assert.Contains("RunLevel=Highest", task);
            Assert.Contains("UserId=SYSTEM", task);
            Assert.True(File.Exists(Path.Combine(run.Dir, @"C:\VELRANEX Scripts\DelayiSCSIandHyperV(127.0.0.1).exe")));
            Assert.Contains("User input: 300.1.1.1", run.Log);
            Assert.Contains("Boot trigger task with highest privileges created successfully.", run.Log);
            Assert.Contains("Setup Completed!", run.Log);
        }

        [Fact]
        public void RunStartsTheiSCSIServiceThenHyperV()
        {
            using ProgramRun run = Host("Manual Stopped", "Manual Stopped");

            run.Start("DelayiSCSIandHyperV(127.0.0.1).exe");

            Assert.Contains("Ping successful!", run.Output);
            Assert.Contains("Run Proedure Completed", run.Output);
            Assert.Equal("Manual Running", run.Read("services/msiscsi"));
            Assert.Equal("Manual Running", run.Read("services/vmms"));
            Assert.Contains("Run Proedure Completed", run.Log);
        }

        [Fact]
        public void RunWaitsForAnActiveSessionOfATargetBeforeStartingHyperV()
        {
            using ProgramRun run = Host("Manual Stopped", "Manual Stopped", "TargetName=iqn.2026-01.lan.nas:backup");
            int checks = 0;
            string vmmsWhileWaiting = null;

            // By its second look at the target, the program has found no session for it once.
            run.Start("DelayiSCSIandHyperV(127.0.0.1).exe", "", line =>
            {
                if (line.StartsWith("Active iSCSI Target:") && ++checks == 2)
                {
                    vmmsWhileWaiting = run.Read("services/vmms");
                    run.Write("wmi/MSiSCSIInitiator_SessionClass", "TargetName=iqn.2026-01.lan.nas:backup\n" + Target);
                }
            });

            Assert.Equal("Manual Stopped", vmmsWhileWaiting);
            Assert.Contains("Active iSCSI connection found!", run.Output);
            Assert.Contains("Run Proedure Completed", run.Output);
            Assert.Equal("Manual Running", run.Read("services/vmms"));
        }

        [Theory]
        [InlineData("DelayiSCSIandHyperV.exe", "No valid instruction found!")]
        [InlineData("DelayiSCSIandHyperV(300.1.1.1).exe", "No valid IP address found!")]
        public void ANameWithoutAnInstructionOrAValidIpSaysHowToNameTheFile(string exeName, string message)
        {
            using ProgramRun run = Host("Manual Stopped", "Manual Stopped");

            run.Start(exeName);

            Assert.Contains(message, run.Output);
            Assert.Contains("DelayiSCSIandHyperV(192.168.10.11)", run.Output);
            Assert.Equal("Manual Stopped", run.Read("services/msiscsi"));
            Assert.Equal("Manual Stopped", run.Read("services/vmms"));
            Assert.False(Directory.Exists(Path.Combine(run.Dir, "windows-host", "tasks")));
        }

        [Fact]
        public void SetupStopsWhenTheiSCSIServiceIsNotInstalled()
        {
            using ProgramRun run = Host(null, "Automatic Stopped");

            run.Start("DelayiSCSIandHyperV(Setup).exe", "127.0.0.1\n\n");

            Assert.Contains("Something went wrong while changing the msiscsi service start type to manual!", run.Output);
            Assert.Equal("Automatic Stopped", run.Read("services/vmms"));
            Assert.Null(run.Read("tasks/DelayiSCSIandHyperV"));
        }

        [Theory]
        [InlineData("Manual Running", Target, "Something went wrong while trying to start the iSCSI service!")]
        [InlineData("Manual Stopped", "", "Something went wrong while checking for iSCSI targets!")]
        public void RunStopsBeforeHyperVWhenTheiSCSIServiceOrItsSessionsAreWrong(string msiscsi, string sessions, string message)
        {
            using ProgramRun run = Host(msiscsi, "Manual Stopped", sessions);

            run.Start("DelayiSCSIandHyperV(127.0.0.1).exe");

            Assert.Contains(message, run.Output);
            Assert.DoesNotContain("Run Proedure Completed", run.Output);
            Assert.Equal("Manual Stopped", run.Read("services/vmms"));
        }
    }
}
