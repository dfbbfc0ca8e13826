using System;
using System.IO;
using System.Diagnostics;

namespace CustomActionLogging
{
    public class CALogging
    {
        /// <summary>
        /// Closes the shared static writer and clears it, so the next message from any other live
        /// instance reopens the same file and appends to it.
        /// </summary>
        ~CALogging()
        {
            try {
                if (_LogFileStream != null) {
                    _LogFileStream.Close();
                    _LogFileStream = null;
                }
                return;
            }
            catch {
                return;
            }
        }
        public void WriteLogString(string strMessage, string strLogFileName){
            try {
                if (_LogFileStream == null && _strLogFile != null) {
                    // Closed by a collected instance: go on in the same file.
                    _LogFileStream = File.AppendText(_strLogFile);
                }
                if (_LogFileStream == null) {
                    string logFileName = strLogFileName + ".log";
                    _strLogFile = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), logFileName);
                    // CreateText overwrites any existing file of that name, so each process run
                    // starts a fresh log.
                    _LogFileStream = File.CreateText(_strLogFile);
                    _LogFileStream.WriteLine("****" + strLogFileName + " Log****");
                    _LogFileStream.Flush();
                }
                
                System.Diagnostics.Trace.WriteLine(strMessage);
                _LogFileStream.WriteLine(strMessage);
                // Flushed after every message so the file stays current if the process ends
                // abruptly.
                _LogFileStream.Flush();
            }
            catch (Exception e) {
                    
                Trace.WriteLine(string.Format("{0}.WriteLogString exception:\n{1}\n{2}", strLogFileName, e.Message, 
                                              e.StackTrace));
                // don't stop the processing of rows by throwing an exception. 
            }
        }

        static private string _strLogFile;
        /// <summary>
        /// Static, so every CALogging instance shares one writer and one file; only the first
        /// call's strLogFileName picks the file, and later names are ignored.
        /// </summary>
        static private StreamWriter _LogFileStream; 
    }
}
