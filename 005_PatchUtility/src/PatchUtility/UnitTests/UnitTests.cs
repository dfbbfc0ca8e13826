using System;
using Microsoft.Win32;
using NUnit.Framework;
using PatchUtility.UnitTests;
using Sage.Services;
using System.Configuration.Install;

namespace PatchUtility.UnitTests
{
	#region UnitTests class
	
	/// <summary>
	/// This test class is only to be used as a QA testing utility. No Build will ever
	/// utilize this logic to run reguarly.
	/// </summary>
  [TestFixture]
	public class UnitTests
  {
    /// <summary>
    /// Both tests call the public method directly, so Commit and Uninstall never run and
    /// Context.Parameters is not read.
    /// </summary>
    PatchUtilityInstaller _patchUtilityInstaller = new PatchUtilityInstaller();
    string _supportDir = "";
    //These parameters should be replaced with your own values.
    string _productSuiteName = "Solvinor Office";
    string _productSuiteVersion = "9.2.0";
    string _alphaVersion = "NotUsed";
    string _description = "NotUsed";
    /// <summary>
    /// The leading space is passed as given; it does not match DEFAULT_UPDATE, so it is appended to
    /// each product version, giving "9.2.0  Update 1".
    /// </summary>
    string _updateVersion = " Update 1";

		public UnitTests()
		{
			// This holds the path of the test assembly file itself, not a directory, and no test
			// reads it.
			_supportDir =  GetType().Assembly.Location;
		}

    /// <summary>
    /// you need to set your main project Accounting directory on your dev box. 
    /// </summary>
    [Test]
    public void WriteProductManifestOnInstallTest()
    {
      // A false return means the exception was caught inside the installer; the cause is only in
      // the temp log file.
      if (!(_patchUtilityInstaller.WriteProductManifestInfo(_productSuiteName, 
                                                             _productSuiteVersion, 
                                                             _alphaVersion, 
                                                             _description, 
                                                             _updateVersion)))
      {
        throw new Exception("WriteProductManifestInfo failed.  Check log file.");
      }
    }

    /// <summary>
    /// you need to set your main project Accounting directory on your dev box. 
    /// </summary>
    [Test]
    public void WriteProductManifestOnUnInstallTest()
    {
      // This passes the same arguments as the install test, because one write path serves both
      // Commit and Uninstall.
      if (!(_patchUtilityInstaller.WriteProductManifestInfo(_productSuiteName, 
                                                             _productSuiteVersion, 
                                                             _alphaVersion, 
                                                             _description, 
                                                             _updateVersion)))
      {
        throw new Exception("WriteProductManifestInfo failed.  Check log file.");
      }
    }

	}
	#endregion

}
