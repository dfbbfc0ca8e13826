using System;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Reflection;

using Sage.Services;

namespace UpdateTsOfficeProductManifest
{
	/// <summary>
	/// Summary description for StartClass.
	/// </summary>
	public class StartClass
	{
		public const string ACCOUNTING_APPLICATION = "Accounting";
		public const string ESTIMATING_APPLICATION = "Estimating";
		public const string STEPAYROLL_APPLICATION = "STEPayroll";

		string _supportDir;
		private System.IO.StreamWriter _LogFileStream;


		public StartClass()
		{
			// Hooked before anything else so that assemblies the installer references are loaded
			// from SupportDir. That lookup only works once SupportDir has been set.
			System.AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);
		}

		#region Public Members

		public string SupportDir
		{
			get
			{
				return _supportDir;
			}
			set
			{
				// Quotes are stripped so that a path passed quoted on the command line can be
				// combined with file names. A null value throws here.
				_supportDir = value.Replace("\"", "");
			}
		}

		public string TraceMsgFromException(string funcname, Exception e)
		{
			return string.Format("in UpdateTsOfficeProductManifest.StartClass.{0}(), exception:{1}\n{2}", funcname, e.Message, e.StackTrace);
		}

		private void InitStreamWriter()
		{
			if (_LogFileStream == null)
			{
				try
				{
					// INSTTIMESTAMP lets every tool in one install share a log name. Without it
					// the prefix is day, hour and minute, such as "Mon1432_", so runs in the same
					// minute share a file.
					string temp1 = Environment.GetEnvironmentVariable("INSTTIMESTAMP");

					if (temp1 == null)
					{
						temp1 = string.Format("{0:dddHHmm}_", System.DateTime.Now);
					}

					string temp2 = Environment.GetEnvironmentVariable("TEMP");

					if (temp2 == null)
					{
						// When TEMP is unset, the log goes to the root of C:.
						temp2 = "C:";
					}

					string logfile = string.Format(@"{0}\{1}Solvinor Product Manifest Writer.log", temp2, temp1);

					// if logfile doesn't exist yet then create it, otherwise append to the previously existing file
					if (!System.IO.File.Exists(logfile))
					{
						_LogFileStream = System.IO.File.CreateText(logfile);
					}
					else
					{
						_LogFileStream = System.IO.File.AppendText(logfile);
					}
				}

				catch (Exception ex)
				{
					// On failure _LogFileStream stays null. WriteLogString then throws on it,
					// catches that, and the message reaches only the trace output.
					Trace.WriteLine(TraceMsgFromException("InitStreamWriter", ex));
				}
			}
		}

		//===============================================================
		public void WriteLogString(string strMessage)
		{
			try
			{
				InitStreamWriter();

				Trace.WriteLine(strMessage);

				_LogFileStream.WriteLine(strMessage);
			}

			catch (Exception ex)
			{
				Trace.WriteLine(TraceMsgFromException("WriteLogString", ex));
			}

			finally
			{
				// The file is closed after every message, so it is never held open between writes
				// and each call appends anew.
				if (_LogFileStream != null)
				{
					_LogFileStream.Flush();
					_LogFileStream.Close();
					_LogFileStream = null;
				}
			}
		}

//===============================================================
//===============================================================

		public int StartMethod(string[] args)
		{
			int exitCode = Convert.ToInt32(exitCodeEnum.Success);

			// 0 = productVersion   - the version string
			// 1 = productSuiteName - such as accSuite, useSuite, estSuite, stpSuite
			// 2 = xmlFilename      - such as acc_ts_ai_2003.xml
			// 3 = application      - for legacy use, which of the three main programs is it? Accounting or Estimating or STEPayroll
			// 4 = alphaVersion     - such as the letter "A" or "NotUsed"
			// 5 = description      - such as "TS Accounting InfoCenter" or "NotUsed"
			// 6 = updateVersion    - string representing an integer
			// 7 = SupportDir	    - %ALLUSERSPROFILE%\Application Data\PrinoZa\TS Office

			string productVersion = "";
			string productSuiteName = "";
			string xmlFilename = "";
			string application = "";

			string alphaVersion = "NotUsed";
			string description = "NotUsed"; 
			string updateVersion = "";
			string SIMManagedProduct = "False";
		
			try
			{
				// The 6-argument form has no alphaVersion or description, so both keep "NotUsed".
				if (args.Length == 6)
				{
					productVersion = args[0];
					productSuiteName = args[1];
					xmlFilename = args[2];
					application = args[3];
					updateVersion = args[4];
					SupportDir = args[5];
				}
				else if (args.Length == 8)
				{
					productVersion = args[0];
					productSuiteName = args[1];
					xmlFilename = args[2];
					application = args[3];
					alphaVersion = args[4];  
					description = args[5];
					updateVersion = args[6];
					SupportDir = args[7];
				}
				else
				{
					WriteLogString(string.Format("in UpdateTsOfficeProductManifest.StartClass.StartMethod(), invalid number ({0}) of arguments, should be 6 or 8", args.Length));

					return Convert.ToInt32(exitCodeEnum.InvalidNumberOfParams);
				}

				// SIMManagedProduct is always "False" here, so the result depends on the
				// application name alone.
				bool SIMManaged = CheckSIMManaged(application, SIMManagedProduct);

				WriteLogString(
					"productVersion=" + productVersion +
					"\nproductSuiteName=" + productSuiteName +
					"\nxmlFileName=" + xmlFilename +
					"\napplication=" + application +
					"\nalphaVersion=" + alphaVersion +
					"\ndescription=" + description +
					"\nupdateVersion=" + updateVersion +
					"\nSupportDir=" + SupportDir +
					"\nSIMManagedProduct=" + SIMManaged);

				SIMVersion verObj = new SIMVersion(productVersion, 5);   // 5 position version string

				// This keeps only Major.Minor, so Major 12 and Minor 0 give suite version "12.0".
				// Every suite match below uses this string.
				string productSuiteVersion = string.Format("{0}.{1}", verObj.Major, verObj.Minor);   // 5 position version converted to 4 position

				// This runs first and saves on its own, so suites of other versions are
				// deactivated before the current one is written. Its result is only logged and
				// does not affect the exit code.
				DeActivateExisting(productSuiteName, productSuiteVersion);

			    MiscProductsInstaller miscProducts = new MiscProductsInstaller();

					bool miscWriteSucceeded = miscProducts.WriteProductManifestInfo(xmlFilename, productSuiteName, productVersion, alphaVersion, description, updateVersion);

				if (!miscWriteSucceeded)
				{
					WriteLogString("in UpdateTsOfficeProductManifest.StartClass.StartMethod(), miscProducts.WriteProductManifestInfo() failed");
				}
				
				bool patchUtilitySucceeded = true;

				// This comparison is case-sensitive, unlike the one in CheckSIMManaged.
				if (application == ACCOUNTING_APPLICATION || application == STEPAYROLL_APPLICATION)
				{
					PatchUtilityInstaller patchUtility = new PatchUtilityInstaller();

					patchUtilitySucceeded = patchUtility.WriteProductManifestInfo(productSuiteName, productVersion, alphaVersion, description, updateVersion);

					if (!patchUtilitySucceeded)
					{
						WriteLogString("in UpdateTsOfficeProductManifest.StartClass.StartMethod(), patchUtility.WriteProductManifestInfo() failed");
					}
				}
				
				//Now handle SIM managed product manifest writes
				bool SIMWriteReturn = true;

				if(SIMManaged)
				{
					//SIM Managed product
					//Write it to the Manifest as such
					SIMWriteReturn = WriteSIMManagedProductToManifest(productSuiteName, productSuiteVersion, application, verObj);
					if(!SIMWriteReturn)
					{
						WriteLogString("in UpdateTsOfficeProductManifest.StartClass.StartMethod(), WriteSIMManagedProductToManifest() failed");
					}
				}

				// The three writes run independently, and any one failing gives exit code 2 after
				// all have been tried.
				if (!miscWriteSucceeded || !patchUtilitySucceeded || !SIMWriteReturn)
				{
					exitCode = Convert.ToInt32(exitCodeEnum.UnspecifiedError);
				}
			}

			catch (Exception ex)
			{
				WriteLogString(TraceMsgFromException("StartMethod", ex));
				
				return Convert.ToInt32(exitCodeEnum.UnspecifiedError); 
			}

			return exitCode;
		}

		/// <summary>
		/// Writes the SIM managed product into the manifest file
		/// This overwrites the ManagedProduct entry in the suite file
		/// </summary>
		/// <param name="productSuiteName"></param>
		/// <param name="productSuiteVersion"></param>
		/// <param name="managedProductName"></param>
		/// <param name="simVer"></param>
		/// <returns></returns>
		bool WriteSIMManagedProductToManifest(string productSuiteName, string productSuiteVersion, string managedProductName, SIMVersion simVer)
		{
			bool result = true;

			try
			{
				WriteLogString("****WriteSIMManagedProductToManifest****");

				// This is a fresh load of the manifest, so it sees what DeActivateExisting saved.
				ProductManifest manifest = new ProductManifest(true);

				Suite foundSuite = null;
				foreach(Suite suite in manifest.Suites)
				{
					WriteLogString(string.Format("Checking Suite: {0} Version: {1}",suite.Name,suite.Version));
					// Name and version must match exactly, case included. With no match a new
					// suite is added.
					if(suite.Name == productSuiteName && suite.Version == productSuiteVersion)
					{
						WriteLogString("Found matching suite");
						foundSuite = suite;
						break;
					}
				}
				if(foundSuite == null)
				{
					//Create a new Suite in the manifest
					foundSuite = new Suite();
					foundSuite.Name = productSuiteName;
					foundSuite.Version = productSuiteVersion;

					manifest.Suites.Add(foundSuite);
				}

				SIMManagedProduct foundManagedProduct = null;
				foreach(SIMManagedProduct p in foundSuite.SIMManagedProducts) 
				{
					// The match ignores case and has no break, so if several products share the
					// name, the last one is updated.
					if(String.Compare(p.Name, managedProductName, true) == 0) 
					{
                        foundManagedProduct = p;
					}
				}

				if(foundManagedProduct == null)
				{
					//Create a new SIMManagedProduct in the manifest
					foundManagedProduct = new SIMManagedProduct();
					foundManagedProduct.Name = managedProductName;
					foundSuite.SIMManagedProducts.Add(foundManagedProduct);
				}

				//Update the version of SIMManagedProduct to the new one
				foundManagedProduct.Version = simVer.ToString(5);

				WriteLogString("Saving product manifest - UpdateTsOfficeProductManifest:WriteSIMManagedProductToManifest");
				manifest.Save();
			}
			catch(Exception ex)
			{
				WriteLogString(TraceMsgFromException("WriteSIMManagedProductToManifest", ex));
				result = false;
			}


			return result;
		}

		bool CheckSIMManaged(string application, string SIMManagedProduct)
		{
			//Returns the parsed SIMManagedProduct flag when it is true
			//Otherwise the Accounting, STEPayroll and Estimating applications are treated as SIM managed
                           
			bool test = false;

			try
			{
				// An unparsable flag counts as false.
				test = Boolean.Parse(SIMManagedProduct);
			}
			catch
			{
			}

			// When the flag is false, Accounting, STEPayroll and Estimating still count as SIM
			// managed, compared without regard to case.
			if(!test)		//detect if sim managed is false, when it is sim managed this will pass
			{
				if(String.Compare(application, ACCOUNTING_APPLICATION, true) == 0)
				{
					test = true;
				}
				else if(String.Compare(application, STEPAYROLL_APPLICATION, true) == 0)
				{
					test = true;
				}
				else if(String.Compare(application, ESTIMATING_APPLICATION, true) == 0)
				{
					test = true;
				}
			}

			return test;
		}

		public bool DeActivateExisting(string strProductSuiteName, string strProductSuiteVersion)
		{
			bool result = true;

			try
			{
				WriteLogString("****DeActivateExisting an existing product manifest****");

				ProductManifest manifest = new ProductManifest(true);

				foreach(Suite suite in manifest.Suites)
				{
					WriteLogString(string.Format("Checking Suite: {0} Version: {1}",suite.Name,suite.Version));
					// Every product in a suite with the same name but another version is
					// deactivated. The suite at the current version is left as it is.
					if(suite.Name == strProductSuiteName && suite.Version != strProductSuiteVersion)
					{
						foreach(Product p in suite.Products)
						{
							WriteLogString(string.Format("Setting Active flag to FALSE for product {0}",p.ProductName.ToString()));
							p.Active = false;
						}
					}
				}
				WriteLogString("Saving product manifest - UpdateTsOfficeProductManifest:DeActivateExisting");
				// This saves even when nothing was changed.
				manifest.Save();
			}
			catch(Exception ex)
			{
				WriteLogString(TraceMsgFromException("DeActivateExisting", ex));
				result = false;
			}

		
			return result;
		}

		private Assembly ResolveAssembly(object sender, ResolveEventArgs args)
		{
			try
			{
				WriteLogString("Inside ResolveAssembly in UpdateTsOfficeProductManifest 1027");

				// args.Name looks something like the following:
				// MiscProductsInstaller, Version=12.0.0.195, Culture=neutral, PublicKeyToken=null

				string temp1 = args.Name;
				WriteLogString("args.Name is " + args.Name);

				// parts[0] is the simple assembly name, as in "MiscProductsInstaller".
				string[] parts = temp1.Split(',');
				WriteLogString("SupportDir is " + SupportDir);
				WriteLogString("parts[0] is "+ parts[0]);

				string path = System.IO.Path.Combine(SupportDir, parts[0]);

				// The whole dotted name keeps its segments: "SupportDir\Foo.XmlSerializers"
				// becomes "SupportDir\Foo.XmlSerializers.dll", the serializer file, not the
				// main assembly.
				path = path + ".dll";

				WriteLogString("Assembly path is " + path);
				return Assembly.LoadFrom(path);
			}

			catch(Exception ex)
			{
				WriteLogString(TraceMsgFromException("ResolveAssembly", ex));
			}

			// Returning null lets the runtime report the load failure as usual.
			return null;
		}
		#endregion

		/// <summary>
		/// These values become the process exit code.
		/// </summary>
		public enum exitCodeEnum
		{
			Success = 0,
			InvalidNumberOfParams = 1,
			UnspecifiedError = 2
		}
	}
}
