/*
 * Reads the FeatureMiscProducts table of an MSI package through the Windows Installer COM
 * automation objects and writes the rows out as a zenneLin.MiscProductInfo XML file.
 * CreateMiscProductInfoXml is the instance entry point: it records the support directory used by
 * the AssemblyResolve handler, opens a fresh log in TEMP, picks the output folder, then calls the
 * file overload of BuildMiscProductInfoFromMsiDatabase. That overload fills a MiscProductInfo
 * through the record overload and hands it to its Serialize method. Inside the record loop, the
 * first bracketed property name in each VersionInfoFile is expanded by ParseMsiProperty when an
 * install handle is given. The build and create methods report failure by returning false and
 * tracing or logging the message rather than throwing.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Lifetime;
using WindowsInstaller;
using zenneLin;


namespace tsMsiActivationAccessor
{
	/// <summary>
	/// Deriving from MarshalByRefObject lets an instance be called through a proxy from another
	/// application domain instead of being copied into it.
	/// </summary>
	public class tsMsiFeatureMiscProductsAccessor : System.MarshalByRefObject
	{
		// Handle to the log file to write to
		string _strLogFile;
		/// <summary>
		/// Opened lazily by InitStreamWriter and closed and reset to null at the end of every
		/// WriteLogString call, so it holds no open file between calls.
		/// </summary>
		private StreamWriter _LogFileStream;

		#region COM interop declarations

		/// <summary>
		/// Passed as both the class ID and the interface ID to CoCreateInstance, and the returned
		/// object is cast straight to WindowsInstaller.Installer.
		/// </summary>
		const string PROGID_WINDOWSINSTALLER = "{000C1090-0000-0000-C000-000000000046}";

		#region COM stuff

		/// <summary>
		/// Flag values for CoCreateInstance's context argument; the combined members are bitwise
		/// ORs, e.g. CLSCTX_SERVER is 0x1|0x4|0x10 = 0x15 and CLSCTX_ALL adds 0x2 to give 0x17.
		/// Only CLSCTX_INPROC_SERVER is passed in this file.
		/// </summary>
		[Flags]
		enum CLSCTX : uint
		{
			CLSCTX_INPROC_SERVER = 0x1,
			CLSCTX_INPROC_HANDLER = 0x2,
			CLSCTX_LOCAL_SERVER = 0x4,
			CLSCTX_INPROC_SERVER16 = 0x8,
			CLSCTX_REMOTE_SERVER = 0x10,
			CLSCTX_INPROC_HANDLER16 = 0x20,
			CLSCTX_RESERVED1 = 0x40,
			CLSCTX_RESERVED2 = 0x80,
			CLSCTX_RESERVED3 = 0x100,
			CLSCTX_RESERVED4 = 0x200,
			CLSCTX_NO_CODE_DOWNLOAD = 0x400,
			CLSCTX_RESERVED5 = 0x800,
			CLSCTX_NO_CUSTOM_MARSHAL = 0x1000,
			CLSCTX_ENABLE_CODE_DOWNLOAD = 0x2000,
			CLSCTX_NO_FAILURE_LOG = 0x4000,
			CLSCTX_DISABLE_AAA = 0x8000,
			CLSCTX_ENABLE_AAA = 0x10000,
			CLSCTX_FROM_DEFAULT_CONTEXT = 0x20000,
			CLSCTX_INPROC = CLSCTX_INPROC_SERVER | CLSCTX_INPROC_HANDLER,
			CLSCTX_SERVER = CLSCTX_INPROC_SERVER | CLSCTX_LOCAL_SERVER | CLSCTX_REMOTE_SERVER,
			CLSCTX_ALL = CLSCTX_SERVER | CLSCTX_INPROC_HANDLER
		}

		/// <summary>
		/// PreserveSig = false turns a failing HRESULT into an exception and makes the COM out
		/// pointer the return value; the caller's catch then turns that exception into a false
		/// result.
		/// </summary>
		[DllImport("ole32.dll", ExactSpelling = true, PreserveSig = false)]
		[return: MarshalAs(UnmanagedType.Interface)]
		private static extern object CoCreateInstance([MarshalAs(UnmanagedType.LPStruct), In] Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter, CLSCTX dwClsContext, [MarshalAs(UnmanagedType.LPStruct), In] Guid riid);

		#endregion

		#endregion

		#region Helper Methods
		static readonly string FEATURE_ALLMISCPRODUCTS_QUERY = "SELECT FeatureMiscProducts.ProductName,FeatureMiscProducts.ProductDescription,FeatureMiscProducts.VersionInfoFile, FeatureMiscProducts.LeaveActiveOnUninstall FROM FeatureMiscProducts";

		/// <summary>
		/// Record fields are 1-based and follow the column order of FEATURE_ALLMISCPRODUCTS_QUERY:
		/// name 1, description 2, version file 3, leave-active flag 4. Reordering the SELECT means
		/// changing these constants together with it.
		/// </summary>
		static readonly int FIELD_PRODUCTNAME = 1;
		static readonly int FIELD_PRODUCTDESCRIPTION = FIELD_PRODUCTNAME + 1;
		static readonly int FIELD_VERSIONINFOFILE = FIELD_PRODUCTDESCRIPTION + 1;
		static readonly int FIELD_LEAVACTIVEONUNINSTALL = FIELD_VERSIONINFOFILE + 1;		


		#endregion
		#region misc methods
		/// <summary>
		/// Opens a writer only when none is open; both branches end up adding to the end of the
		/// file. If TEMP is not set, GetEnvironmentVariable returns null and Path.Combine throws
		/// ArgumentNullException, which WriteLogString catches.
		/// </summary>
		private void InitStreamWriter()
		{
			if(_LogFileStream == null)
			{
				//Determine a log filename from the machine's temp folder
				String TEMP_PATH = System.Environment.GetEnvironmentVariable("TEMP");
				_strLogFile = System.IO.Path.Combine(TEMP_PATH, "Solvinor tsMsiActivationAccessor.log");
				//make sure the log file exists, if not create it.
				if(File.Exists(_strLogFile) == false)
				{
					_LogFileStream = System.IO.File.CreateText(_strLogFile);
				}
				else
				{
					_LogFileStream = File.AppendText(_strLogFile);
				}
			}
		}
		/// <summary>
		/// Opens, writes and closes the log for each message. InitStreamWriter runs before the
		/// Trace call, so if opening the file fails the message itself is not traced either; only
		/// the exception text reaches Trace.
		/// </summary>
		public void WriteLogString(String strMessage)
		{
			// Write to the log file using a StreamWriter
			try
			{
				InitStreamWriter();
				System.Diagnostics.Trace.WriteLine(strMessage);
				_LogFileStream.WriteLine(strMessage);
			}
			catch(System.Exception excep)
			{
				System.Diagnostics.Trace.WriteLine(String.Format("exception in tsMsiActivationAccessor:\n{0}\n{1}",excep.Message, excep.StackTrace));
			}
			finally
			{
				if ( _LogFileStream != null)
				{	
					_LogFileStream.Flush();
					_LogFileStream.Close();	
					// Resetting to null makes the next call reopen the file through
					// InitStreamWriter instead of writing to a closed stream.
					_LogFileStream=null;
				}
			}
		}
		#endregion

		// For loading assemblies...
		private string _supportDir = String.Empty;

		/// <summary>
		/// Each constructed instance adds its own handler to the current AppDomain, so the domain
		/// keeps every instance reachable through the event.
		/// </summary>
		public tsMsiFeatureMiscProductsAccessor()
		{
			AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(ResolveAssembly);
		}

		private System.Reflection.Assembly ResolveAssembly(object sender, ResolveEventArgs args)
		{
			try
			{
				String[] parsed = args.Name.Split(',');
				String path = System.IO.Path.Combine(_supportDir, parsed[0]);
				// XmlSerializers assembly names already contain a dot, which must stay: ".dll" is
				// appended to them as to all other names, so the serializer file is loaded.
				path = String.Format("{0}.dll", path);

				return System.Reflection.Assembly.LoadFrom(path);
			}
			catch (Exception e)
			{
				Trace.WriteLine(e.Message);
			}

			return null;
		}



		/// <summary>
		/// Replaces only the first [name] with the value tsMsiGetProperty returns for that name;
		/// any later brackets stay as they are. Example: "[DIR]sub\v.dll" gives part0 "", part1
		/// "DIR" and part3 "sub\v.dll", so the result is DIR's value followed by sub\v.dll. With
		/// hInstall 0 nothing is looked up, even if the brackets are unbalanced.
		/// </summary>
		public static string ParseMsiProperty(uint hInstall, string stringToParse)
		{
			// If no install object was given, just return the string untouched
			if( 0==hInstall )
			{
				return stringToParse;
			}


			string retstr = stringToParse;

			int indx = stringToParse.IndexOf("[");
			if (indx != -1)
			{
				string part0 = String.Empty;
				if (indx > 0)
					part0 = stringToParse.Substring(0, indx);

				// Everything up to and including '[' is cut off, so the ']' search and the kept
				// tail both refer to the text after it.
				stringToParse = stringToParse.Substring(indx+1);
				indx = stringToParse.IndexOf("]");
				string part1 = String.Empty;
				string part2 = String.Empty;
				if (indx != -1)
				{
					part1 = stringToParse.Substring(0, indx);

                    part2 = TsMsiApiAssembly.TsMsiApi.tsMsiGetProperty(hInstall, part1);
				}
				else
				{
					throw new Exception("Could not find closing bracket in string.");
				}

				string part3 = stringToParse.Substring(indx+1);
				retstr = part0 + part2 + part3;
			}
			
			return retstr;
		}


		/// <summary>
		/// Appends one FeatureMiscProduct per fetched row to productInfo.FeatureMiscProducts
		/// without clearing the list first. A failure while opening the database, running the query
		/// or converting a row ends the loop and returns false, and rows added before the failure
		/// stay in the list.
		/// </summary>
		public static bool BuildMiscProductInfoFromMsiDatabase(uint hInstall, string strMsiFileName, zenneLin.MiscProductInfo productInfo, StreamWriter logFileWriter)
		{			
			// Logic variable is true until proven otherwise
			bool bRetVal = true;

            WindowsInstaller.View msiView = null;

			try
			{
				// Connect the MSI object
				Guid msiIID = new Guid(PROGID_WINDOWSINSTALLER);
				Guid iid = new Guid(PROGID_WINDOWSINSTALLER);
                WindowsInstaller.Installer msiInstall = (WindowsInstaller.Installer)CoCreateInstance(msiIID, null, CLSCTX.CLSCTX_INPROC_SERVER, iid);

				WindowsInstaller.Database msiDataBase = msiInstall.OpenDatabase(strMsiFileName, WindowsInstaller.MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);
				
				// Query to get all misc products

				msiView = msiDataBase.OpenView(FEATURE_ALLMISCPRODUCTS_QUERY);

				msiView.Execute(null);

				// Fetch returns null after the last row, which ends the loop; an empty table adds
				// nothing and still returns true.
				WindowsInstaller.Record msiRecord = msiView.Fetch();

				while( msiRecord != null)
				{
                    FeatureMiscProduct item = new FeatureMiscProduct();

                    item.ProductName = msiRecord.get_StringData(FIELD_PRODUCTNAME);
                    item.ProductDescription = msiRecord.get_StringData(FIELD_PRODUCTDESCRIPTION);
                    item.VersionInfoFile = msiRecord.get_StringData(FIELD_VERSIONINFOFILE);

                    String leaveActive = msiRecord.get_StringData(FIELD_LEAVACTIVEONUNINSTALL);
			
                    // Convert.ToBoolean accepts only "True" or "False" in any letter case; text
                    // such as "1" throws FormatException, which skips the inner catch and reaches
                    // the outer one, giving a false result.
                    item.LeaveActiveOnUninstall = System.Convert.ToBoolean(leaveActive);

                    // A bad property reference is only logged; the item is still added, with its
                    // VersionInfoFile left unexpanded.
                    try
                    {
                        item.VersionInfoFile = ParseMsiProperty(hInstall, item.VersionInfoFile);
                    }
                    catch (System.Exception justParsing)
                    {
                        System.Diagnostics.Trace.WriteLine(justParsing.Message);
                        if (logFileWriter != null)
                        {
                            logFileWriter.WriteLine(justParsing.Message);
                        }
                    }
                    if (logFileWriter != null)
                    {
                        logFileWriter.WriteLine(String.Format("Adding misc product: Name: {0}, Description: {1}, VersionFile: {2}", item.ProductName, item.ProductDescription, item.VersionInfoFile));
                    }

                    productInfo.FeatureMiscProducts.Add(item);
			
                    msiRecord = msiView.Fetch();
                }
			}
			catch( System.Exception e)
			{
				Trace.WriteLine(e.Message);
				if (logFileWriter != null)
				{
					logFileWriter.WriteLine(e.Message);
				}
				bRetVal = false;
			}
			finally
			{
				// msiView is still null if the failure came before OpenView returned, so there is
				// nothing to close then.
				if( null!=msiView)
				{
					msiView.Close();
				}
			}
			
			// Return our goodness
			return bRetVal;
		}


		/// <summary>
		/// Serialization runs even when the build returned false, so a partial or empty product
		/// list can still be written while the method returns false. A bare file name has an empty
		/// directory part, which skips directory creation.
		/// </summary>
		public static bool BuildMiscProductInfoFromMsiDatabase(uint hInstall, string strMsiFileName, string strXmlFileName, StreamWriter logFileWriter)
		{
            // Logic variable is true until proven otherwise
            bool bRetVal = true;

            zenneLin.MiscProductInfo productInfo = new zenneLin.MiscProductInfo();

            try
            {
                bRetVal = BuildMiscProductInfoFromMsiDatabase(hInstall, strMsiFileName, productInfo, logFileWriter);
                //ok, we have these lists, create xml doc
                String xmlDir = System.IO.Path.GetDirectoryName(strXmlFileName);
                if (xmlDir != String.Empty)
                {
                    System.IO.Directory.CreateDirectory(xmlDir);
                }
                productInfo.Serialize(strXmlFileName);
            }
            catch (System.Exception e)
            {
                System.Diagnostics.Trace.WriteLine(e.Message);
                if (logFileWriter != null)
                {
                    logFileWriter.WriteLine(e.Message);
                }
                bRetVal = false;
            }

            return bRetVal;
		}

		/// <summary>
		/// Sets _supportDir first so that assembly resolution during the rest of the call looks in
		/// strSupportDir. The log in TEMP is recreated on every call. The output path is the first
		/// non-empty value of strTsSharedDirProp, strSharedProp and GetSharedFolder(), combined
		/// with strXmlFileName; a rooted strXmlFileName makes Path.Combine ignore the folder.
		/// </summary>
		public bool CreateMiscProductInfoXml(uint hInstall, string strMsiFileName, string strTsSharedDirProp, string strSharedProp, string strXmlFileName, string strSupportDir)
		{
            // Logic variable is true until proven otherwise
            bool bRetVal = true;
			System.IO.StreamWriter logFileWriter = null;

			try
			{
				_supportDir = strSupportDir;

				// Make sure we have a log file to write to
				//
				// Determine a log filename from the machine's temp folder
				String TEMP_PATH = System.Environment.GetEnvironmentVariable("TEMP");
				String strLogFile = System.IO.Path.Combine(TEMP_PATH, "Solvinor Misc Products.log");
				logFileWriter = System.IO.File.CreateText(strLogFile);
				logFileWriter.WriteLine("****Misc Products Log****");	
				logFileWriter.WriteLine("Parameter Values:");	
				logFileWriter.WriteLine(String.Format("strMsiFileName={0}",strMsiFileName));	
				logFileWriter.WriteLine(String.Format("strTsSharedDirProp={0}",strTsSharedDirProp));	
				logFileWriter.WriteLine(String.Format("strSharedProp={0}",strSharedProp));	
				logFileWriter.WriteLine(String.Format("strXmlFileName={0}",strXmlFileName));	
				logFileWriter.WriteLine(String.Format("strSupportDir={0}",strSupportDir));	
				logFileWriter.Flush();
				string strTsSharedFolder = String.Empty;
				// A null argument is not equal to String.Empty, so it would be chosen here;
				// Path.Combine then throws ArgumentNullException, which the catch below turns into
				// false.
				if( strTsSharedDirProp != String.Empty )
					strTsSharedFolder = strTsSharedDirProp;
				else if( strSharedProp != String.Empty )
					strTsSharedFolder = strSharedProp;
				else
					strTsSharedFolder = tsMsiActivationAccessorClass.GetSharedFolder();
				if( strTsSharedFolder == String.Empty )
				{
					logFileWriter.WriteLine("Shared folder is empty.  Cannot create the xml file.");	
					throw new System.Exception("Shared folder is empty.  Cannot create the xml file.");
				}

				// Now combine TS Shared folder with the xml file
				String outputXmlFile = System.IO.Path.Combine(strTsSharedFolder, strXmlFileName);

				// Read from an MSI and write to an XML
                bRetVal = BuildMiscProductInfoFromMsiDatabase(hInstall, strMsiFileName, outputXmlFile, logFileWriter);
			}
			catch (Exception e)
			{
                // Exceptions here go to Trace only; apart from the empty-folder message written
                // above, nothing about them reaches the log file.
                System.Diagnostics.Trace.WriteLine(String.Format("BuildMiscProductInfoFromMsiDatabase exception:\n{0}", e.Message));
				bRetVal = false;
			}
			finally
			{
				if (logFileWriter != null)
				{
					logFileWriter.Close();
				}
			}
			return bRetVal;
		}
	}
}
