/*
 * Loads and saves the registration name and application list as XML and validates activation codes
 * across the whole list. DeSerialize reads the file, snapshots original codes for apps that cannot
 * be removed and sets each app's Visible flag. ValidateActivationInfo walks AccountingApps in
 * order in up to three passes: restoring emptied codes on an upgrade, checking each non-exempt
 * app's code through the native import, then checking requirements against the apps that passed.
 * IsExemptFromValidation decides which apps are skipped, and IsValidAppToInstall judges one app
 * from stored codes alone.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Xml;
using System.Xml.Serialization;
using System.Text;

namespace zenneLin
{
   /// <summary>
   /// Summary description for Configuration.
   /// </summary>
   [System.Xml.Serialization.XmlRootAttribute()]
   public class Configuration
   {

      /// <summary>
      /// Producs 'DLL' import required to call the native Win32 function 
      /// within 'tsACV.dll'.  
      /// </summary>
      /// <param name="strRegistrationName">License holder's name from FlexNet</param>
      /// <param name="strScreenName">Application screen name</param>
      /// <param name="strNumUses">Number of uses to validate</param>
      /// <param name="strActivationCode"></param>
      /// <returns>Integer code indicating result</returns>
      [DllImport("tsACV.dll")]
      public static extern int ValidateActivationCode(  string strRegistrationName, 
                                                        string strScreenName, 
                                                        string strNumUses, 
                                                        System.Text.StringBuilder strActivationCode);
      /// <summary>
      /// Passed unchanged as the registration name in every app's native check, so the whole list
      /// shares one registration.
      /// </summary>
      private string _registrationName;
      private string _clientNumber;
      /// <summary>
      /// Apps in file order; that order sets the order of names in error messages and decides whose
      /// unmet requirements are reported, since the requirement pass stops at the first.
      /// </summary>
      private ArrayList _accountingApps;

      /// <summary>
      /// Messages are built as a header, the failing apps' FullAppName values each followed by a
      /// newline, then a trailer; the two REQUIREMENT headers hold a {0} that string.Format fills
      /// with the dependent app's FullAppName, and the TOOLTIP strings go into
      /// AccountingApp.ToolTipText.
      /// </summary>
      public static readonly string INCORRECT_ACT_CODE = "The activation codes, number of uses, or registration name for these applications are incorrect:\n\n";
      public static readonly string ENTER_ACT_CODE_AGAIN = "\nVerify the activation information and enter it again.";
      public static readonly string INCORRECT_REQUIREMENT_AND = "You cannot install {0} without installing the following applications:\n\n";
      public static readonly string INCORRECT_REQUIREMENT_OR = "You cannot install {0} without installing one of the following applications:\n\n";
      public static readonly string ENTER_ACT_CODE_FOR_REQUIRED_APP = "\nEnter an activation code for the required applications.";
      public static readonly string CANNOT_EMPTY_ACTCODE_NUMUSES = "You cannot empty the activation code or number of uses for the following previously installed applications:\n\n";
      public static readonly string SETTING_ACTCODE_NUMUSES_TO_ORIG_VAL = "\nSetting the activation code and number of uses to their original values.";
      public static readonly string TOOLTIP_INVALID_ACT_CODE = "The activation code, number of uses, or registration name is invalid.";
      public static readonly string TOOLTIP_INVALID_REQUIREMENT = "Missing an activation code for a required application.";

      public Configuration()
      {
         _registrationName = "";
         _clientNumber = "";
         _accountingApps = new ArrayList();
      }

      /// <summary>
      /// Serialize gets called from MockInstaller upon exit if changes are made.
      /// </summary>
      /// <param name="xmlFileName">XML file name</param>

      public void Serialize(string xmlFileName)
      {
         // XmlTextWriter creates or overwrites the file using the system default encoding;
         // XmlIgnore members such as the original values and validation flags are not written.
         XmlSerializer xmlSerialize = new XmlSerializer(typeof(Configuration) );
         using (XmlTextWriter textWriter = new XmlTextWriter(xmlFileName, Encoding.Default))
         {
            xmlSerialize.Serialize(textWriter, this);       
            textWriter.Close();
         }
      }

      /// <summary>
      /// Deserialize gets called from Main upon startup to read the contents of activationConfig.xml.
      /// </summary>
      /// <param name="xmlFileName">XML file name</param>
      /// <returns>Configuration Object</returns>
      public static Configuration DeSerialize(string xmlFileName)
      {
         Trace.WriteLine("=> zenneLin.Configuration.DeSerialize()");
         Trace.WriteLine(String.Format("xmlFileName={0}", xmlFileName));

         XmlSerializer xmlSerialize = new XmlSerializer(typeof(Configuration) );
         Trace.WriteLine(String.Format("xsSerialize={0}", xmlSerialize.ToString()));
         Configuration returnVal;
         using (XmlTextReader xtrReader = new XmlTextReader(xmlFileName))
         {
            // Clearing the resolver keeps the reader from fetching any external DTD or entity the
            // file refers to.
            xtrReader.XmlResolver = null;
            Trace.WriteLine(String.Format("xtrReader={0}", xtrReader.ToString()));
            // The cast assumes the root element is Configuration; any other root makes Deserialize
            // throw before the loop below runs, and the using block still closes the reader.
            returnVal = (Configuration)xmlSerialize.Deserialize(xtrReader);
            Trace.WriteLine(String.Format("returnVal={0}", returnVal.ToString()));
            xtrReader.Close();
         }

         // We need access to the nums uses and activation codes that come with the installation
         // so that we can repopulate these fields if the user tries to insert empty strings
         // here.
         foreach ( AccountingApp accApp in returnVal.AccountingApps )
         {
            if ( accApp.CannotBeRemoved )
            {
               // Taken after deserialization has run the NumUses setter, so a "0" in the file is
               // snapshotted as empty.
               accApp.OriginalNumUses = accApp.NumUses;
               accApp.OriginalActivationCode = accApp.ActivationCode;
            }

            // PO-V application should never be visible.  This works because we set it to the 
            // original value in the revalidation step.
            if ( accApp.FullAppName == "POIV - GarsaTix Interface" )
            {
               // This one app, matched by its exact FullAppName, is always hidden; any other app
               // that is not pre-activated is made visible, and pre-activated apps keep the file's
               // value. Visible is serialized, so Serialize later writes these values.
               accApp.Visible = 0;
            }
            else if ( accApp.PreActivated == 0 )
            {
               accApp.Visible = 1;
            }

         }

         return returnVal;
      }

      /// <summary>
      /// ValidateActivationinfo gets called from MockInstaller
      /// to provide form wide validation.
      /// Checks for validity of Activation Codes, Number of Uses,
      /// and Registration name (assumes all apps have the same
      /// Registration Name).
      /// </summary>
      /// <param name="strErrMsg">Contains Error Message to be displayed</param>
      /// <returns>true if valid, false if invalid</returns>
      public bool ValidateActivationInfo(out string strErrMsg, bool bActivateAllEnabledEntries, bool bIsUpgrade)
      {
         string strFailedApp = "";
         bool bFoundFailure = false;
         strErrMsg = "";
         Hashtable htAccountingApps = new Hashtable();

         // The upgrade pass runs before any code check and returns on its own failure, so restored
         // codes are validated only on the next call.
         if ( bIsUpgrade )
         {
            Trace.WriteLine("ValidateActivationInfo:  This is an Upgrade" );
            foreach( AccountingApp accApp in _accountingApps )
            {
               Trace.WriteLine( string.Format("Screen name: {0}", accApp.ScreenName) );
               // Hashtable.Add throws ArgumentException when two apps share a ScreenName, here and
               // in the second pass.
               htAccountingApps.Add( accApp.ScreenName, accApp );

               bool empty = false;
               if ( accApp.CannotBeRemoved )
               {
                  // Only an emptied code triggers the restore, but both code and NumUses are put
                  // back: an app loaded with code 1234 and uses 5 whose code is cleared gets 1234
                  // and 5 again and is listed in the message.
                  if ( string.IsNullOrEmpty( accApp.ActivationCode ) )
                  {
                     accApp.ActivationCode = accApp.OriginalActivationCode;
                     accApp.NumUses = accApp.OriginalNumUses;
                     empty = true;

                     Trace.WriteLine( string.Format("Num Uses: {0}", accApp.NumUses) );
                     Trace.WriteLine( string.Format("Activation Code: {0}", accApp.ActivationCode) );
                  }

                  if ( empty ) 
                  {
                     bFoundFailure = true;
                     strFailedApp += accApp.FullAppName + "\n";
                  }              
               }     
            }

            if ( bFoundFailure )
            {
               strErrMsg = CANNOT_EMPTY_ACTCODE_NUMUSES + strFailedApp + SETTING_ACTCODE_NUMUSES_TO_ORIG_VAL;
               return false;
            }
         }

         // The table is rebuilt to hold every app, exempt or not, so the requirement pass can look
         // up any required app's FullAppName.
         strFailedApp = "";

         Hashtable htAccountingAppsValid = new Hashtable();
         htAccountingApps.Clear();
         foreach( AccountingApp accApp in _accountingApps )
         {
            accApp.IsValidActivationInfo = true;
            accApp.HasNumUsesButNoActCode = false;
            htAccountingApps.Add( accApp.ScreenName, accApp );

            Trace.WriteLine( string.Format("Screen name: {0}", accApp.ScreenName) );

            // Passing true for the num-uses check makes an app exempt for empty input only when
            // both code and NumUses are empty, so an app with uses but no code is still checked.
            if ( !(IsExemptFromValidation(accApp, bActivateAllEnabledEntries, true)) )
            {
               string numUsesToValidate;

               if ( accApp.OverrideNumUses != "" )
               {
                  numUsesToValidate = accApp.OverrideNumUses;
               }
               else
               {
                  numUsesToValidate = accApp.NumUses;
               }

               if ( string.IsNullOrEmpty(accApp.ActivationCode) )
               {
                  accApp.ActivationCode = string.Empty;
               }

               if ( string.IsNullOrEmpty( numUsesToValidate ) )
               {
                  numUsesToValidate = string.Empty;
               }

               StringBuilder strActivationCode = new StringBuilder();
               strActivationCode.Append( accApp.ActivationCode );

               Trace.WriteLine( string.Format("Num Uses to Validate: {0}", numUsesToValidate) );
               Trace.WriteLine( string.Format("BLD Activation Code: {0}", strActivationCode) );

               int iResult;
               int iTempNum;
               bool bIsNumber = int.TryParse( strActivationCode.ToString(), out iTempNum );

               // Unlike AccountingApp's own check, an empty code here also goes to the native
               // function; a non-numeric code skips the call.
               if ( bIsNumber || string.IsNullOrEmpty(strActivationCode.ToString()) ) 
               {
                  Trace.WriteLine("ValidateActivationInfo(out): Before ValidateActivationCode" );
                  iResult = ValidateActivationCode(   RegistrationName, 
                                                      accApp.AbbrAppName, 
                                                      numUsesToValidate, 
                                                      strActivationCode );
                  Trace.WriteLine("ValidateActivationInfo(out): After ValidateActivationCode" );
               }
               else if ( accApp.PreActivated == 1 )
               {
                  iResult = 1;
               }
               else            
               {
                  iResult = 0;
               }

               accApp.ActivationCode = strActivationCode.ToString();

               Trace.WriteLine( string.Format("Activation Code: {0}", accApp.ActivationCode) );

               if ( iResult == 0 )
               {
                  Trace.WriteLine( string.Format("Num Uses: {0}", accApp.NumUses) );

                  // Both branches count as a failure and list the app; with uses set and no code
                  // only HasNumUsesButNoActCode is set, otherwise the app is marked invalid with
                  // the invalid-code tooltip.
                  if ( !string.IsNullOrEmpty( accApp.NumUses ) && string.IsNullOrEmpty( accApp.ActivationCode ) )
                  {
                     Trace.WriteLine("Activation Failed:  Num Uses but no Activation Code" );
                     
                     accApp.HasNumUsesButNoActCode = true;
                  }
                  else 
                  {
                     accApp.IsValidActivationInfo = false;
                     accApp.ToolTipText = TOOLTIP_INVALID_ACT_CODE;
                  }

                  strFailedApp = strFailedApp + accApp.FullAppName + "\n";     
            
                  Trace.WriteLine( string.Format("Activation Failed: {0}", strFailedApp) );

                  bFoundFailure = true;
               }
               else
               {
                  // Only apps with a non-zero native result land here; exempt apps never do, so an
                  // exempt app named as a requirement counts as missing in the next pass.
                  htAccountingAppsValid.Add( accApp.ScreenName, accApp );
               }  
            }
         }
         // Every app is checked before returning, so the message lists all failed apps, and the
         // requirement pass runs only once every checked code is accepted.
         if( bFoundFailure )
         {
            strErrMsg = INCORRECT_ACT_CODE + strFailedApp + ENTER_ACT_CODE_AGAIN;
            Trace.WriteLine( string.Format("Activation Failed: {0}", strErrMsg) );

            return false;
         }

         bFoundFailure = false;
         // Apps are taken in list order and the method returns at the first with unmet
         // requirements, leaving later apps' IsMissing flags as they were.
         foreach( AccountingApp accApp in _accountingApps  )
         {
            if ( !(IsExemptFromValidation( accApp, bActivateAllEnabledEntries, true )) )
            {
               strFailedApp = string.Empty;

               foreach( FeatureRequirement fr in accApp.FeatureRequirements  )
               {
                  fr.IsMissing = false;
                  // The lookup serves only to get the FullAppName for the message; every
                  // requirement's name is appended, met or not.
                  AccountingApp _accApp = ((AccountingApp)htAccountingApps[fr.ScreenName]);
                  string _accAppFAN = _accApp.FullAppName;
                  strFailedApp = strFailedApp + _accAppFAN + "\n";

                  // Any-of mode: failure is assumed at each requirement and cleared at the first
                  // one found valid, which ends the loop. With requirements A then B and only B
                  // valid, the flag is true after A, then false at B. With no requirements the
                  // flag keeps its prior value, which is false here because a true value has
                  // already returned.
                  if( accApp.CombineFeatureRequirementsMethod == 0 )
                  {
                     bFoundFailure = true;
                     if( htAccountingAppsValid.Contains( fr.ScreenName ) )
                     {
                        bFoundFailure = false;
                        break;
                     }
                  }
                  else
                  {
                     // All-of mode checks every requirement without stopping, marks each one not
                     // found valid as IsMissing, and fails on any single miss.
                     if( !(htAccountingAppsValid.Contains( fr.ScreenName )) )
                     {
                        bFoundFailure = true;
                        fr.IsMissing = true;
                     }
                  }
               }
               if( bFoundFailure )
               {
                  if( accApp.CombineFeatureRequirementsMethod == 0 )
                  {
                     strErrMsg = string.Format( INCORRECT_REQUIREMENT_OR, accApp.FullAppName ) + strFailedApp;
                     Trace.WriteLine( string.Format("Incorrect Requirement: {0}", strErrMsg) );
                     // In any-of mode no single requirement is to blame, so every one is marked
                     // missing.
                     foreach( object fr in accApp.FeatureRequirements )
                     {
                        ((FeatureRequirement)fr).IsMissing = true;
                     }
                  }
                  else
                  {
                     strErrMsg = string.Format( INCORRECT_REQUIREMENT_AND, accApp.FullAppName ) + strFailedApp;
                  }
                  strErrMsg += ENTER_ACT_CODE_FOR_REQUIRED_APP;
                  accApp.ToolTipText = TOOLTIP_INVALID_REQUIREMENT;

                  return false;
               } 
            }
         }
         return true;
      }

      /// <summary>
      /// Rules are tried in order and the first match decides: AbbrAppName "TS" is never exempt;
      /// hidden, pre-activated and always-installed apps are exempt; with
      /// bActivateAllEnabledEntries an app whose EnableActivationCode is 1 is not exempt. Past
      /// that, with bCheckNumUses an app is exempt only when NumUses and ActivationCode are both
      /// empty, and without it an empty ActivationCode alone exempts it.
      /// </summary>
      static public bool IsExemptFromValidation( AccountingApp accApp, bool bActivateAllEnabledEntries, bool bCheckNumUses )
      {
         if ( accApp.AbbrAppName == "TS" )
            return false;

         if ( accApp.Visible == 0 )
            return true;

         if ( accApp.PreActivated  == 1 )
            return true;

         if ( accApp.AlwaysInstall == 1 )
            return true;

         if ( bActivateAllEnabledEntries == true && accApp.EnableActivationCode == 1 )
            return false;

         if ( bCheckNumUses )
         {
            if ( string.IsNullOrEmpty( accApp.NumUses ) )
            {
               Trace.WriteLine("Num Uses is Null or empty");
            }

            if ( string.IsNullOrEmpty( accApp.ActivationCode ) )
            {
               Trace.WriteLine("ActivationCode is Null or empty");
            }

            if ( string.IsNullOrEmpty( accApp.NumUses ) && string.IsNullOrEmpty( accApp.ActivationCode ) )
            {
               return true;
            }
         }
         else if ( string.IsNullOrEmpty( accApp.ActivationCode ) )
         {
            return true;
         }

         return false;
      }
      
      /// <summary>
      /// Judges an app only by which apps hold a stored code, with no native call. AlwaysInstall 1
      /// passes. A hidden app in mode 0 needs any one requirement with a code and fails with none;
      /// in mode 1 it needs every requirement to have a code and passes with none. A visible app
      /// passes only if its own code is not empty. Any other Visible or mode value leaves the
      /// result true.
      /// </summary>
      public bool IsValidAppToInstall( AccountingApp accApp)
      {
         bool result = true;

         if (accApp.AlwaysInstall == 1)
            return true;

         Hashtable htAccountingApps = new Hashtable();
         foreach( AccountingApp _accApp in AccountingApps )
         {
            // Only the empty string is excluded, so a null ActivationCode counts as having a code;
            // duplicate ScreenNames among coded apps make Add throw.
            if ( _accApp.ActivationCode != "" )
            {
               htAccountingApps.Add(_accApp.ScreenName, _accApp);
            }
         }

         if ((accApp.CombineFeatureRequirementsMethod == 0) &&
            (accApp.Visible == 0))
         {
            result = false;
            foreach (FeatureRequirement fr in accApp.FeatureRequirements)
            {
               if (htAccountingApps.Contains(fr.ScreenName))
               {
                  return true;
               }
            }
         }

         if ((accApp.CombineFeatureRequirementsMethod == 1) &&
            (accApp.Visible == 0))
         {
            result = true;
            foreach (FeatureRequirement fr in accApp.FeatureRequirements)
            {
               if (!(htAccountingApps.Contains(fr.ScreenName)))
               {
                  return false;
               }
            }
         }

         if ((accApp.Visible == 1) && (accApp.ActivationCode != ""))
         {
            return true;
         }

         if ((accApp.Visible == 1) && (accApp.ActivationCode == ""))
         {
            return false;
         }

         return result;
      }

      /// <summary>
      /// Getters and setters
      /// These are required for serialization.
      /// </summary>

      [System.Xml.Serialization.XmlElement]
       public string RegistrationName
       {
          get{return _registrationName;}
          set{_registrationName = value;}
       }

       /// <summary>
       /// Getters and setters
       /// These are required for serialization.
       /// </summary>
       [System.Xml.Serialization.XmlElement]
        public string ClientNumber
       {
          get{return _clientNumber;}
          set{_clientNumber = value;}
       }

      /// <summary>
      /// Getter and setter
      /// This is required for serialization.
      /// This property holds the available accounting applications that can
      /// be installed.  This list is read from the configuration file.
      /// </summary>
      [System.Xml.Serialization.XmlArrayItem(Type=typeof(AccountingApp))]
      public ArrayList AccountingApps
      {
         get{return _accountingApps;}
         set{_accountingApps = value;}
      }
   }
}
