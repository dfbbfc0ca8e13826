/*
 * Holds one installable application's settings, read from and written to XML by XmlSerializer,
 * plus validation state marked XmlIgnore so it is never saved. ValidateActivationInfo checks this
 * one app's code through Configuration's native ValidateActivationCode import and records the
 * outcome in IsValidActivationInfo and ToolTipText. Configuration fills OriginalNumUses and
 * OriginalActivationCode when it loads the file. After its own form-wide check, Configuration sets
 * IsValidActivationInfo, HasNumUsesButNoActCode and each FeatureRequirement's IsMissing flag.
 */
using System;
using System.Collections;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace zenneLin
{
   /// <summary>
   /// Summary description for AccountingApp.
   /// </summary>
   public class AccountingApp
   {
      /// <summary>
      /// Flags are stored as ints and tested by Configuration against 0 and 1; for
      /// CombineFeatureRequirementsMethod, 0 means one satisfied requirement is enough and 1 means
      /// every requirement must be met.
      /// </summary>
      private string _screenName;
      private string _abbrAppName;
      private string _versionInfoFile;
      private string _fullAppName;
      private int _alwaysInstall;
      private int _visible;
      private int _displayOrder;
      private int _enableActivationCode;
      private int _enableUses;
      private int _combineFeatureRequirementsMethod;
      private int _preActivated;

      /// <summary>
      /// Fields start as empty strings, false or an empty list, except _bIsValid, which starts true
      /// so an app that was never validated reads as valid.
      /// </summary>
      private string _activationCode;
      private string _numUses;
      private ArrayList _featureRequirements;
      private bool _bIsValid;
      private string _tipText;
      private string _overrideNumUses;
      /// <summary>
      /// Snapshots filled by Configuration.DeSerialize only for apps with CannotBeRemoved set; an
      /// upgrade validation copies them back when the activation code has been emptied.
      /// </summary>
      private string _origActivationCode;
      private string _origNumUses;
      private bool _cannotBeRemoved;
      private bool _hasNumUsesButNoActCode;

      public AccountingApp()
      {
         _screenName = string.Empty;
         _abbrAppName = string.Empty;
         _versionInfoFile = string.Empty;
         _fullAppName = string.Empty;
         _alwaysInstall = 0;
         _visible = 0;
         _displayOrder = 0;
         _enableActivationCode = 0;
         _enableUses = 0;
         _combineFeatureRequirementsMethod = 0;
         _preActivated = 0;

         _activationCode = string.Empty;
         _numUses = string.Empty;
         _featureRequirements = new ArrayList();
         _bIsValid = true;
         _tipText = string.Empty;
         _overrideNumUses = string.Empty;
         _origActivationCode = string.Empty;
         _origNumUses = string.Empty;
         _cannotBeRemoved = false;
         _hasNumUsesButNoActCode = false;
      }

      /// <summary>
      /// ValidateActivationInfo gets called from MockInstaller
      /// to provide application specific validation.  Checks for
      /// validity of a specific Activation Code, Number of Uses, and
      /// the specific Registration Name for this application.
      /// </summary>
      /// <param name="strRegistrationName"></param>
      /// <returns></returns>
      public bool ValidateActivationInfo(string strRegistrationName, bool bActivateAllEnabledEntries)
      {
         // The flag is reset on every call so an earlier failure does not linger; ToolTipText is
         // not touched on success and keeps whatever it held.
         bool bRetVal = true;

         IsValidActivationInfo = true;

         // Passing false for the num-uses check means an empty activation code alone exempts the
         // app, whatever NumUses holds, and an exempt app returns true with no native call.
         if ( Configuration.IsExemptFromValidation( this, bActivateAllEnabledEntries, false ) )
         {
            return bRetVal;
         }
            
         string numUsesToValidate;
         // A non-empty OverrideNumUses wins, so the native check sees the override while NumUses
         // itself is left unchanged.
         if ( OverrideNumUses != "" )
         {
            numUsesToValidate = OverrideNumUses;
         }
         else
         {
            numUsesToValidate = NumUses;
         }

         if ( string.IsNullOrEmpty(ActivationCode) )
         {
            ActivationCode = string.Empty;
         }

         if ( string.IsNullOrEmpty( numUsesToValidate ) )
         {
            numUsesToValidate = string.Empty;
         }

         // The code goes into a StringBuilder because the native function takes it as a writable
         // buffer; whatever the buffer holds after the call is stored back into ActivationCode
         // below.
         StringBuilder strActivationCode = new StringBuilder();
         strActivationCode.Append( ActivationCode );

         int iResult;
         int iTempNum;
         // Only codes that parse as a 32-bit integer reach the native check; an empty code, one
         // with letters, or a number beyond Int32 range such as 12345678901 fails TryParse and
         // counts as invalid without the call.
         bool bIsNumber = Int32.TryParse( strActivationCode.ToString(), out iTempNum ); 

         if ( bIsNumber ) 
         {
            iResult = Configuration.ValidateActivationCode( strRegistrationName, 
                                                                        AbbrAppName, 
                                                                        numUsesToValidate, 
                                                                        strActivationCode);
         }
         else            
         {
            iResult = 0;
         }

         ActivationCode = strActivationCode.ToString();

         // The native result is read only as zero or not zero: zero marks the app invalid with the
         // shared invalid-code tooltip, and any other value counts as valid.
         if ( iResult == 0 )
         {
            IsValidActivationInfo = false;
            ToolTipText = Configuration.TOOLTIP_INVALID_ACT_CODE;
            bRetVal = false;
         }
         return bRetVal;
      }

      /// <summary>
      /// Getters and Setters so this object is serializable.
      /// </summary>
      [System.Xml.Serialization.XmlAttribute]
      public string ScreenName
      {
         get{return _screenName;}
         set{_screenName = value;}
      }

      [System.Xml.Serialization.XmlAttribute]
      public string AbbrAppName
      {
         get{return _abbrAppName;}
         set{_abbrAppName = value;}
      }

      [System.Xml.Serialization.XmlAttribute]
      public string VersionInfoFile
      {
         get{return _versionInfoFile;}
         set{_versionInfoFile = value;}
      }

      [System.Xml.Serialization.XmlAttribute]
      public string FullAppName
      {
         get{return _fullAppName;}
         set{_fullAppName = value;}
      }

      [System.Xml.Serialization.XmlAttribute]
      public int AlwaysInstall
      {
         get{return _alwaysInstall;}
         set{_alwaysInstall = value;}
      }

      [System.Xml.Serialization.XmlAttribute(DataType="int")]
      public int Visible
      {
         get{return _visible;}
         set{_visible = value;}
      }

      [System.Xml.Serialization.XmlAttribute(DataType="int")]
      public int DisplayOrder
      {
         get{return _displayOrder;}
         set{_displayOrder = value;}
      }

      [System.Xml.Serialization.XmlAttribute(DataType="int")]
      public int EnableActivationCode
      {
         get{return _enableActivationCode;}
         set{_enableActivationCode = value;}
      }

      [System.Xml.Serialization.XmlAttribute(DataType="int")]
      public int EnableUses
      {
         get{return _enableUses;}
         set{_enableUses = value;}
      }

      [System.Xml.Serialization.XmlAttribute(DataType="int")]
      public int CombineFeatureRequirementsMethod
      {
         get{return _combineFeatureRequirementsMethod;}
         set{_combineFeatureRequirementsMethod = value;}
      }

      [System.Xml.Serialization.XmlAttribute(DataType="int")]
      public int PreActivated
      {
         get{return _preActivated;}
         set{_preActivated = value;}
      }

      [System.Xml.Serialization.XmlAttribute]
      public string ActivationCode
      {
         get{return _activationCode;}
         set{_activationCode = value;}
      }

      [System.Xml.Serialization.XmlAttribute]
      public string NumUses
      {
         get{return _numUses;}
         set
         {
            // Storing "0" as empty makes zero uses the same as no uses, so an app with NumUses "0"
            // and no code passes Configuration's both-empty exemption, and a "0" read from XML is
            // saved back as an empty attribute.
            if ( value == "0" )
            {
               _numUses = "";
            }
            else
            {
               _numUses = value;
            }
         }
      }

      [System.Xml.Serialization.XmlIgnore]
      public string OriginalNumUses
      {
         get{ return _origNumUses;}
         set{ _origNumUses = value;}
      }

      [System.Xml.Serialization.XmlIgnore]
      public string OriginalActivationCode
      {
         get{ return _origActivationCode;}
         set{ _origActivationCode = value;}
      }

      [System.Xml.Serialization.XmlAttribute]
      public bool CannotBeRemoved
      {
         get{ return _cannotBeRemoved;}
         set{ _cannotBeRemoved = value;}
      }

      
      /// <summary>
      /// Serialized as a FeatureRequirements element with one FeatureRequirement child per entry;
      /// each entry names another app by its ScreenName, which Configuration looks up among its own
      /// apps.
      /// </summary>
      [System.Xml.Serialization.XmlArrayItem(Type=typeof(FeatureRequirement))]
      public ArrayList FeatureRequirements
      {
         get{return _featureRequirements;}
         set{_featureRequirements = value;}
      }

      /// <summary>
      /// Not saved; both validation methods set it true before checking, and false only for a
      /// rejected code other than the uses-without-code case.
      /// </summary>
      [System.Xml.Serialization.XmlIgnore]
      public bool IsValidActivationInfo
      {
         get{return _bIsValid;}
         set{_bIsValid = value;}
      }

      
      [System.Xml.Serialization.XmlIgnore]
      public string ToolTipText
      {
         get{return _tipText;}
         set{_tipText = value;}
      }

      [System.Xml.Serialization.XmlAttribute]
      public string OverrideNumUses
      {
         get{return _overrideNumUses;}
         set{_overrideNumUses = value;}
      }

      /// <summary>
      /// Set by Configuration when the check fails because NumUses has a value but ActivationCode
      /// is empty; IsValidActivationInfo then stays true, so callers can tell a missing code from a
      /// wrong one.
      /// </summary>
      [System.Xml.Serialization.XmlIgnore]
      public bool HasNumUsesButNoActCode
      {
         get{return _hasNumUsesButNoActCode;}
         set{_hasNumUsesButNoActCode = value;}
      }
   }

   /// <summary>
   /// One entry in an app's requirement list: ScreenName refers to another AccountingApp, and
   /// IsMissing, which is never saved, is recomputed by Configuration's requirement check.
   /// </summary>
   public class FeatureRequirement
   {
      private string _screenName;
      private bool _missing;

      public FeatureRequirement()
      {
         _screenName = "";
         _missing = false;
      }

      [System.Xml.Serialization.XmlAttribute]
      public string ScreenName
      {
         get{return _screenName;}
         set{_screenName = value;}
      }

      [System.Xml.Serialization.XmlIgnore]
      public bool IsMissing
      {
         get{return _missing;}
         set{_missing = value;}
      }
   }
}
