/*
 * Runs PatchUtilityInstaller's Install and then Commit, sharing one state table. It then reloads
 * the manifest to see what was written to the Fixture's Job5 9.2 suite, which already holds TN.
 */
using System.Collections;
using System.Configuration.Install;
using NUnit.Framework;
using Sage.Services;

namespace PatchUtility.UnitTests
{
  public class CommitTest
  {
    static Suite Commit(string alphaVersion, string description)
    {
      var installer = new PatchUtilityInstaller { Context = new InstallContext() };
      foreach (string p in ("productSuiteName=Job5|productVersion=9.2.0|alphaVersionfromCommitAction=" + alphaVersion + "|descriptionfromCommitAction=" + description + "|updateVersion=Update 000|SetActive=true").Split('|'))
        installer.Context.Parameters[p.Split('=')[0]] = p.Split('=')[1];
      // The same Hashtable goes first to Install and then to Commit, the order in which an
      // installer runs them.
      var state = new Hashtable();
      installer.Install(state);
      installer.Commit(state);
      return new ProductManifest(true).GetSuite("Job5", "9.2");
    }

    [Test] public void CommitWritesInstallableAppsWithVersionFileKeepingTN()
    {
      Suite suite = Commit("NotUsed", "NotUsed");
      Product tn = (Product)suite.Products[0];
      Assert.That(new object[] { tn.ProductName, tn.CurrentVersion, tn.Version, tn.Active, suite.Products.Count }, Is.EqualTo(new object[] { "TN", "9.2.7.3", "9.2.0", true, 1 }));
    }

    [Test] public void SpecialBuildOntoSuiteWithoutOneWritesItsValues()
    {
      // This first commit makes sure Job5 exists before the special-build values are committed
      // onto it.
      Commit("NotUsed", "NotUsed");
      Suite suite = Commit("A", "Special build");
      Assert.That(suite.AlphaVersion + "/" + suite.Description, Is.EqualTo("A/Special build"));
    }
  }
}
