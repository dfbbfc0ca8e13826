/*
 * Reads registration details and a product manifest from two XML files on the local machine and
 * exposes them as read-only strings. The constructor does all the loading, so construction throws
 * if either file, the registry entry that locates the activation file, or any required element is
 * missing. The activation file sits under a directory read from the local machine registry, and
 * the manifest under a shared configuration location.
 */
using System;
using System.IO;
using System.Xml;
using Microsoft.Win32;
using Sage.Configuration;

namespace Sage.Tools
{
  internal sealed class DataCollectionService
  {
    string _registrationName = string.Empty;
    string _registrationNumber = string.Empty;
    string _productManifest = string.Empty;

    public DataCollectionService()
    {
      LoadData();
    }
    #region Properties

    private string ProductManifestPath
    {
      get
      {
        return Path.Combine(LibraryManager.SharedConfigLocation, "ProductManifest.xml");
      }
    }

    private string InstallActivationPath
    {
      get
      {
        // With a registry value of D this gives D\Accounting\WinInst\AccActivation.xml on Windows;
        // the registry is read again each time the property is used.
        return Path.Combine(TimberlineSystemDirectory, 
          @"Accounting" + Path.DirectorySeparatorChar + @"WinInst" + Path.DirectorySeparatorChar + @"AccActivation.xml");
      }
    }

    private string TimberlineSystemDirectory
    {
      get
      {
        // The key is opened read-only, and both a missing key and a missing value end in an
        // exception rather than a default path.
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Timberline\General", false))
        {
          if (key == null)
            throw new Exception("Northwind General Registry key does not exist.");
          object o = key.GetValue("Application Data Directory");
          if (o == null)
            throw new Exception("System Directory Key in Northwind General Registry does not exits.");
          return (string)o;
        }
      }
    }

    public string ProductManifest
    {
      get { return _productManifest; }
    }

    public string RegistrationNumber
    {
      get { return _registrationNumber; }
    }

    public string RegistrationName
    {
      get { return _registrationName; }
    }
    #endregion

    #region Methods

    private void LoadData()
    {
      // Both files are checked before either is parsed, so a missing manifest is reported before
      // the activation file is read.
      if (!File.Exists(InstallActivationPath))
        throw new Exception("Northwind Install activation file not found.");
      if (!File.Exists(ProductManifestPath))
        throw new Exception("Northwind Product Manifest file not found.");

      XmlDocument doc = new XmlDocument();
      // A null resolver keeps loading from fetching external resources such as DTDs.
      doc.XmlResolver = null;
      doc.Load(InstallActivationPath);
      // The leading // searches the whole document, and only the first matching element is used.
      XmlNode node = doc.SelectSingleNode("//Configuration/RegistrationName");
      if (node == null)
        throw new Exception("Unable to locate Registration Name in install activation file.");
      _registrationName = node.InnerText;
      node = doc.SelectSingleNode("//Configuration/ClientNumber");
      if (node == null)
        throw new Exception("Unable to locate Registration Number in install activation file.");
      _registrationNumber = node.InnerText;

      doc = new XmlDocument();
      doc.XmlResolver = null;
      doc.Load(ProductManifestPath);
      node = doc.SelectSingleNode("//ProductManifest");
      if (node == null)
        throw new Exception("Unable to locate Product information in ProductManfest file.");
      // InnerXml keeps the manifest's child markup without its own ProductManifest tags, so a
      // caller can wrap it in a new element.
      _productManifest = node.InnerXml;

    }
    #endregion
  }
}
