/*
 * Fills a registry-file template with a version string and hands the result to the system registry
 * editor. ReplaceVersionInRegFile reads the text template from the support directory line by line
 * and replaces every "(V)" tag with the given version. It writes the result beside the template as
 * a .reg file, then calls MergeRegFile on that output path. Both methods catch exceptions, trace
 * the message and write it to the custom-action log instead of rethrowing.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SetVersionInPayrollRegFile {
    public class ParseAndReplaceVersion {
        /// <summary>
        /// Both paths are static, so every instance shares them and each call overwrites them.
        /// </summary>
        private static string strFileIn;
        private static string strFileOut;
        private static readonly string strBusCREPayrollTxt = "LorvoLin.txt";
        private static readonly string strBusCREPayrollReg = "LorvoLin.reg";
        private static readonly string strVerTag           = "(V)";
        private static readonly string strAppName          = "SetVersionInPayrollRegFile";

        private CustomActionLogging.CALogging CALogging1 = new CustomActionLogging.CALogging();

        /// <summary>
        /// hInstall is not read here. A null or empty strSupportDir is reported through the catch
        /// below, so no file is touched.
        /// </summary>
        public void ReplaceVersionInRegFile(uint hInstall, string strSupportDir, string strRegFileVersion) {
            try {
                if(String.IsNullOrEmpty(strSupportDir)) {
                    throw new Exception("Support directory string is null or empty.");
                }

                strFileIn = Path.Combine(strSupportDir, strBusCREPayrollTxt);
                Trace.WriteLine(String.Format("Text File In (SUPPORTDIR) = {0}.", strFileIn));
                strFileOut = Path.Combine(strSupportDir, strBusCREPayrollReg);
                Trace.WriteLine(String.Format("Text File Out (SUPPORTDIR) = {0}.", strFileOut));

                // A missing template throws here before the output is created. An existing .reg
                // file is overwritten.
                using(StreamReader sr = File.OpenText(strFileIn))
                using(StreamWriter sw = File.CreateText(strFileOut)) {
                    string       strLine;

                    while((strLine = sr.ReadLine()) != null) {
                        // Replace substitutes every occurrence on a line: "ver=(V)" with version
                        // "1.2" becomes "ver=1.2".
                        string strN = strLine.Replace(strVerTag, strRegFileVersion);
                        sw.WriteLine(strN);
                    }

                    sr.Close();
                    sw.Close();
                }
                Trace.WriteLine(String.Format("Path to REG file with new inserted version = {0}.", strFileOut));
                // This runs only after both streams are closed, so the file being merged is
                // complete.
                MergeRegFile(strFileOut);

            }
            catch(Exception e) {
                Trace.WriteLine(e.Message);
                CALogging1.WriteLogString(e.Message, strAppName);
            }
        }

        public void MergeRegFile(string strRegFile) {
        
            // A missing file is skipped with no trace or log entry.
            if(File.Exists(strRegFile)) {
                using(Process p = new Process()) {
                    try {
                        string regPath = Path.Combine(Environment.SystemDirectory, "Regedt32.exe");

                        Trace.WriteLine(String.Format("Path to Regedit = {0}.", regPath));
                        string Regcmdstring = "/s \"" + strRegFile + "\"";
                        Trace.WriteLine(String.Format("Path to Regedit CmdLine = {0}.", Regcmdstring));
                        p.StartInfo.FileName = regPath;
                        p.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                        p.StartInfo.Arguments = Regcmdstring;

                        p.StartInfo.UseShellExecute = false;
                        p.StartInfo.ErrorDialog     = true;
                        // Start returns without waiting, so the editor's exit code is never
                        // checked.
                        p.Start();
                        Trace.WriteLine(@"Process of merging REG file into registry has been started.");

                    }
                    catch(Exception e) {
                        Trace.WriteLine(e.Message);
                        CALogging1.WriteLogString(e.Message, strAppName);
                        p.Dispose();
                    }
                }
            }
        }
    }
}
