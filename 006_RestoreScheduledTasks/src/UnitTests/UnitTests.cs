/*
 * Drives the scheduled-task custom actions through an MSI session opened from libwinmsi. CMD.exe
 * and Schtasks.exe are copied from the stubs folder, and tasks.csv beside them holds the task
 * list. GetTaskStatus must run first, because RestoreDisabledTasks works from the
 * OriginalTaskStatus.txt that it leaves in TEMP.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Deployment.WindowsInstaller;
using NUnit.Framework;

namespace RestoreScheduledTasks.UnitTests
{
    [TestFixture]
    public class UnitTests
    {
        [DllImport("libwinmsi.so", CharSet = CharSet.Unicode)]
        static extern uint MsiOpenPackageW(string packagePath, out uint hInstall);

        string _dir, _tasks;
        Session _session;

        [OneTimeSetUp]
        public void SetUp()
        {
            // The stand-ins run from a folder of their own (their task list lives beside them), first on PATH;
            // TEMP is this fixture's too.
            _dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "tasks" + Guid.NewGuid().ToString("N"))).FullName;
            foreach (string program in new[] { "CMD.exe", "Schtasks.exe" })
                File.Copy(Path.Combine("stubs", program), Path.Combine(_dir, program));
            _tasks = Path.Combine(_dir, "tasks.csv");
            // The folder is prepended with ':' so these copies are found ahead of any others on
            // PATH. TEMP points here too, so the status files land in this folder.
            Environment.SetEnvironmentVariable("PATH", _dir + ":" + Environment.GetEnvironmentVariable("PATH"));
            Environment.SetEnvironmentVariable("TEMP", _dir);
            uint hInstall;
            MsiOpenPackageW("", out hInstall);
            // An empty package path is opened, and ownsHandle false leaves closing the handle out
            // of the Session.
            _session = Session.FromHandle((IntPtr)hInstall, false);
        }

        [Test]
        public void TasksThatWereReadyOrRunningAreEnabledAgain()
        {
            // Each CSV line holds the quoted task name, "N/A" and the status.
            File.WriteAllLines(_tasks, new[] { "\"\\Backup\",\"N/A\",\"Ready\"", "\"\\Index\",\"N/A\",\"Running\"", "\"\\Old\",\"N/A\",\"Disabled\"" });

            Assert.AreEqual(ActionResult.Success, CustomActions.GetTaskStatus(_session));
            // The saved status file is a line-for-line copy of the task list, and the comparison
            // file names the disabled \Old task.
            CollectionAssert.AreEqual(File.ReadAllLines(_tasks), File.ReadAllLines(Path.Combine(_dir, "OriginalTaskStatus.txt")));
            StringAssert.Contains("\\Old", File.ReadAllText(Path.Combine(_dir, "OriginalTaskCompare.txt")));

            File.WriteAllLines(_tasks, new[] { "\"\\Backup\",\"N/A\",\"Disabled\"", "\"\\Index\",\"N/A\",\"Disabled\"", "\"\\Old\",\"N/A\",\"Disabled\"" });
            Assert.AreEqual(ActionResult.Success, CustomActions.RestoreDisabledTasks(_session));
            // Only the tasks that were Ready or Running come back, and both come back as Ready.
            // \Old was already Disabled before, so it stays Disabled.
            CollectionAssert.AreEqual(new[] { "\"\\Backup\",\"N/A\",\"Ready\"", "\"\\Index\",\"N/A\",\"Ready\"", "\"\\Old\",\"N/A\",\"Disabled\"" }, File.ReadAllLines(_tasks));

            File.Delete(Path.Combine(_dir, "OriginalTaskStatus.txt"));
            // Without the saved status file, the restore fails.
            Assert.AreEqual(ActionResult.Failure, CustomActions.RestoreDisabledTasks(_session));
        }
    }
}
