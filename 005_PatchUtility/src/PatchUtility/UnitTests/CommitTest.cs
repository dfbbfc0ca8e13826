using System.Collections;
using System.Configuration.Install;
using NUnit.Framework;
using Sage.Services;

namespace PatchUtility.UnitTests
{
  public class CommitTest
  {
    [Test] public void CommitWritesInstallableAppsWithVersionFileKeepingTN()
    {
      var installer = new PatchUtilityInstaller { Context = new InstallContext() };
      foreach (string p in "productSuiteName=Job5|productVersion=9.2.0|alphaVersionfromCommitAction=NotUsed|descriptionfromCommitAction=NotUsed|updateVersion=Update 000|SetActive=true".Split('|'))
        installer.Context.Parameters[p.Split('=')[0]] = p.Split('=')[1];
      var state = new Hashtable();
      installer.Install(state);
      installer.Commit(state);
      Suite suite = new ProductManifest(true).GetSuite("Job5", "9.2");
      Product tn = (Product)suite.Products[0];
      Assert.That(new object[] { tn.ProductName, tn.CurrentVersion, tn.Version, tn.Active, suite.Products.Count }, Is.EqualTo(new object[] { "TN", "9.2.7.3", "9.2.0", true, 1 }));
    }
  }
}
