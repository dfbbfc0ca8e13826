/*
 * Terminates every running process whose name matches the first command-line argument, logging
 * progress and failures through Trace.
 */
namespace KillLikeProcesses
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;

    internal class Program
    {
        private static void Main(string[] args)
        {
            // Only args[0] is used; with no arguments nothing is killed.
            if (args.Length != 0)
            {
                Program.KillProcesses(args[0]);
            }
            else
            {
                Trace.WriteLine("No Parameters were passed!");
            }
        }

        /// <summary>
        /// Kills every process with the given name.
        /// </summary>
        /// <param name="pProcessName">Name of the process.</param>
        public static void KillProcesses(string pProcessName)
        {
            // An empty match list simply skips the loop.
            foreach (Process process in Process.GetProcessesByName(pProcessName))
            {
                try
                {
                    process.Kill();
                    // The second argument is the trace category, so the message is tagged with the
                    // process name.
                    Trace.WriteLine("Attempting to kill this process...", pProcessName);

                    // Wait up to 5 seconds for the process to exit.
                    process.WaitForExit(5000);
                }
                catch (Win32Exception e)
                {
                    // Each failure is logged and the loop continues, so one process that cannot be
                    // killed does not stop the rest.
                    Trace.WriteLine(e.Message);
                }
                catch (InvalidOperationException e)
                {
                    Trace.WriteLine(e.Message);
                }
            }
        }
    }
}
