using System;
using System.Collections;
using System.Diagnostics;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace zenneLin
{
   /// <summary>
   /// Summary description for MiscProductInfo.
   /// </summary>
   [System.Xml.Serialization.XmlRootAttribute()]
   public class MiscProductInfo
   {
      /// <summary>
      /// This property holds the available misc products that can be installed.
      /// This list is read from the configuration file.
      /// </summary>
      private ArrayList _featureMiscProducts;
      /// <summary>
      /// Getter and setter
      /// This is required for serialization.
      /// </summary>
      [System.Xml.Serialization.XmlArrayItem(Type=typeof(FeatureMiscProduct))]
      public ArrayList FeatureMiscProducts
      {
         get{return _featureMiscProducts;}
         set{_featureMiscProducts = value;}
      }

      public MiscProductInfo()
      {
         _featureMiscProducts = new ArrayList();
      }

      /// <summary>
      /// Serialize gets called from MockInstaller upon exit if changes are made.
      /// </summary>
      /// <param name="xmlFileName">XML file name</param>
      public void Serialize(string xmlFileName)
      {
         XmlSerializer xmlSerialize = new XmlSerializer(typeof(MiscProductInfo) );
         // Encoding.Default is the system ANSI code page, so the file bytes depend on the machine
         // that writes them.
         using (XmlTextWriter textWriter = new XmlTextWriter(xmlFileName, Encoding.Default))
         {
            xmlSerialize.Serialize(textWriter, this);       
            textWriter.Close();
         }
      }

      /// <summary>
      /// Deserialize reads the contents of the misc products XML file.
      /// </summary>
      /// <param name="xmlFileName">XML file name</param>
      /// <returns>MiscProductInfo Object</returns>
      public static MiscProductInfo DeSerialize(string xmlFileName)
      {
         Trace.WriteLine("=> zenneLin.MiscProductInfo.DeSerialize()");
         XmlSerializer xmlSerialize = new XmlSerializer(typeof(MiscProductInfo) );
         Trace.WriteLine(String.Format("xsSerialize={0}", xmlSerialize.ToString()));
         using (XmlTextReader xtrReader = new XmlTextReader(xmlFileName))
         {
            // A null resolver keeps the reader from loading external resources named in the file.
            xtrReader.XmlResolver = null;
            Trace.WriteLine(String.Format("xtrReader={0}", xtrReader.ToString()));
            MiscProductInfo returnVal = (MiscProductInfo)xmlSerialize.Deserialize(xtrReader);
            Trace.WriteLine(String.Format("returnVal={0}", returnVal.ToString()));
            xtrReader.Close();
            // The using block closes the reader when Deserialize throws too.
            return returnVal;
         }
      }
   }

   /// <summary>
   /// Summary description for FeatureMiscProduct.
   /// </summary>
   public class FeatureMiscProduct
   {
      private string _productName;
      /// <summary>
      /// Getter and setter
      /// </summary>
      [System.Xml.Serialization.XmlAttribute]
      public string ProductName
      {
         get{return _productName;}
         set{_productName = value;}
      }

      private string _productDescription;
      /// <summary>
      /// Getter and setter
      /// </summary>
      [System.Xml.Serialization.XmlAttribute]
      public string ProductDescription
      {
         get{return _productDescription;}
         set{_productDescription = value;}
      }

      private string _versionInfoFile;
      /// <summary>
      /// Getter and setter
      /// </summary>
      [System.Xml.Serialization.XmlAttribute]
      public string VersionInfoFile
      {
         get{return _versionInfoFile;}
         set{_versionInfoFile = value;}
      }

      /// <summary>
      /// Stored in the XML as an attribute, and false when the attribute is absent.
      /// </summary>
      private bool _bLeaveActiveOnUninstall;
      [System.Xml.Serialization.XmlAttribute]
      public bool LeaveActiveOnUninstall
      {
         get{return _bLeaveActiveOnUninstall;}
         set{_bLeaveActiveOnUninstall = value;}
      }


      public FeatureMiscProduct()
      {
         _productName = string.Empty;
         _productDescription = string.Empty;
         _versionInfoFile = string.Empty;
         _bLeaveActiveOnUninstall = false;
      }
   }
}
