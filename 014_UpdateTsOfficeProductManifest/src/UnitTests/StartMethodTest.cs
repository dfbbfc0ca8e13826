/*
 * Checks UpdateTsOfficeProductManifest's entry point twice: once in-process with six arguments
 * against a private registry and folder, and once as a separate mono process with too few
 * arguments.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using NUnit.Framework;
using Sage.Services;

namespace UpdateTsOfficeProductManifest.UnitTests
{
  public class StartMethodTest
  {
    /// <summary>
    /// Own registry and folder (System and Shared Directory): MiscProducts.xml, AccActivation.xml in
    /// WinInst, DocXfer.dll and TS.dll (this assembly), a manifest holding the suite at 9.1.
    /// </summary>
    [Test] public void SixArgumentsWriteSuiteAndSIMVersionAndDeactivateOtherVersion()
    {
      string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
      Directory.CreateDirectory(Path.Combine(dir, "WinInst"));
      // Points Mono's emulated registry into the temporary folder, so the General key written next
      // belongs to this test alone.
      Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
      RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Timberline\General");
      key.SetValue("System Directory", dir);
      key.SetValue("Shared Directory", dir);
      File.Copy("MiscProductsTestData.xml", Path.Combine(dir, "MiscProducts.xml"));
      File.Copy("AccActivationTestData.xml", Path.Combine(dir, "WinInst", "AccActivation.xml"));
      File.Copy(GetType().Assembly.Location, Path.Combine(dir, "DocXfer.dll"));
      File.Copy(GetType().Assembly.Location, Path.Combine(dir, "TS.dll"));
      // The existing manifest holds suite Job14 at 9.1 with TN active; after the run, that entry
      // is expected to be inactive.
      File.WriteAllText(Path.Combine(dir, "ProductManifest.xml"), "<ProductManifest><Suites><Suite Name=\"Job14\" Version=\"9.1\"><Products><Product ProductName=\"TN\" Active=\"true\" /></Products></Suite></Suites></ProductManifest>");

      int exitCode = new StartClass().StartMethod(new[] { "9.2.0.195", "Job14", "MiscProducts.xml", "Accounting", "Update 000", dir });
      ProductManifest manifest = new ProductManifest(true);
      Suite suite = manifest.GetSuite("Job14", "9.2");
      // Putting all six results in one array lets a single assertion compare them together.
      Assert.That(new object[] { exitCode, suite.GetProduct("DT").CurrentVersion, suite.GetProduct("TN").CurrentVersion, suite.Products.Count, ((SIMManagedProduct)suite.SIMManagedProducts[0]).Version, manifest.GetSuite("Job14", "9.1").GetProduct("TN").Active },
        Is.EqualTo(new object[] { 0, "9.2.7.3", "9.2.7.3", 2, "9.2.0.195.0", false }));
    }

    [Test] public void ProgramWithWrongNumberOfArgumentsExitsWithInvalidNumberOfParams()
    {
      // Passes three arguments instead of six, and the exit code must equal the enum's
      // InvalidNumberOfParams value.
      Process program = Process.Start(new ProcessStartInfo("mono", "UpdateTsOfficeProductManifest.exe 9.2.0.195 Job14 MiscProducts.xml") { UseShellExecute = false });
      program.WaitForExit();
      Assert.That(program.ExitCode, Is.EqualTo((int)StartClass.exitCodeEnum.InvalidNumberOfParams));
    }
  }
}
