using System.Collections;
using System.Configuration.Install;
using NUnit.Framework;
using Sage.Services;

namespace MiscProducts.UnitTests
{
  public class CommitTest
  {
    [Test] public void CommitWritesFoundProductsOnly()
    {
      var installer = new MiscProductsInstaller { Context = new InstallContext() };
      foreach (string p in "MiscProductsXmlFile=MiscProducts.xml|productSuiteName=Job4|productVersion=9.2.0|commitalphaVersion=NotUsed|commitdescription=NotUsed|updateVersion= Update 1|SetActive=true".Split('|'))
        installer.Context.Parameters[p.Split('=')[0]] = p.Split('=')[1];
      installer.Commit(new Hashtable());
      Suite suite = new ProductManifest(true).GetSuite("Job4", "9.2");
      Product dt = suite.GetProduct("DT");
      Assert.That(new object[] { dt.CurrentVersion, dt.Version, dt.Active, suite.Products.Count }, Is.EqualTo(new object[] { "9.2.7.3", "9.2.0  Update 1", true, 1 }));
    }
  }
}
