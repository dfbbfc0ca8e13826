/*
 * Ends every running process whose name matches the first command-line argument, logging progress
 * and errors only to trace listeners.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;


namespace KillaSIMProcess
{
    class Program
    {

        static void Main(string[] args)
        {
                // Only the first argument is used; any further arguments are ignored.
                if (args.Length>0)
                {
                   KillSIMProcess(args[0]);
                   
                }
                else
                {
                    Trace.WriteLine("No Parameters were passed!");
                    
                }
        }
    
        public static void KillSIMProcess(string pProcessName)
        {
            {
                // When no process has this name, the loop does nothing and nothing is logged.
                var runningInstances = Process.GetProcessesByName(pProcessName);
                foreach (var process in runningInstances)
                {
                    // A failure on one instance is logged and the loop moves on to the next.
                    try
                    {
                        process.Kill();
                        Trace.WriteLine("Attempting to kill this process...", pProcessName);
                        // The wait result is ignored, so a process still running after five
                        // seconds goes unreported.
                        process.WaitForExit(5000);
                    }
                    catch (Win32Exception ex)
                    {
                       Trace.WriteLine(ex.Message);
                    }
                    catch (InvalidOperationException ex)
                    {
                       Trace.WriteLine(ex.Message);
                    }
                }
            }
        }
        


    }
}
