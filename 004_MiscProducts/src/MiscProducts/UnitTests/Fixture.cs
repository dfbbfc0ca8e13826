using System;
using System.IO;
using Microsoft.Win32;
using NUnit.Framework;

namespace MiscProducts.UnitTests
{
  /// <summary>
  /// Own registry and shared folder: "Shared Directory" names a folder holding MiscProducts.xml and
  /// DocXfer.dll (this assembly, file version 9.2.7.3); crview.dll is missing.
  /// </summary>
  [SetUpFixture] public class Fixture
  {
    [OneTimeSetUp] public void SetUp()
    {
      string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), shared = Path.Combine(dir, "shared");
      Directory.CreateDirectory(shared);
      Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
      Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Timberline\General").SetValue("Shared Directory", shared);
      File.Copy("MiscProductsTestData.xml", Path.Combine(shared, "MiscProducts.xml"));
      File.Copy(GetType().Assembly.Location, Path.Combine(shared, "DocXfer.dll"));
    }
  }
}
