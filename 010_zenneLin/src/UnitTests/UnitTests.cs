/*
 * NUnit tests that load XML fixture files through Configuration and MiscProductInfo and check
 * round-trip serialization, form-wide activation validation and IsValidAppToInstall. Round-trip
 * tests deserialize a file, save it under another name and compare the two line by line with
 * CompareFiles. Validation tests check ValidateActivationInfo's result and its exact message. The
 * install tests log each result to a trace file through a listener that the TearDown method
 * removes.
 */
using System;
using System.Diagnostics;
using System.IO;

using NUnit.Framework;
using zenneLin;

namespace zenneLin.UnitTests
{
   /// <summary>
   /// Summary description for UnitTests.
   /// </summary>
   [TestFixture]
   public class UnitTests
   {
      private Configuration _configuration;
      /// <summary>
      /// The file names are relative, so they resolve against the test run's working directory;
      /// serialization tests and trace listeners overwrite their output files on every run.
      /// </summary>
      private string _SerializedBaseline = "UnitTestSerialized.xml";
      private string _validationTestTUO = "ValidationTestTUO.xml";
      private string _validationTestBATS = "ValidationTestBATS.xml";
      private string _ANDTest = "ValidationANDTest.xml";
      private string _ORTest = "ValidationORTest.xml";
      private string _IsInstalledTestFail = "IsInstallableTestFail.xml";
      private string _IsInstalledTestFailTrace = "IsInstallableTestFailTrace.txt";
      private string _IsInstalledTestSuccess = "IsInstallableTestSuccess.xml";
      private string _IsInstalledTestSuccessTrace = "IsInstallableTestSuccessTrace.txt";
      private string _MiscProductsBaseline = "tsMiscProductsDataObjectsUnitTestBase.xml";
      private string _MiscProductsUnitTest = "tsMiscProductsDataObjectsUnitTest.xml";

      public UnitTests()
      {
      }

      [Test]
      public void SerializationTest()
      {
         // The comparison passes only if the saved text matches the input line for line, so the
         // input must already hold the Visible values DeSerialize sets and be laid out exactly as
         // XmlSerializer writes it.
         _configuration = Configuration.DeSerialize(_validationTestTUO);
         _configuration.Serialize(_SerializedBaseline);
         CompareFiles(_validationTestTUO, _SerializedBaseline);
      }

      /// <summary>
      /// Throws on the first line that differs, or when one file has lines left after the end of
      /// the other. The readers are closed however the comparison ends.
      /// </summary>
      private void CompareFiles(string file1, string file2)
      {
         string s1;
         string s2;
         using (StreamReader readerFile1 = new StreamReader(file1))
         using (StreamReader readerFile2 = new StreamReader(file2))
         {
            // Read to the end of the file with the DesktopActivationConfig.xml in it.
            while( ( s1 = readerFile1.ReadLine() ) != null && (s2 = readerFile2.ReadLine()) != null)
            {
               // While we aren't at the end of either file, keep reading the other and 
               // comparing it to the line we just read.  If they are ever different, 
               // throw an error.
               if( s1 != s2 )
               {
                  throw new Exception(String.Format("{0} and {1} are NOT the same!", file1, file2));
               }
            }
            // The && in the loop condition stops reading file2 once file1 has ended, so after the
            // loop either s1 still holds an unmatched line or file2 must yield no further line.
            if( s1 != null || readerFile2.ReadLine() != null )
            {
               throw new Exception(String.Format("{0} and {1} are NOT the same!", file1, file2));
            }
            readerFile1.Close();
            readerFile2.Close();
         }
      }

		[Test]
      public void ValidationTest()
      {
         _configuration = Configuration.DeSerialize(_validationTestTUO);

         string errorMsg;
         // False for bActivateAllEnabledEntries leaves EnableActivationCode out of the exemption
         // rules and false for bIsUpgrade skips the restore pass; any app reaching the native
         // check needs tsACV.dll to load.
         bool bRetVal = _configuration.ValidateActivationInfo(out errorMsg, false, false ); 

         if ( bRetVal == false )
         {
            // Fail by throwing exception with error message.
            throw new Exception( errorMsg );
         }

         _configuration = Configuration.DeSerialize(_validationTestBATS);
         bRetVal = _configuration.ValidateActivationInfo(out errorMsg, false, false ); 

         if ( bRetVal == false )
         {
            // Fail by throwing exception with error message.
            throw new Exception( errorMsg );
         }
      }

		[Test]
		public void ValidationANDFailureTest()
		{
         string errorMsg;

         string knownError;
         // The expected text uses the same constants as the code, with required apps in the order
         // their FeatureRequirement entries appear in the fixture; in all-of mode every required
         // name appears, met or not.
         knownError = Configuration.INCORRECT_REQUIREMENT_AND +
                                  "General Ledger\n"             +
                                  "Property Management\n"        +
                                  Configuration.ENTER_ACT_CODE_FOR_REQUIRED_APP;

         // Formatting the whole string fills the {0} in the header; this works only while no other
         // part contains a brace.
         knownError = String.Format( knownError, "Advanced Retail" );

         _configuration = Configuration.DeSerialize(_ANDTest);

         if ( _configuration.ValidateActivationInfo(out errorMsg, false, false ) == true )
         {
            // Fail by throwing exception with error message.
            throw new Exception("Expected failure: ValidationANDFailureTest returned true");
         }

         if ( errorMsg != knownError )
         {
            throw new Exception(String.Format( "Expected error message:\n{0}\nWe got:\n{1}", knownError, errorMsg));
         }
      }

		[Test]
		public void ValidationORFailureTest()
		{
         string errorMsg;

         string knownError;
         // In any-of mode this message appears only when none of the required apps passed the code
         // check, with names again in the fixture's requirement order.
         knownError = Configuration.INCORRECT_REQUIREMENT_OR +
                                  "General Ledger\n"             +
                                  "Property Management\n"        +
                                  Configuration.ENTER_ACT_CODE_FOR_REQUIRED_APP;

         knownError = String.Format( knownError, "Advanced Retail" );

         _configuration = Configuration.DeSerialize(_ORTest);

         if ( _configuration.ValidateActivationInfo (out errorMsg, false, false ) == true )
         {
            // Fail by throwing exception with error message.
            throw new Exception("Expected failure: ValidationORFailureTest returned true");
         }

         if ( errorMsg != knownError )
         {
            throw new Exception(String.Format( "Expected error message:\n{0}\nWe got:\n{1}", knownError, errorMsg));
         }

      }

      [Test]
      public void IsValidAppToInstallTestFail()
      {
         // Add logging
         AddTraceListener(_IsInstalledTestFailTrace);

         _configuration = Configuration.DeSerialize(_IsInstalledTestFail);

         // Every app in this fixture must be rejected; the first one accepted throws and ends the
         // test.
         foreach (AccountingApp accApp in _configuration.AccountingApps)
         {
            bool result = _configuration.IsValidAppToInstall(accApp);
            Trace.WriteLine(String.Format("IsValidAppToInstallTestFail returned {0} for application {1}.", result, accApp.FullAppName));
            if (result == true)
            {
               throw new Exception(String.Format("IsValidAppToInstallTestFail: unexpected IsValidAppToInstall return value for application '{0}'.", accApp.FullAppName));
            }
         }
         Trace.Flush();
      }

      [Test]
      public void IsValidAppToInstallTestSuccess()
      {
         // Add logging
         AddTraceListener(_IsInstalledTestSuccessTrace);

         _configuration = Configuration.DeSerialize(_IsInstalledTestSuccess);

         // Every app in this fixture must be accepted; the first rejection throws.
         foreach (AccountingApp accApp in _configuration.AccountingApps)
         {
            bool result = _configuration.IsValidAppToInstall(accApp);
            Trace.WriteLine(String.Format("IsValidAppToInstallTestSuccess returned {0} for application {1}.", result, accApp.ScreenName));
            if (result == false)
            {
               throw new Exception(String.Format("IsValidAppToInstallTestSuccess: unexpected IsValidAppToInstall return value for application '{0}'.", accApp.ScreenName));
            }
         }
         Trace.Flush();
         // Closing Trace closes every listener still added.
         Trace.Close();
      }

      /// <summary>
      /// Holds the listener added by the current test so RemoveTraceListener can find it; null when
      /// the test added none.
      /// </summary>
      private TextWriterTraceListener _traceListener;

      /// <summary>
      /// Creates or truncates the trace file and adds its listener to the process-wide
      /// Trace.Listeners, so Configuration's trace output during the test also goes to the file.
      /// </summary>
      private void AddTraceListener(string filename)
      {
         // Add logging
         TextWriterTraceListener myTextListener = new TextWriterTraceListener(File.Create(filename));
         Trace.Listeners.Add(myTextListener);
         _traceListener = myTextListener;
      }

      /// <summary>
      /// Each test's log listener is removed and closed after it, whether the test passed or not,
      /// so no later trace goes into its file.
      /// </summary>
      [TearDown]
      public void RemoveTraceListener()
      {
         if (_traceListener != null)
         {
            Trace.Listeners.Remove(_traceListener);
            _traceListener.Close();
            _traceListener = null;
         }
      }

		/// <summary>
		/// Round-trips the baseline through MiscProductInfo, so the comparison fails if any
		/// FeatureMiscProduct attribute is lost or written differently.
		/// </summary>
		[Test]
		public void MiscProductDataObjectsSerializationTest()
		{
         MiscProductInfo.DeSerialize(_MiscProductsBaseline).Serialize(_MiscProductsUnitTest);
         CompareFiles(_MiscProductsBaseline, _MiscProductsUnitTest);


		}
   }
}
