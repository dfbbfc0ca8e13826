/*
 * Exercises ParseAndReplaceVersion against an emulated registry kept in a temporary folder. A .reg
 * template in a support folder gets the version written into it and is merged, and bad input is
 * logged to SetVersionInPayrollRegFile.log under TEMP. The merge finishes after the call returns,
 * so the test polls the registry's files.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Win32;
using NUnit.Framework;

namespace SetVersionInPayrollRegFile.UnitTests
{
    [TestFixture]
    public class UnitTests
    {
        /// <summary>
        /// A fresh folder for each run keeps this emulated registry apart from any other run's.
        /// </summary>
        string _registry = Path.Combine(Path.GetTempPath(), "SetVersionRegistry" + Guid.NewGuid().ToString("N"));

        [OneTimeSetUp]
        public void UseOwnRegistry()
        {
            // Regedt32 (the stand-in on PATH) inherits this and merges into the same emulated registry.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", _registry);
        }

        [Test]
        public void ReplaceVersionInRegFileWritesTheVersionAndMergesTheFile()
        {
            string supportDir = Directory.CreateDirectory(Path.Combine(_registry, "support")).FullName;
            // Every "(V)" in LorvoLin.txt marks where the version goes. The Folder line holds two
            // of them, so the test shows that all are replaced, not only the first.
            File.WriteAllLines(Path.Combine(supportDir, "LorvoLin.txt"), new[] {
                "REGEDIT4", "", @"[HKEY_LOCAL_MACHINE\SOFTWARE\Timberline\Payroll]",
                "\"Version\"=\"(V)\"", "\"Folder\"=\"Payroll (V) (V)\"" });

            new ParseAndReplaceVersion().ReplaceVersionInRegFile(1, supportDir, "12.5");

            // The result is written to LorvoLin.reg beside the template.
            StringAssert.Contains("\"Folder\"=\"Payroll 12.5 12.5\"", File.ReadAllText(Path.Combine(supportDir, "LorvoLin.reg")));
            // The merge runs on after the call returns: wait for the stand-in to write the key.
            string values = Path.Combine(_registry, "LocalMachine/software/timberline/payroll/values.xml");
            // Polls up to 100 times at 100 ms, about 10 s in all, for the file that Mono's
            // registry keeps for the Payroll key under its lower-cased path.
            for (int i = 0; i < 100 && !File.Exists(values); i++) Thread.Sleep(100);
            // A further 200 ms gives the merge time to finish writing before the key is read.
            Thread.Sleep(200);
            Assert.AreEqual("12.5", Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Timberline\Payroll").GetValue("Version"));
        }

        [Test]
        public void EmptySupportDirectoryIsLoggedToTemp()
        {
            // An empty support folder is logged and the call returns normally.
            new ParseAndReplaceVersion().ReplaceVersionInRegFile(1, "", "12.5");

            StringAssert.Contains("Support directory string is null or empty.", ReadLog());
        }

        [Test]
        public void LoggingGoesOnAfterAnotherInstanceIsCollected()
        {
            // The instance is made and dropped in its own frame, so the collector can finalize it
            // before the next instance logs.
            LogFromInstanceLeftToCollector();
            GC.Collect();
            GC.WaitForPendingFinalizers();
            int before = Regex.Matches(ReadLog(), "null or empty").Count;

            // null takes the same path as an empty string.
            new ParseAndReplaceVersion().ReplaceVersionInRegFile(1, null, "12.5");

            // Exactly one new "null or empty" entry shows that logging still works after another
            // instance has been finalized.
            Assert.AreEqual(before + 1, Regex.Matches(ReadLog(), "null or empty").Count);
        }

        /// <summary>
        /// Without NoInlining, the instance could stay reachable from the test's own frame and
        /// escape the collection.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void LogFromInstanceLeftToCollector()
        {
            new ParseAndReplaceVersion().ReplaceVersionInRegFile(1, "", "12.5");
        }

        static string ReadLog()
        {
            string log = Path.Combine(Environment.GetEnvironmentVariable("TEMP"), "SetVersionInPayrollRegFile.log");
            // FileShare.ReadWrite lets the log be opened even while a writer still holds it.
            using (var reader = new StreamReader(new FileStream(log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                return reader.ReadToEnd();
        }
    }
}
