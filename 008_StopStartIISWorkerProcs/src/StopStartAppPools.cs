/*
 * Starts or stops IIS application pools by running appcmd.exe once per pool name. StartAppPools
 * and StopAppPools build the appcmd path from the given folder and split a comma-separated list.
 * They pass each name, with START or STOP, to StopOrStartAppPool, which launches appcmd hidden and
 * waits for it. Errors are traced and written to CALogging2 under strAppName rather than thrown.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace StopStartIISWorkerProcs
{
    public class StopStartAppPools
    {
        private static readonly string strAppPoolCmdStart = "START";
        private static readonly string strAppPoolCmdStop = "STOP";
        private static readonly string strAppName = "StopStartIISWorkerProcs";
        /// <summary>
        /// Static, so it is shared by all instances and holds the path from whichever Start or Stop
        /// call ran last.
        /// </summary>
        private static string strAppcmdPath;

        private CustomActionLogging.CALogging CALogging2 = new CustomActionLogging.CALogging();

        public void StartAppPools(string strIISPath, string strAppPools)
        {
            try
            {
                strAppcmdPath = Path.Combine(strIISPath, "appcmd.exe");
                Trace.WriteLine(string.Format("Path to appcmd.exe = {0}.", strAppcmdPath));

                // Names are not trimmed. "A, B" yields "A" and " B", and the space ends up inside
                // the quoted pool name. An empty list yields one empty name.
                var strPools = strAppPools.Split(',');
                for (var nPools = 0; nPools < strPools.Length; nPools++) StopOrStartAppPool(strAppcmdPath, strAppPoolCmdStart, strPools[nPools]);
            }
            catch (Exception exc)
            {
                // Catches failures before or around the loop, such as a null list. Errors for one
                // pool are caught inside StopOrStartAppPool, so the remaining pools still run.
                Trace.WriteLine(exc.Message);
                CALogging2.WriteLogString(exc.Message, strAppName);
            }
        }

        public void StopAppPools(string strIISPath, string strAppPools)
        {
            try
            {
                strAppcmdPath = Path.Combine(strIISPath, "appcmd.exe");
                Trace.WriteLine(string.Format("Path to appcmd.exe = {0}.", strAppcmdPath));

                var strPools = strAppPools.Split(',');
                for (var nPools = 0; nPools < strPools.Length; nPools++) StopOrStartAppPool(strAppcmdPath, strAppPoolCmdStop, strPools[nPools]);
            }
            catch (Exception exc)
            {
                Trace.WriteLine(exc.Message);
                CALogging2.WriteLogString(exc.Message, strAppName);
            }
        }

        public void StopOrStartAppPool(string strAppcmdPath, string strAppCmd, string strAppPool)
        {
            // If appcmd.exe is not at that path, nothing runs and nothing is logged.
            if (File.Exists(strAppcmdPath))
            {
                var objProcess = new Process();

                try
                {
                    var strProgram = strAppcmdPath;
                    Trace.WriteLine(string.Format("strProgram = {0}.", strProgram));

                    // Drops double quotes so the name cannot end the quoted argument, and turns
                    // null into an empty name. For STOP and Pool1 the arguments are: STOP APPPOOL
                    // /apppool.name:"Pool1".
                    var strSafePool = (strAppPool ?? string.Empty).Replace("\"", string.Empty);
                    var strCmdLine = string.Concat(strAppCmd
                        , " APPPOOL /apppool.name:\"", strSafePool, "\"");
                    Trace.WriteLine(string.Format("CmdLine = {0}.", strCmdLine));

                    objProcess.StartInfo.FileName = strProgram;
                    objProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    objProcess.StartInfo.Arguments = strCmdLine;
                    objProcess.StartInfo.UseShellExecute = false;         // Special Conditions - as per MS Knowledge base.
                    objProcess.StartInfo.CreateNoWindow = true;           // Special Conditions - as per MS Knowledge base.
                    objProcess.StartInfo.ErrorDialog = true;

                    objProcess.Start();
                    // Waits at most 120000 ms (two minutes), then carries on whether or not appcmd
                    // has finished. The exit code is not read.
                    objProcess.WaitForExit(120000);
                    objProcess.Close();

                    Trace.WriteLine("AppPool has been stopped are started.");
                }
                catch (Exception exc)
                {
                    Trace.WriteLine(exc.Message);
                    CALogging2.WriteLogString(exc.Message, strAppName);
                    // On success, Close above releases the process. This releases it when starting
                    // or waiting failed.
                    objProcess.Dispose();
                }
            }
        }
    }
}
