/*
 * Gathers registration and manifest data, wraps it in a ProductInstallation XML document and posts
 * it over HTTP. Any exception from reading, building or sending is swallowed, so a failure ends
 * the program silently.
 */
using System;
using System.Xml;

namespace Sage.Tools
{
  public class WinMain
  {
	  /// <summary>
	  /// The main entry point for the application.
	  /// </summary>
	  [STAThread]
	  static void Main() 
	  {
      try
      {
        DataCollectionService dcs = new DataCollectionService();
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        XmlElement root = doc.CreateElement("ProductInstallation");
        doc.AppendChild(root);
        XmlElement elem1 = doc.CreateElement("Registration");
        XmlAttribute attr1 = doc.CreateAttribute("name");
        attr1.Value = dcs.RegistrationName;
        elem1.Attributes.Append(attr1);
        root.AppendChild(elem1);
        attr1 = doc.CreateAttribute("number");
        attr1.Value = dcs.RegistrationNumber;

        elem1.Attributes.Append(attr1);
        // Appending a node that is already in the tree moves it, so the root still holds a single
        // Registration element.
        root.AppendChild(elem1);
        XmlElement elem2 = doc.CreateElement("ProductManifest");
        // Setting InnerXml parses the manifest as markup, so it becomes child nodes instead of
        // escaped text; malformed markup throws and is caught below.
        elem2.InnerXml = dcs.ProductManifest; 
        root.AppendChild(elem2);
        HttpSendService svc = new HttpSendService();
        svc.URL = @"http://productinstall.example:8080/default.aspx";
        svc.Message = doc.OuterXml;
        svc.Send();
      }
      catch (Exception)
      {
        // Do nothing. the information on our end isn't critical.
      }
    }
  }
}
