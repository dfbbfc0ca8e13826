/*
 * Windows Installer custom actions that save the state of every scheduled task to a file in TEMP
 * and later re-enable the tasks that were Ready or Running. GetTaskStatus runs schtasks /query
 * through CMD to write OriginalTaskStatus.txt as headerless CSV, plus a second listing.
 * RestoreDisabledTasks reads that CSV back and runs schtasks /change /ENABLE for each matching
 * task. GetTaskStatus must run first, with the same TEMP folder, because the restore step only
 * reads the file it wrote. Each action builds its own paths in the static fields and passes one
 * Process object to LaunchProcess for every command.
 */
using System;
using System.IO;
using Microsoft.Deployment.WindowsInstaller;
using System.Diagnostics;

namespace RestoreScheduledTasks
{
    public class CustomActions
    {
        private const string strReady = "Ready";
        private const string strRunning = "Running";
        private const string strDisabled = "Disabled";
        /// <summary>
        /// Limit in milliseconds; when it passes, LaunchProcess returns while the child may still
        /// be running.
        /// </summary>
        private const int iWait = 30000; // 30 seconds timeout while waiting for process to exit...
        /// <summary>
        /// These statics are rewritten at the start of each action, so the only state passed
        /// between the two actions is the status file.
        /// </summary>
        static string strCMDLine;
        static string strCMDPath;
        static string strSchtasksPath;
        static string strStatusFilePath;
        static string strTempFolder;

        [CustomAction]
        public static ActionResult RestoreDisabledTasks(Session session)
        {
            session.Log("Begin RestoreDisabledTasks");

            Process myProcess = new Process();

            try
            {
                strTempFolder = Environment.GetEnvironmentVariable("TEMP");
                Trace.WriteLine(String.Format("TEMP Folder = {0}.", strTempFolder));

                strCMDPath = Path.Combine(Environment.SystemDirectory, "CMD.exe");
                Trace.WriteLine(String.Format("Path to CMD.exe = {0}.", strCMDPath));

                strSchtasksPath = Path.Combine(Environment.SystemDirectory, "Schtasks.exe");
                Trace.WriteLine(String.Format("Path to Schtasks.exe = {0}.", strSchtasksPath));

                // Must match the name GetTaskStatus writes.
                strStatusFilePath = Path.Combine(strTempFolder, "OriginalTaskStatus.txt");
                Trace.WriteLine(String.Format("Status File Path = {0}.", strStatusFilePath));

                // Read all of the lines of the file.
                foreach (string strLine in File.ReadAllLines(strStatusFilePath))
                {
                    // Split the line's fields at the commas.
                    String[] strWords = strLine.Split(',');

                    // Fields keep their CSV quotes, so a line such as "\Foo","N/A","Ready" gives
                    // strWords[0] = "\Foo" in quotes and strWords[2] = "Ready" in quotes. Contains
                    // still matches through the quotes. A line with fewer than three fields
                    // throws, which the catch turns into Failure.
                    if (strWords[2].Contains(strReady) || strWords[2].Contains(strRunning))
                    {
                        // Enable the task...
                        String strTaskName = strWords[0];

                        // Remove first 2 characters...
                        strTaskName = strTaskName.Remove(0, 2);
                        // Removing the first two characters drops the opening quote and the
                        // leading backslash: a quoted \Foo becomes Foo".
                        Trace.WriteLine(String.Format("Task Name minus 2 characters from beginning = {0}.", strTaskName));

                        // Remove last character...
                        strTaskName = strTaskName.Remove(strTaskName.Length - 1, 1);
                        // Removing the last character drops the closing quote, so Foo" becomes
                        // Foo.
                        Trace.WriteLine(String.Format("Task Name minus 1 character from end = {0}.", strTaskName));

                        // Schtasks is started directly so the task name is not interpreted by the command shell...
                        strCMDLine = "/change /tn \"" + strTaskName + "\" /ENABLE";
                        // The quotes around the name keep a name with spaces as one argument.
                        Trace.WriteLine(String.Format("CmdLine = {0}.", strCMDLine));

                        // And Enable the task...
                        LaunchProcess(myProcess, strSchtasksPath, strCMDLine);
                    }
                    else if (strWords[2].Contains(strDisabled))
                    {
                        // Task was Disabled in original task status, even if we create or overwrite the task, the new task is already Enabled...
                        // No additional work required in this case...
                    }
                }
            }
            catch (Exception ex)
            {
                // This catches any error, including a missing status file. No task after the
                // failing line is enabled.
                Trace.WriteLine(ex.Message);
                session.Log(ex.Message);

                // Must make sure our process object is cleaned up...
                myProcess.Dispose();
                return ActionResult.Failure;
            }

            // This is reached even when no line matched and the process never started.
            myProcess.Dispose();
            return ActionResult.Success;
        }

        [CustomAction]
        public static ActionResult GetTaskStatus(Session session)
        {
            session.Log("Begin GetTaskStatus");

            // The same Process is reused for both queries and started twice in turn.
            Process myProcess = new Process();

            try
            {
                strTempFolder = Environment.GetEnvironmentVariable("TEMP");
                Trace.WriteLine(String.Format("TEMP Folder = {0}.", strTempFolder));

                strCMDPath = Path.Combine(Environment.SystemDirectory, "CMD.exe");
                Trace.WriteLine(String.Format("Path to CMD.exe = {0}.", strCMDPath));

                strSchtasksPath = Path.Combine(Environment.SystemDirectory, "Schtasks.exe");
                Trace.WriteLine(String.Format("Path to Schtasks.exe = {0}.", strSchtasksPath));

                strStatusFilePath = Path.Combine(strTempFolder, "OriginalTaskStatus.txt");
                Trace.WriteLine(String.Format("Status File Path = {0}.", strStatusFilePath));

                // CMD is needed because the > redirect is a shell feature, and /c makes CMD exit
                // once the command ends. /NH drops the header and /FO CSV gives the quoted
                // comma-separated fields that RestoreDisabledTasks splits.
                strCMDLine = " /c " + strSchtasksPath + " /query /NH /FO CSV > \"" + strStatusFilePath + "\"";
                Trace.WriteLine(String.Format("CmdLine = {0}.", strCMDLine));

                // And create the status file...
                LaunchProcess(myProcess, strCMDPath, strCMDLine);

                // This file uses the default table format with headers, unlike the CSV status
                // file.
                string strStatusFilePath2 = Path.Combine(strTempFolder, "OriginalTaskCompare.txt");
                Trace.WriteLine(String.Format("Status Compare File Path = {0}.", strStatusFilePath2));

                strCMDLine = " /c " + strSchtasksPath + " /query > \"" + strStatusFilePath2 + "\"";
                Trace.WriteLine(String.Format("CmdLine = {0}.", strCMDLine));

                // And create the compare file...
                LaunchProcess(myProcess, strCMDPath, strCMDLine);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(ex.Message);
                session.Log(ex.Message);

                // Must make sure our process object is cleaned up...
                myProcess.Dispose();
                return ActionResult.Failure;
            }

            myProcess.Dispose();
            return ActionResult.Success;
        }

        /// <summary>
        /// Sets StartInfo on the caller's Process, starts it and waits. The exit code is not read,
        /// so only a failure to start throws back to the caller.
        /// </summary>
        public static void LaunchProcess(Process process, String strCmdPath, String strCmdLine)
        {
            Trace.WriteLine("Begin LaunchProcess");
            process.StartInfo.FileName = strCmdPath;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.StartInfo.Arguments = strCmdLine;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.CreateNoWindow = true; // We want no window at all...
            process.StartInfo.ErrorDialog = true; // Show all errors to user...
            process.Start();
            Trace.WriteLine("LaunchProcess started.");
            // The result of the timed wait is ignored, so the caller goes on even if the child has
            // not exited.
            process.WaitForExit(iWait);
            Trace.WriteLine("LaunchProcess finished.");
        }
    }
}
