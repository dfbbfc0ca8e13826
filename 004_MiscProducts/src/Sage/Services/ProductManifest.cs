using System.Collections;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Sage.Configuration;

namespace Sage.Services
{
  /// <summary>
  /// The product manifest: the installed suites and their products, kept in ProductManifest.xml in
  /// the shared configuration folder.
  /// </summary>
  [XmlRoot("ProductManifest")]
  public class ProductManifest
  {
    [XmlArrayItem(Type = typeof(Suite))]
    public ArrayList Suites { get; set; } = new ArrayList();

    public ProductManifest()
    {
    }

    /// <summary>
    /// With load set, reads ProductManifest.xml; while the file does not exist yet the manifest is
    /// empty and Save creates it.
    /// </summary>
    public ProductManifest(bool load)
    {
      if (load && File.Exists(FileName))
      {
        XmlTextReader reader = new XmlTextReader(FileName);
        reader.XmlResolver = null;
        try
        {
          Suites = ((ProductManifest)new XmlSerializer(typeof(ProductManifest)).Deserialize(reader)).Suites;
        }
        finally
        {
          reader.Close();
        }
      }
    }

    static string FileName
    {
      get { return Path.Combine(LibraryManager.SharedConfigLocation, "ProductManifest.xml"); }
    }

    /// <summary>
    /// The suite with this name and version (both matched exactly), or null.
    /// </summary>
    public Suite GetSuite(string name, string version)
    {
      foreach (Suite suite in Suites)
      {
        if (suite.Name == name && suite.Version == version)
          return suite;
      }
      return null;
    }

    public void Save()
    {
      XmlTextWriter writer = new XmlTextWriter(FileName, Encoding.UTF8);
      writer.Formatting = Formatting.Indented;
      try
      {
        new XmlSerializer(typeof(ProductManifest)).Serialize(writer, this);
      }
      finally
      {
        writer.Close();
      }
    }
  }

  public class Suite
  {
    [XmlAttribute] public string Name { get; set; } = string.Empty;
    [XmlAttribute] public string Version { get; set; } = string.Empty;
    [XmlAttribute] public string AlphaVersion { get; set; } = string.Empty;
    [XmlAttribute] public string Description { get; set; } = string.Empty;

    [XmlArrayItem(Type = typeof(Product))]
    public ArrayList Products { get; set; } = new ArrayList();

    [XmlArrayItem(Type = typeof(SIMManagedProduct))]
    public ArrayList SIMManagedProducts { get; set; } = new ArrayList();

    /// <summary>
    /// The product with this name (matched exactly), or null.
    /// </summary>
    public Product GetProduct(string name)
    {
      foreach (Product product in Products)
      {
        if (product.ProductName == name)
          return product;
      }
      return null;
    }
  }

  public class Product
  {
    [XmlAttribute] public string ProductName { get; set; } = string.Empty;
    [XmlAttribute] public string ProductDescription { get; set; } = string.Empty;
    [XmlAttribute] public bool Active { get; set; }
    /// <summary>The version file's file version, "major.minor.build.private".</summary>
    [XmlAttribute] public string CurrentVersion { get; set; } = string.Empty;
    /// <summary>The suite release installed, such as "9.2.0 Update 1".</summary>
    [XmlAttribute] public string Version { get; set; } = string.Empty;
  }

  /// <summary>
  /// An application whose versions SIM manages; Version holds all five positions.
  /// </summary>
  public class SIMManagedProduct
  {
    [XmlAttribute] public string Name { get; set; } = string.Empty;
    [XmlAttribute] public string Version { get; set; } = string.Empty;
  }
}
