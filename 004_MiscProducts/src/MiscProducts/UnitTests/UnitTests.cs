/*
 * Calls MiscProductsInstaller.WriteProductManifestInfo directly with fixed suite data, and fails a
 * test by throwing when the call returns false. The relative XML name is resolved against the
 * shared folder read from the registry, so results depend on the machine running the tests.
 */
using System;
using NUnit.Framework;
using Sage.Services;

namespace MiscProducts.UnitTests
{
  [TestFixture] public class UnitTests
  {
    MiscProductsInstaller _miscProductsInstaller = new MiscProductsInstaller();
    string _xmlFile = "MiscProducts.xml";
    string _productSuiteName = "Timberline Office";
    string _productSuiteVersion = "9.2.0";
    string _alphaVersion = "NotUsed";
    string _description = "NotUsed";

    /// <summary>
    /// This value does not match DEFAULT_UPDATE, so each found product gets the version 9.2.0
    /// followed by a space and then this text, leading space included.
    /// </summary>
    string _updateVersion = " Update 1";

    [Test] public void WriteProductManifestOnInstallTest()
    {
      bool bResult = _miscProductsInstaller.WriteProductManifestInfo(_xmlFile, _productSuiteName, _productSuiteVersion, _alphaVersion, _description, _updateVersion);
      if (!bResult)
        throw new Exception("WriteProductManifestInfo failed.  Check log file.");
    }

    [Test] public void WriteProductManifestOnUnInstallTest()
    {
      bool bResult = _miscProductsInstaller.WriteProductManifestInfo(_xmlFile, _productSuiteName, _productSuiteVersion, _alphaVersion, _description, _updateVersion);
      if (!bResult)
        throw new Exception("WriteProductManifestInfo failed.  Check log file.");
    }
  }
}
