/*
 * Installer that records miscellaneous products in a product manifest during Commit and Uninstall.
 * Both hooks read setup context parameters and pass them to WriteProductManifestInfo. That method
 * loads a product list from an XML file in the shared folder and finds or creates the named suite
 * in the manifest. It then looks for each product's version-info file at its given path and in the
 * accounting, estimating and shared folders taken from HKLM registry values. Found products are
 * marked active and stamped with file and suite versions, and then the manifest is saved. Every
 * step logs through WriteLogString, which reopens and closes a log file in TEMP for each message.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.IO;
using System.Collections;
using System.Diagnostics;

using Microsoft.Win32;
using zenneLin;

namespace Sage.Services
{
  /// <summary>
  /// Installer that writes the miscellaneous products' information to the product manifest.
  /// </summary>
  [RunInstaller(true)]
  public class MiscProductsInstaller : System.Configuration.Install.Installer
  {
    /// <summary>
    /// Designer container, created in InitializeComponent and released in Dispose.
    /// </summary>
    private System.ComponentModel.Container components;
    private string _strLogFile;
    /// <summary>
    /// Open only during a single WriteLogString call, and reset to null afterwards so the next call
    /// reopens the file.
    /// </summary>
    private System.IO.StreamWriter _LogFileStream = null;
    /// <summary>
    /// Update text that means no update: when the updateVersion parameter matches it, ignoring
    /// case, product versions carry no update suffix.
    /// </summary>
    public static readonly string DEFAULT_UPDATE = "Update 000";

    /// <summary>
    /// When the XML names TS, an existing manifest product named TN is reused, and a new TS product
    /// is stored under the TN name.
    /// </summary>
    public static readonly string TS_Product_Name = "TS";
    public static readonly string TN_Product_Name = "TN";

    public MiscProductsInstaller()
    {
      // This call is required by the Designer installer.
      InitializeComponent();
    }

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      // Disposes the designer container only on explicit disposal, not when called from a
      // finalizer.
      if( disposing && components != null )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Opens the log file in TEMP, creating it when absent and appending to it otherwise, and does
    /// nothing if a writer is already open. If TEMP is unset, Path.Combine throws, and
    /// WriteLogString catches that.
    /// </summary>
    private void InitStreamWriter()
    {
      if (_LogFileStream == null)
      {
        string logRoot = System.Environment.GetEnvironmentVariable("TEMP");
        _strLogFile = System.IO.Path.Combine(logRoot, "Timberline Product Manifest Writer.log");

        if (!System.IO.File.Exists(_strLogFile))
        {
          _LogFileStream = System.IO.File.CreateText(_strLogFile);
        }
        else
        {
          _LogFileStream = System.IO.File.AppendText(_strLogFile);
        }
      }
    }

    /// <summary>
    /// Writes the strMessage to the log file.
    /// </summary>
    /// <param name="strMessage"></param>
    private void WriteLogString(string strMessage)
    {
      // A failure to open or write the log is reported only through Trace.
      try
      {
        InitStreamWriter();
        System.Diagnostics.Trace.WriteLine(strMessage);

        _LogFileStream.WriteLine(strMessage);
      }
      catch (Exception e)
      {
        System.Diagnostics.Trace.WriteLine(String.Format(
            "MiscProductsInstaller.WriteLogString exception:\n{0}\n{1}",
            e.Message, e.StackTrace));
      }
      finally
      {
        // Closing after every message releases the file between writes; nulling the field makes
        // InitStreamWriter open it again on the next call.
        if (_LogFileStream != null)
        {
          _LogFileStream.Flush();
          _LogFileStream.Close();
          _LogFileStream = null;
        }
      }
    }

    /// <summary>
    /// Writes the context parameters to the log file.
    /// </summary>
    private void TraceContextParameters()
    {
      try
      {
        WriteLogString("****Context Parameters for MiscProductsInstaller:");

        IEnumerator parmEnumerator;
        // Each key/value pair from the installer context becomes one log line, so each pair
        // reopens the log file.
        for (parmEnumerator = Context.Parameters.GetEnumerator(); parmEnumerator.MoveNext(); )
        {
          DictionaryEntry entry = (DictionaryEntry)parmEnumerator.Current;
          WriteLogString(String.Format("Key: {0} Value: {1}", entry.Key, entry.Value));
        }
      }
      catch (Exception exc)
      {
        WriteLogString(String.Format("Exception when writing Context Parameters: {0}",
            exc.Message));
      }
    }

    /// <summary>
    /// Reads the accounting folder from the General key. When a WSInstallMode value exists,
    /// Workstation Directory is used; otherwise Workstation System Directory is tried, then System
    /// Directory. Returns empty when the key or the chosen value is missing or the read throws.
    /// </summary>
    public string GetAccountingFolder()
    {
      Trace.WriteLine("=> Sage.Services.MiscProductsInstaller.GetAccountingFolder()");

      string accountingFolder = String.Empty;
      try
      {
        using (RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Timberline\\General"))
        {
          if (softwareKey != null)
          {
            object wsMode = null;
            // Workstation Mode
            wsMode = softwareKey.GetValue("WSInstallMode");
            // Only the presence of the WSInstallMode value decides the branch; its content is
            // never read.
            if (wsMode != null)
            {
              wsMode = softwareKey.GetValue("Workstation Directory");
              if (wsMode != null)
              {
                WriteLogString("Retrieving the Accounting folder from the Workstation Directory registry key.");
                accountingFolder = wsMode.ToString();
              }
            }
            else
            {
              wsMode = softwareKey.GetValue("Workstation System Directory");
              if (wsMode == null)
              {
                wsMode = softwareKey.GetValue("System Directory");
                if (wsMode != null)
                {
                  WriteLogString("Retrieving the Accounting folder from the System Directory registry key.");
                  accountingFolder = wsMode.ToString();
                }
              }
              else
              {
                WriteLogString("Retrieving the Accounting folder from the Workstation System Directory registry key.");
                accountingFolder = wsMode.ToString();
              }
            }
          }
        }
      }
      catch (Exception exc)
      {
        WriteLogString(String.Format("Exception in GetAccountingFolder: {0}\n{1}",
            exc.Message, exc.StackTrace));
      }

      Trace.WriteLine("<= Sage.Services.MiscProductsInstaller.GetAccountingFolder()");
      return accountingFolder;
    }

    /// <summary>
    /// Returns the InstallationPath value, or empty when the key or value is missing or the read
    /// throws; the empty case is written to the log.
    /// </summary>
    public string GetEstimatingFolder()
    {
      Trace.WriteLine("=> MiscProductsInstaller.GetEstimatingFolder()");

      string estimatingFolder = String.Empty;

      try
      {
        using (RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Timberline\\General"))
        {
          if (softwareKey != null)
          {
            object installPath = softwareKey.GetValue("InstallationPath");
            if (installPath != null)
            {
              estimatingFolder = installPath.ToString();
            }
          }
        }
      }
      catch (Exception exc)
      {
        WriteLogString(String.Format("Exception in GetEstimatingFolder: {0}\n{1}",
            exc.Message, exc.StackTrace));
      }

      if (string.Empty == estimatingFolder)
      {
        WriteLogString("estimatingFolder is empty or null");
      }
      Trace.WriteLine("<= MiscProductsInstaller.GetEstimatingFolder()");
      return estimatingFolder;
    }

    /// <summary>
    /// Shared Directory value from the General key. A missing value makes GetValue return null, and
    /// ToString then throws; the catch turns that into an empty result. Path.Combine with an empty
    /// folder leaves the file name relative.
    /// </summary>
    public string GetSharedFolder()
    {
      string _sharedFolder = string.Empty;

      try
      {
        using (RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Timberline\\General"))
        {
          if (softwareKey != null)
          {
            _sharedFolder = softwareKey.GetValue("Shared Directory").ToString();
          }
        }
      }
      catch (Exception exc)
      {
        WriteLogString(String.Format("Exception in GetSharedFolder: {0}",
            exc.Message));
      }
      return _sharedFolder;
    }

    /// <summary>
    /// Returns true after the manifest is saved, and false if any step throws. Save is the last
    /// step, so a failure means nothing is saved. strProductSuiteVersion must parse as
    /// System.Version, or the call returns false.
    /// </summary>
    public bool WriteProductManifestInfo(string strXmlFile, string strProductSuiteName, string strProductSuiteVersion, string strAlphaVersion, string strDescription, string strUpdateVersion)
    {
      Trace.WriteLine("=> Sage.Services.MiscProductsInstaller.WriteProductManifestInfo()");

      bool status = true;
      bool bHaveTSProduct = false;

      try
      {
        string productLocation = string.Empty;

        // Path.Combine keeps strXmlFile as is when it is already an absolute path.
        strXmlFile = System.IO.Path.Combine(GetSharedFolder(), strXmlFile);
        WriteLogString(String.Format("strXmlFile='{0}'", strXmlFile));

        MiscProductInfo miscProdInfo = MiscProductInfo.DeSerialize(strXmlFile);
        WriteLogString(String.Format("miscProdInfo={0}", miscProdInfo.ToString()));

        ProductManifest manifest = new ProductManifest(true);
        WriteLogString(String.Format("manifest={0}", manifest.ToString()));

        // Suites are keyed by major.minor only: 9.2.0 gives 9.2, so every 9.2.x version maps to
        // the same suite.
        Version v = new Version(strProductSuiteVersion);
        string strSuiteVersion = string.Format("{0}.{1}", v.Major, v.Minor);

        WriteLogString(String.Format("Product Suite Name: {0}", strProductSuiteName));
        WriteLogString(String.Format("Product Suite Version: {0}", strSuiteVersion));
        bool suiteExists = true;
        // Looks up the suite by name and the two-part version; null means this suite version is
        // not yet in the manifest.
        Suite featureSuite = manifest.GetSuite(strProductSuiteName, strSuiteVersion);
        if (featureSuite == null)
        {
          suiteExists = false;
          featureSuite = new Suite();
          WriteLogString("checking the two special-build parameters to see if we need to write them to the manifest.");
          // NotUsed in both parameters leaves a new suite's AlphaVersion and Description as the
          // Suite constructor set them.
          if (strAlphaVersion == "NotUsed" && strDescription == "NotUsed")
          {
            WriteLogString("The 2 special parameters are not being used or written to the manifest.");
          }
          else
          {
            WriteLogString("Adding the special parameters to the manifest.");
            featureSuite.AlphaVersion = strAlphaVersion;
            featureSuite.Description = strDescription;
          }
        }
        else
        {
          WriteLogString(String.Format("Found Suite:\t\t\t {0}\t\t{1}", featureSuite.Name, featureSuite.Version));
          // For an existing suite there are four cases. Matching values are left alone. Stored
          // empties with NotUsed passed count as matching. NotUsed passed clears any stored
          // values. Otherwise the new pair overwrites the stored one.
          if (featureSuite.AlphaVersion == strAlphaVersion && featureSuite.Description == strDescription)
          {
            WriteLogString("Suite alpha version and description are the same.");
          }
          else if (featureSuite.AlphaVersion == "" && featureSuite.Description == "" &&
                   strAlphaVersion == "NotUsed" && strDescription == "NotUsed")
          {
            WriteLogString("Suite alpha version and description are empty.");
          }
          else if (strAlphaVersion == "NotUsed" && strDescription == "NotUsed")
          {
            WriteLogString("The 2 special parameters are not being used or written to the manifest, setting them back to empty.");
            featureSuite.AlphaVersion = "";
            featureSuite.Description = "";
          }
          else
          {
            WriteLogString("Adding the special parameters to the manifest.");
            featureSuite.AlphaVersion = strAlphaVersion;
            featureSuite.Description = strDescription;
          }
        }
        // Set for both new and found suites; for a found suite they equal the keys used in the
        // lookup.
        featureSuite.Name = strProductSuiteName;
        featureSuite.Version = strSuiteVersion;

        if (suiteExists == false)
        {
          WriteLogString(String.Format("Adding Suite:\t\t\t {0}\t\t{1}", featureSuite.Name, featureSuite.Version));
          manifest.Suites.Add(featureSuite);
        }

        // Each XML entry is handled on its own, with isProductFound and productLocation reset for
        // it.
        foreach (FeatureMiscProduct featureMiscProduct in miscProdInfo.FeatureMiscProducts)
        {
          WriteLogString(string.Format("Checking Product Name:\t\t\t{0}", featureMiscProduct.ProductName));
          bool isProductFound = false;
          // Search order is the path as written, then the accounting, estimating and shared
          // folders. The first existing file wins, and productLocation keeps that path for reading
          // its version.
          productLocation = featureMiscProduct.VersionInfoFile;

          //1) check if the file in the xml path exists
          WriteLogString(String.Format("Searching for file: {0}", productLocation));
          if (File.Exists(productLocation) == true)
          {
            WriteLogString(String.Format("Found file: {0}", productLocation));
            isProductFound = true;
          }
          else
          {
            WriteLogString(String.Format("File NOT found: {0}", productLocation));
          }

          //2) Accounting
          if (isProductFound == false)
          {
            // The registry is read again for every product; an empty folder makes this path the
            // bare relative name.
            productLocation = Path.Combine(GetAccountingFolder(), featureMiscProduct.VersionInfoFile);
            WriteLogString(String.Format("Searching for file: {0}", productLocation));
            if (File.Exists(productLocation) == true)
            {
              WriteLogString(String.Format("Found file: {0}", productLocation));
              isProductFound = true;
            }
            else
            {
              WriteLogString(String.Format("File NOT found: {0}", productLocation));
            }
          }

          //3) Estimating
          if (isProductFound == false)
          {
            productLocation = Path.Combine(GetEstimatingFolder(), featureMiscProduct.VersionInfoFile);
            WriteLogString(String.Format("Searching for file: {0}", productLocation));
            if (File.Exists(productLocation) == true)
            {
              WriteLogString(String.Format("Found file: {0}", productLocation));
              isProductFound = true;
            }
            else
            {
              WriteLogString(String.Format("File NOT found: {0}", productLocation));
            }
          }

          //4) Shared
          if (isProductFound == false)
          {
            productLocation = Path.Combine(GetSharedFolder(), featureMiscProduct.VersionInfoFile);
            WriteLogString(String.Format("Searching for file: {0}", productLocation));
            if (File.Exists(productLocation) == true)
            {
              WriteLogString(String.Format("Found file: {0}", productLocation));
              isProductFound = true;
            }
            else
            {
              WriteLogString(String.Format("File NOT found: {0}", productLocation));
            }
          }

          bool productExists = true;
          // If TS is not in the suite, an existing TN product is used in its place, and
          // bHaveTSProduct records that.
          Product featureProduct = featureSuite.GetProduct(featureMiscProduct.ProductName);
          if ((featureProduct == null) && (string.Compare(featureMiscProduct.ProductName, TS_Product_Name, true) == 0))
          {
            featureProduct = featureSuite.GetProduct(TN_Product_Name);
            if (featureProduct != null)
            {
              bHaveTSProduct = true;
            }
          }
          if (featureProduct == null)
          {
            productExists = false;
            featureProduct = new Product();
          }
          else
          {
            if (bHaveTSProduct == false)
            {
              WriteLogString(String.Format("Found Product:\t\t\t {0}", featureMiscProduct.ProductName));
            }
            else
            {
              WriteLogString(String.Format("Found Product:\t\t\t {0}", TN_Product_Name));
            }
          }

          if (bHaveTSProduct == true)
          {
            // Keeps the reused entry named TN and clears the flag so the next XML entry starts
            // without it.
            featureProduct.ProductName = TN_Product_Name;
            bHaveTSProduct = false;
          }
          else
          {
            featureProduct.ProductName = featureMiscProduct.ProductName;
          }

          featureProduct.ProductDescription = featureMiscProduct.ProductDescription;
          // Active starts false. LeaveActiveOnUninstall keeps a product active even when its file
          // is not found, and finding the file sets it active in every case.
          featureProduct.Active = false;
          if (featureMiscProduct.LeaveActiveOnUninstall == true)
          {
            featureProduct.Active = true;
          }

          // When no file is found, the version fields are not touched, and a product that was not
          // already in the suite is not added.
          if (isProductFound == true)
          {
            featureProduct.Active = true;

            FileVersionInfo fv = FileVersionInfo.GetVersionInfo(productLocation);
            // Builds CurrentVersion from the four parts of the file's own version resource, for
            // example 12.0.345.6.
            featureProduct.CurrentVersion = String.Format("{0}.{1}.{2}.{3}",
                                                      fv.FileMajorPart,
                                                      fv.FileMinorPart,
                                                      fv.FileBuildPart,
                                                      fv.FilePrivatePart);

            string sUpdateVersion;
            string updateToDefault = DEFAULT_UPDATE;
            // The comparison ignores case, so "update 000" also means no update.
            if (string.Compare(strUpdateVersion, updateToDefault, true) == 0)
            {
              sUpdateVersion = string.Empty;
            }
            else
            {
              sUpdateVersion = strUpdateVersion;
            }

            // A null or empty update, or a match with DEFAULT_UPDATE, gives the three-part suite
            // version, for example 9.2.0. Otherwise the update text is appended after a space, as
            // in "9.2.0 Update 1".
            if (string.IsNullOrEmpty(sUpdateVersion))
            {
              featureProduct.Version = String.Format("{0}.{1}.{2}", v.Major, v.Minor, v.Build);
            }
            else
            {
              featureProduct.Version = String.Format("{0}.{1}.{2} {3}", v.Major, v.Minor, v.Build, sUpdateVersion);
            }

            WriteLogString(String.Format("File: {0}\t\t\tVersion Info: {1}", productLocation, fv.FileVersion));

            // A new product named TS in the XML is stored as TN, which matches the fallback lookup
            // above.
            if (productExists == false)
            {
              WriteLogString(String.Format("Adding product to suite:\t\t\t {0}", featureProduct.ProductName));
              if (string.Compare(featureProduct.ProductName, TS_Product_Name, true) == 0)
              {
                featureProduct.ProductName = TN_Product_Name;
              }
              featureSuite.Products.Add(featureProduct);
            }
          }
        }
        WriteLogString("Saving product manifest - MiscProductsInstaller");
        // The manifest is saved once, after all entries are processed; an exception earlier in the
        // loop skips the save.
        manifest.Save();
      }
      catch (Exception e2)
      {
        WriteLogString(String.Format("Exception thrown in MiscProductsInstaller.WriteProductManifestInfo(): {0}\r\n{1}", e2.Message, e2.StackTrace));
        status = false;
      }
      return status;
    }

    /// <summary>
    /// Designer initialization; it only creates the container that Dispose releases.
    /// </summary>
    private void InitializeComponent()
    {
      components = new Container();
    }

    /// <summary>
    /// Install/update product in ProductManifest.xml.
    /// </summary>
    /// <param name="savedState"></param>
    public override void Commit(IDictionary savedState)
    {
      // Reads the setup parameters and updates the manifest. Failures show only in the log:
      // exceptions are caught here, and the boolean result of WriteProductManifestInfo is not
      // used.
      try
      {
        TraceContextParameters();

        string MiscProductsXmlFile = Context.Parameters["MiscProductsXmlFile"];
        // This joins the XML name to the shared folder, and WriteProductManifestInfo joins it
        // again. When the shared folder is absolute, the second Path.Combine leaves this path
        // unchanged.
        MiscProductsXmlFile = System.IO.Path.Combine(GetSharedFolder(), MiscProductsXmlFile);
        string strProductSuiteName = Context.Parameters["productSuiteName"];

        string strProductSuiteVersion = Context.Parameters["productVersion"];
        // Uninstall reads the same commit-prefixed keys for the special-build values.
        string strAlphaVersion = Context.Parameters["commitalphaVersion"];
        string strDescription = Context.Parameters["commitdescription"];
        string strUpdateVersion = Context.Parameters["updateVersion"];
        bool bSetActive = Convert.ToBoolean(Context.Parameters["SetActive"]);

        WriteProductManifestInfo(MiscProductsXmlFile, strProductSuiteName, strProductSuiteVersion, strAlphaVersion, strDescription, strUpdateVersion);
      }
      catch (Exception exc)
      {
        WriteLogString(String.Format("Exception thrown in Commit: {0}", exc.Message));
      }
      finally
      {
        // base.Commit runs in finally, so it runs whether or not the manifest update succeeds.
        base.Commit(savedState);
      }
    }

    /// <summary>
    /// Updates the product entries in ProductManifest.xml on uninstall.
    /// </summary>
    /// <param name="savedState"></param>
    public override void Uninstall(IDictionary savedState)
    {
      // Runs the same manifest update as Commit. Products whose version-info files can no longer
      // be found become inactive unless LeaveActiveOnUninstall is set, and their version fields
      // keep their old values.
      try
      {
        TraceContextParameters();

        string MiscProductsXmlFile = Context.Parameters["MiscProductsXmlFile"];
        MiscProductsXmlFile = System.IO.Path.Combine(GetSharedFolder(), MiscProductsXmlFile);
        string strProductSuiteName = Context.Parameters["productSuiteName"];

        string strProductSuiteVersion = Context.Parameters["productVersion"];

        string strAlphaVersion = Context.Parameters["commitalphaVersion"];
        string strDescription = Context.Parameters["commitdescription"];
        string strUpdateVersion = Context.Parameters["updateVersion"];
        bool bSetActive = Convert.ToBoolean(Context.Parameters["SetActive"]);

        WriteProductManifestInfo(MiscProductsXmlFile, strProductSuiteName, strProductSuiteVersion, strAlphaVersion, strDescription, strUpdateVersion);
      }
      catch (Exception exc)
      {
        WriteLogString(String.Format("Exception thrown in Uninstall: {0}", exc.Message));
      }
      finally
      {
        // base.Uninstall runs in finally, so the base uninstall proceeds even when the manifest
        // update throws.
        base.Uninstall(savedState);
      }
    }
  }
}
