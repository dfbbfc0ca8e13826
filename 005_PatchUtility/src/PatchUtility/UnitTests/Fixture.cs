using System;
using System.IO;
using Microsoft.Win32;
using NUnit.Framework;

namespace PatchUtility.UnitTests
{
  /// <summary>
  /// Own registry and folder, both "System Directory" and "Shared Directory": AccActivation.xml in its
  /// WinInst folder (the workstation place); TS.dll and GL.dll (this assembly, 9.2.7.3), EQ.dll missing;
  /// a manifest whose suite Job5 9.2 holds TN.
  /// </summary>
  [SetUpFixture] public class Fixture
  {
    [OneTimeSetUp] public void SetUp()
    {
      string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
      Directory.CreateDirectory(Path.Combine(dir, "WinInst"));
      Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
      RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Timberline\General");
      key.SetValue("System Directory", dir);
      key.SetValue("Shared Directory", dir);
      File.Copy("AccActivationTestData.xml", Path.Combine(dir, "WinInst", "AccActivation.xml"));
      File.Copy(GetType().Assembly.Location, Path.Combine(dir, "TS.dll"));
      File.Copy(GetType().Assembly.Location, Path.Combine(dir, "GL.dll"));
      File.WriteAllText(Path.Combine(dir, "ProductManifest.xml"), "<ProductManifest><Suites><Suite Name=\"Job5\" Version=\"9.2\"><Products><Product ProductName=\"TN\" /></Products></Suite></Suites></ProductManifest>");
    }
  }
}
