using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

#region MSIActivationAccessor
using tsMsiActivationAccessor;
#endregion

#region AccActivationObjects
using zenneLin;
#endregion 

namespace Sage.Services
{
  /// <summary>
  /// This attribute makes InstallUtil and MSI custom actions create this installer and call Commit
  /// and Uninstall.
  /// </summary>
  [RunInstaller(true)]
  public class PatchUtilityInstaller : System.Configuration.Install.Installer
  {
    #region Member Variables
    private System.ComponentModel.Container components = null;
    private string _strLogFile;
    private StreamWriter _LogFileStream;
    /// <summary>
    /// A value that matches this, ignoring case, counts as "no update", and only Major.Minor.Build
    /// is written.
    /// </summary>
    public static readonly string DEFAULT_UPDATE = "Update 000";

    public static readonly string TS_Product_Name = "TS";
    /// <summary>
    /// Products listed under TN are matched to an installed app named TS, so older manifests that
    /// hold TN still line up.
    /// </summary>
    public static readonly string TN_Product_Name = "TN";

    #endregion
    //----------------------------------------------------------------------
    /// <summary>
    /// Initializes a new instance of the <see cref="PatchUtilityInstaller"/> class.
    /// </summary>
    public PatchUtilityInstaller()
		{
			// This call is required by the Designer.
			InitializeComponent();

			// Hook up the event handler for resolving assemblies.
			// We need to do this to get the advantage of loadfrom.
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);
    }
    //----------------------------------------------------------------------
    ~PatchUtilityInstaller()
    {
      try
      {
        // WriteLogString closes and clears the stream after each message, so this is normally null
        // here.
        if (_LogFileStream != null)
        {
          _LogFileStream.Close();
        }
      }
      catch
      {
      }
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose( bool disposing )
    {
      if( disposing && components != null )
      {
        components.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Implements the event handler for resolving assemblies.
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="args"></param>
    /// <returns></returns>
    Assembly ResolveAssembly(object sender, ResolveEventArgs args)
    {
      try
      {
        WriteLogString("Inside ResolveAssembly in PatchUtilityInstaller.");
        // The first comma-separated part of the display name is the simple assembly name, which
        // becomes the file name.
        string[] assemblyPart = args.Name.Split(new char[] { ',' });
        string strDLL = Path.Combine(Path.GetDirectoryName(this.GetType().Assembly.Location), assemblyPart[0]);

        // ".dll" is appended to the whole simple name, dots included, so an XmlSerializers request
        // loads the serializer assembly, not the main one.
        strDLL = string.Format("{0}.dll", strDLL);
        WriteLogString(string.Format("ResolveAssembly path: {0}", strDLL));
        // Only the folder of this installer's own assembly is searched; a missing file is logged
        // and null returned, so the runtime reports the failure.
        return Assembly.LoadFrom(strDLL);
      }
      catch (Exception ex)
      {
        WriteLogString(string.Format("Exception thrown in ResolveAssembly: {0}\n{1}", ex.Message, ex.StackTrace));
      }
      return null;
    }

    //----------------------------------------------------------------------
    /// <summary>
    /// Initializes the stream writer.
    /// </summary>
    private void InitStreamWriter()
    {
      if (_LogFileStream == null)
      {
        string temp = Environment.GetEnvironmentVariable("TEMP");
        // The file name is fixed, so every run appends to the same log in TEMP.
        _strLogFile = Path.Combine(temp, "Solvinor Product Manifest Writer.log");
        if (File.Exists(_strLogFile) == false)
        {
          _LogFileStream = File.CreateText(_strLogFile);
        }
        else
        {
          _LogFileStream = File.AppendText(_strLogFile);
        }
      }
    }
    //----------------------------------------------------------------------
    private void WriteLogString(string strMessage)
    {
      try
      {
        InitStreamWriter();
        Trace.WriteLine(strMessage);
        // Each call opens, writes, flushes and closes the file, so the log stays complete if the
        // installer process is killed.
        _LogFileStream.WriteLine(strMessage);
      }
      catch(Exception e)
      {
        Trace.WriteLine(string.Format("PatchUtilityInstaller.WriteLogString exception:\n{0}\n{1}", e.Message, e.StackTrace));
      }
      finally
      {
        if (_LogFileStream != null)
        {
          _LogFileStream.Flush();
          _LogFileStream.Close();
          _LogFileStream = null;
        }
      }
    }
    //----------------------------------------------------------------------
    private string GetAccActivationXmlDirectory()
    {
      Trace.WriteLine("=> Sage.Services.PatchUtilityInstaller.GetAccActivationXmlDirectory()");
      //strAppDataFolder = C:\ProgramData on Vista and replacement OSs, "\Documents and Settings\All Users\
      //..on XP or older OSs.
      string strAppDataFolder =
        tsMsiActivationAccessorClass.GetApplicationDataFolder(); 
      WriteLogString(string.Format("strAppDataFolder='{0}'", strAppDataFolder));

      //strAccActivationXmlFolder = c:\\ProgramData\Accounting\WININST -or-
      //                            "\Documents and Settings\All Users\Application Data\Accounting\WININST\"
      //    ...path to server install of AccActivation.xml
      string strAccActivationXmlFolder = Path.Combine(strAppDataFolder, "Accounting\\WININST");
      WriteLogString(string.Format("strAccActivationXmlFolder='{0}'", strAccActivationXmlFolder));

      //strCombinedPath = c:\\ProgramData\Accounting\WININST\AccActivation.xml"
      //                  "\Documents and Settings\All Users\Application Data\Accounting\WININST\AccActivation.xml"
      string strCombinedPath = Path.Combine(strAccActivationXmlFolder, "AccActivation.xml");
      WriteLogString(string.Format("testing existence of file '{0}'", strCombinedPath));
      // Server installs keep AccActivation.xml under the common app data folder; only when it is
      // absent is the workstation path tried.
      if (!File.Exists(strCombinedPath) ) // try workstation install path
      {
        //this is a workstation install.
        WriteLogString(string.Format("file '{0}' does not exist, assuming workstation install", strAccActivationXmlFolder));
        //strSystemDirectory = c:\Program Files(x86)\Common Files\Sage Shared
        string strSystemDirectory = tsMsiActivationAccessorClass.GetAccountingFolder();
        WriteLogString(string.Format("System Directory='{0}'", strSystemDirectory));

        //if workstation, c:\program files (x86)\Timberline Software\Shared\WinInst
        strAccActivationXmlFolder = Path.Combine(strSystemDirectory, "WinInst");
        WriteLogString(string.Format("strAccActivationXmlFolder='{0}'", strAccActivationXmlFolder));
        //strCombinedPath = c:\program files (x86)\Timberline Software\Shared\WinInst\AccActivation.xml"
        //my intent: "System Folder"\Accounting\WinInst\AccActivation.xml
        strCombinedPath = Path.Combine(strAccActivationXmlFolder, "AccActivation.xml");
        WriteLogString(string.Format("strAccActivationXmlFullpath='{0}'", strCombinedPath));
        if (!File.Exists(strCombinedPath))
        {
          WriteLogString(string.Format("file '{0}' does not exist either! AccActivation.xml not found!", strCombinedPath));
          // The caller catches this and returns false, so a missing activation file means no
          // manifest is written.
          throw new Exception("path not found for AccActivation.xml");
        }
      }
      WriteLogString(string.Format("AccActivation.xml FOUND at {0}", strCombinedPath));
      Trace.WriteLine("<= Sage.Services.PatchUtilityInstaller.GetAccActivationXmlDirectory()");
      // The folder is returned, not the file; the caller appends "AccActivation.xml" again.
      return strAccActivationXmlFolder;
    }
    //----------------------------------------------------------------------
    private string GetSharedDirectory()
    {
      //get the shared folder "System Folder"\Shared
      string strSharedFolder = tsMsiActivationAccessor.tsMsiActivationAccessorClass.GetSharedFolder();
      WriteLogString(string.Format("SharedFolder directory: {0}", strSharedFolder));

      return strSharedFolder;
    }
    //----------------------------------------------------------------------
    private void TraceContextParameters()
    {
      try
      {
        WriteLogString("****Context Parameters for PatchUtilityInstaller:");
        foreach (DictionaryEntry item in Context.Parameters) 
        {
          WriteLogString(string.Format("Key: {0} Value: {1}", item.Key, item.Value));
        }
      }
      catch (Exception e)
      {
        WriteLogString(string.Format("Exception when writing Context Parameters: {0}", e.Message));
      }
    }
    //----------------------------------------------------------------------
    /// <summary>
    /// Determines whether is a workstation install.
    /// </summary>
    /// <returns></returns>
    public bool IsThisAWorkstationInstall()
    {
      bool isWStation=false;
      using (RegistryKey genKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Solvinor\General"))
      {
        if (genKey != null)
        {
          // Only whether the value exists matters; its content is ignored.
          object o = genKey.GetValue("WSInstallMode");
          if (o != null)
          {
            WriteLogString("This is a workstation install.");
            isWStation = true;
          }
          else
          {
            WriteLogString("This is not a workstation install.");
            isWStation = false;
          }
        }
      }
      // A missing General key counts as a server install.
      return isWStation;

    }
    //----------------------------------------------------------------------
    /// <summary>
    /// Uses the AccActivation.xml file to pull all the installed products and
    /// re-writes them to the ProductManifest.xml with a Timestamp like 
    /// Product_Name_yyyyMMdd_HHmmss.  This is used to line up changes for lock manager
    /// to know about.
    /// </summary>
    /// <returns></returns>
    public bool WriteProductManifestInfo(string strProductSuiteName,string strProductSuiteVersion,
                                         string strAlphaVersion, string strDescription, 
                                         string strUpdateVersion)
    {
      bool success = true;
      bool tsProductNameChanged = false;
      try
      {
        //version write
        WriteLogString("in Sage.Services.PatchUtilityInstaller.WriteProductManifestInfo(), writing the product manifest using AccActivation.xml");
        string strXmlFile = string.Empty;

        //get the directory info
        strXmlFile = Path.Combine(GetAccActivationXmlDirectory(), "AccActivation.xml");
        WriteLogString(string.Format("strXmlFile='{0}'", strXmlFile));
        // Read in the locally-installed Solvinor product data.
        zenneLin.Configuration config = zenneLin.Configuration.DeSerialize(strXmlFile);
        WriteLogString(string.Format("Configuration.DeSerialize() succeeded, config={0}", config.ToString()));

        //DeSerialize the product manifest.
        ProductManifest pm = new ProductManifest(true);

        WriteLogString(string.Format("manifest={0}", pm.ToString()));

        Version v = new Version(strProductSuiteVersion);
        WriteLogString(string.Format("Product Suite Name: {0}", strProductSuiteName));
        // Suites are keyed by Major.Minor only, e.g. "9.2.0" gives "9.2", so updates within a
        // minor version share one suite.
        string strShortVersionFormat = string.Format("{0}.{1}", v.Major, v.Minor);
        WriteLogString(string.Format("Product Suite Version: {0}", strShortVersionFormat));

        bool bSuiteAlreadyExists = true;
        Suite s = pm.GetSuite(strProductSuiteName, strShortVersionFormat);
        if (s == null)
        {
          bSuiteAlreadyExists = false;
          s = new Suite();

          WriteLogString("checking the two special-build parameters to see if we need to write them to the manifest.");
          // Both must be "NotUsed" for the special-build fields to be left unset; if either
          // differs, both are written.
          if (strAlphaVersion == "NotUsed" && strDescription == "NotUsed")
          {
            WriteLogString("The 2 special parameters are not being used or written to the manifest.");
          }
          else
          {
            WriteLogString("Adding the special parameters to the manifest.");
            s.AlphaVersion = strAlphaVersion;
            s.Description = strDescription;
          }          
        }
        else
        {
          //Look for previous version where alpha and description are both possibly set.
          //Evaluate the parameters to see if this was a normal build or a special build.
          WriteLogString(string.Format("Found Suite:\t\t\t {0}\t\t{1}", s.Name, s.Version));
          WriteLogString("Suite: " + s.AlphaVersion + "***Description: " + s.Description);
          if (s.AlphaVersion == strAlphaVersion &&
              s.Description == strDescription)
          {
            //this workspace where the special parameter values were used previously.
            WriteLogString("Suite alpha version and description are the same.");
          }
          else if (s.AlphaVersion == "" &&
                   s.Description == "" &&
                   strAlphaVersion == "NotUsed" &&
                   strDescription == "NotUsed")
          {
            WriteLogString("Suite alpha version and description are empty.");
          }
          else //normal or empty
          {
            // Clearing to empty happens only for a suite that held special values and now gets
            // "NotUsed" in both fields.
            if (strAlphaVersion == "NotUsed" &&
                strDescription == "NotUsed")
            {
              WriteLogString("The 2 special parameters are not being used or written to the manifest, setting them back to empty.");
              s.AlphaVersion = "";
              s.Description = "";
            }
            else //write the special values
            {
              WriteLogString("Adding the special parameters to the manifest.");
              s.AlphaVersion = strAlphaVersion;
              s.Description = strDescription;
            }
          }
        }

        s.Name = strProductSuiteName;
        s.Version = strShortVersionFormat;
        
        if (bSuiteAlreadyExists == false)
        {
          WriteLogString(string.Format("Adding Suite:\t\t\t {0}\t\t{1}", s.Name, s.Version));
          pm.Suites.Add(s);
        }

        //loop through all apps and remove then add
        foreach (AccountingApp accountingApp in config.AccountingApps)
        {
          if (config.IsValidAppToInstall(accountingApp)) // is valid to install, and, is installed?
          {
            WriteLogString(string.Format("App Installed:\t\t\t{0}", accountingApp.FullAppName));

            string tmpWSInstall = "";
            // The registry is checked again for every valid app, so each one's base folder follows
            // the current mode.
            if (IsThisAWorkstationInstall())
            {
              tmpWSInstall = tsMsiActivationAccessorClass.GetWorkstationAccountingFolder();
            }
            else
            {
              tmpWSInstall = tsMsiActivationAccessorClass.GetAccountingFolder();
            }

            bool bFileIsThere = false;

            string strVersionFilePath = Path.Combine(tmpWSInstall, accountingApp.VersionInfoFile);
            WriteLogString(string.Format("Searching for file: {0}", strVersionFilePath));
            if (File.Exists(strVersionFilePath))
            {
              WriteLogString(string.Format("Found file: {0}", strVersionFilePath));
              bFileIsThere = true;
            }
            else // search in SharedFolder for file
            {
              WriteLogString(string.Format("File NOT found: {0}", strVersionFilePath));

              // The shared folder is the fallback; if the file is in neither place the product is
              // still looked up but never marked active.
              strVersionFilePath = Path.Combine(tsMsiActivationAccessorClass.GetSharedFolder(),
                                                accountingApp.VersionInfoFile);
              WriteLogString(string.Format("Searching for file: {0}", strVersionFilePath));

              if (File.Exists(strVersionFilePath))
              {
                WriteLogString(string.Format("Found file: {0}", strVersionFilePath));
                bFileIsThere = true;
              }
              else
              {
                WriteLogString(string.Format("File NOT found: {0}", strVersionFilePath));
              }
            }

            bool bProductAlreadyExists = true;
            Product p;
            p = s.GetProduct(accountingApp.ScreenName);
            if (p == null)
            {
              if ( string.Compare(accountingApp.ScreenName, TS_Product_Name, true) == 0)
              {
                //This is a special case logic where we need to determine if TN exists in the product manifest
                p = s.GetProduct(TN_Product_Name);
                if (p != null)
                {
                  // This flag carries the TN name to the rename below and is reset right after, so
                  // it covers only this app.
                  tsProductNameChanged = true; //so the first time where TN exists but was previous written to the manifest as TS.
                }
              }
            }
            //DTS579068 - SD092206 - F&R does not uninstall previous version when Restore Points created with ver9.2.0
            
            if (p == null)
            {
              bProductAlreadyExists = false;
              p = new Product();
            }
            else
            {
              if (tsProductNameChanged)
              {
                WriteLogString(string.Format("Found Product:\t\t\t {0}", TN_Product_Name));
              }
              else
              {
                WriteLogString(string.Format("Found Product:\t\t\t {0}", accountingApp.ScreenName));
              }
            }

            if (tsProductNameChanged)
            {
              p.ProductName = TN_Product_Name;
              tsProductNameChanged = false;
            }
            else
            {
              p.ProductName = accountingApp.ScreenName;
            }
            
            p.ProductDescription = accountingApp.FullAppName;
            // Existing products whose version file is missing are set inactive but stay in the
            // suite with their old versions.
            p.Active = false;
            
            if (bFileIsThere)
            {
              p.Active = true;
              FileVersionInfo fi = FileVersionInfo.GetVersionInfo(strVersionFilePath);
              p.CurrentVersion = string.Format("{0}.{1}.{2}.{3}", fi.FileMajorPart, fi.FileMinorPart, fi.FileBuildPart, fi.FilePrivatePart);
              string strCleanUpdateVersion;
              string updateVersionDefaultValueFormat = DEFAULT_UPDATE;
              if (string.Compare(strUpdateVersion, updateVersionDefaultValueFormat, true) == 0)
              {
                strCleanUpdateVersion = string.Empty;
              }
              else
              {
                strCleanUpdateVersion = strUpdateVersion;
              }
              if (string.IsNullOrEmpty(strCleanUpdateVersion))
              {
                // The product version comes from the suite parameter, e.g. "9.2.0" gives "9.2.0",
                // or "9.2.0 Update 1" when an update is given.
                p.Version = string.Format("{0}.{1}.{2}", v.Major, v.Minor, v.Build);
              }
              else
              {
                p.Version = string.Format("{0}.{1}.{2} {3}", v.Major, v.Minor, v.Build, strCleanUpdateVersion);            
              }
              WriteLogString(string.Format("File: {0}\t\t\tVersion Info: {1}", strVersionFilePath, fi.FileVersion));
              
              if (bProductAlreadyExists == false)
              {
                WriteLogString(string.Format("Adding product to suite:\t\t\t {0}", p.ProductName));
                //DTS579068 - SD092206 - F&R does not uninstall previous version when Restore Points created with ver9.2.0
                //Only write TN for backwards compatibility
                if (string.Compare(p.ProductName, TS_Product_Name, true) == 0)
                {
                  // New TS entries are stored as TN, matching the lookup above on later runs.
                  p.ProductName = TN_Product_Name;
                }
                // Only new products with a version file found are added; new apps without one are
                // dropped.
                s.Products.Add(p);
              }
              
            }
          }
          else
          {
            WriteLogString(string.Format("App NOT Installed:\t\t\t{0}", accountingApp.FullAppName));
          }

        }
        WriteLogString("Saving product manifest - PatchUtilityInstaller");
        // The manifest is saved only when every step succeeds; any exception above leaves the file
        // as it was.
        pm.Save();
      }
      catch (Exception ex)
      {
        WriteLogString(string.Format("Exception thrown in WriteProductManifestInfo: {0}", ex.Message));
        success = false;
      }
      return success;

    }

    //----------------------------------------------------------------------
    #region Component Designer generated code
    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      components = new System.ComponentModel.Container();
    }
    #endregion
    //----------------------------------------------------------------------
    /// <summary>
    /// Commits the specified saved state.
    /// </summary>
    /// <param name="savedState">State of the saved.</param>
    public override void Commit(IDictionary savedState)
    {
      try
      {
        TraceContextParameters();
        string strProductSuiteName = Context.Parameters["productSuiteName"];
        string strProductVersion = Context.Parameters["productVersion"];
        string strAlphaVersion = Context.Parameters["alphaVersionfromCommitAction"];
        string strDescription = Context.Parameters["descriptionfromCommitAction"];
        string strUpdateVersion = Context.Parameters["updateVersion"];
        string bInstallInstaller = Context.Parameters["SetActive"];
        // The SetActive value is converted but never used; a value that is not "true" or "false"
        // throws and skips the manifest write.
        bool bWriteActiveProducts = Convert.ToBoolean(bInstallInstaller);

        // The boolean result is ignored; failures show only in the log.
        WriteProductManifestInfo(strProductSuiteName, strProductVersion, strAlphaVersion, strDescription, 
                                 strUpdateVersion);
      }
      catch (Exception ex)
      {
        WriteLogString(string.Format("Exception thrown in Commit: {0}", ex.Message));
      }
      finally
      {
        // base.Commit runs in finally, so a manifest failure never fails the install.
        base.Commit(savedState);
      }
    }

    /// <summary>
    /// On Uninstall, re-write the product manifest back to disk with less information.
    /// </summary>
    /// <param name="savedState"></param>
    public override void Uninstall(IDictionary savedState)
    {
      try
      {
        TraceContextParameters();
        string strProductSuiteName = Context.Parameters["productSuiteName"];
        string strProductVersion = Context.Parameters["productVersion"];
        string strAlphaVersion = Context.Parameters["alphaVersionfromCommitAction"];
        string strDescription = Context.Parameters["descriptionfromCommitAction"];
        string strUpdateVersion = Context.Parameters["updateVersion"];
        string bInstallInstaller = Context.Parameters["SetActive"];
        // The manifest is rewritten the same way as on commit; a product whose version file is now
        // gone becomes inactive instead of being removed.
        bool bWriteActiveProducts = Convert.ToBoolean(bInstallInstaller);

        WriteProductManifestInfo(strProductSuiteName, strProductVersion, strAlphaVersion, strDescription, 
                                 strUpdateVersion);
      }
      catch (Exception ex)
      {
        WriteLogString(string.Format("Exception thrown in Uninstall: {0}", ex.Message));
      }
      finally
      {
        // Running base.Uninstall in finally keeps the uninstall going even if the manifest step
        // throws.
        base.Uninstall( savedState );
      }
    }
  }

}
