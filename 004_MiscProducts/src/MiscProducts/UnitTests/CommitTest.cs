/*
 * Runs the MiscProducts installer's Commit with a set of parameters, then reloads the manifest
 * from disk to check what was written. Both tests write to the one ProductManifest.xml in the
 * Fixture's shared folder, so each test uses its own suite name.
 */
using System.Collections;
using System.Configuration.Install;
using NUnit.Framework;
using Sage.Services;

namespace MiscProducts.UnitTests
{
  public class CommitTest
  {
    static Suite Commit(string suiteName, string alphaVersion, string description)
    {
      var installer = new MiscProductsInstaller { Context = new InstallContext() };
      // Each pipe-separated pair becomes a context parameter, and the value is only the text after
      // the first '='. The leading space of " Update 1" is kept, which is why the expected Version
      // has two spaces.
      foreach (string p in ("MiscProductsXmlFile=MiscProducts.xml|productSuiteName=" + suiteName + "|productVersion=9.2.0|commitalphaVersion=" + alphaVersion + "|commitdescription=" + description + "|updateVersion= Update 1|SetActive=true").Split('|'))
        installer.Context.Parameters[p.Split('=')[0]] = p.Split('=')[1];
      installer.Commit(new Hashtable());
      return new ProductManifest(true).GetSuite(suiteName, "9.2");
    }

    [Test] public void CommitWritesFoundProductsOnly()
    {
      Suite suite = Commit("Job4", "NotUsed", "NotUsed");
      Product dt = suite.GetProduct("DT");
      Assert.That(new object[] { dt.CurrentVersion, dt.Version, dt.Active, suite.Products.Count }, Is.EqualTo(new object[] { "9.2.7.3", "9.2.0  Update 1", true, 1 }));
    }

    [Test] public void SpecialBuildOntoSuiteWithoutOneWritesItsValues()
    {
      // This first commit makes sure Job4Special exists before the special-build values are
      // committed onto it.
      Commit("Job4Special", "NotUsed", "NotUsed");
      Suite suite = Commit("Job4Special", "A", "Special build");
      Assert.That(suite.AlphaVersion + "/" + suite.Description, Is.EqualTo("A/Special build"));
    }
  }
}
