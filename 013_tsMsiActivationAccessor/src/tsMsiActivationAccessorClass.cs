using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using zenneLin;

namespace tsMsiActivationAccessor
{
	/// <summary>
	/// Builds the activation XML file (AccActivation.xml) from the package's activation tables, and
	/// finds the folders of the installed accounting suite.
	/// </summary>
	public class tsMsiActivationAccessorClass
	{
		const string CLSID_WINDOWSINSTALLER = "{000C1090-0000-0000-C000-000000000046}";
		const uint CLSCTX_INPROC_SERVER = 0x1;
		const string GENERAL_KEY = @"SOFTWARE\Timberline\General";

		[DllImport("ole32.dll", ExactSpelling = true, PreserveSig = false)]
		[return: MarshalAs(UnmanagedType.Interface)]
		private static extern object CoCreateInstance([MarshalAs(UnmanagedType.LPStruct), In] Guid rclsid, [MarshalAs(UnmanagedType.IUnknown)] object pUnkOuter, uint dwClsContext, [MarshalAs(UnmanagedType.LPStruct), In] Guid riid);

		/// <summary>
		/// The package's activation tables. AccountingApps has a row per AccountingApp, its attributes
		/// as columns (integers for the int and bool ones); FeatureRequirements has a row per
		/// requirement: the app's ScreenName and the ScreenName of the app it requires. Column order
		/// must match the field numbers below; MSI records are 1-based.
		/// </summary>
		static readonly string ACCOUNTINGAPPS_QUERY = "SELECT ScreenName, AbbrAppName, VersionInfoFile, FullAppName, AlwaysInstall, Visible, DisplayOrder, EnableActivationCode, EnableUses, CombineFeatureRequirementsMethod, PreActivated, ActivationCode, NumUses, CannotBeRemoved, OverrideNumUses FROM AccountingApps";
		static readonly string FEATUREREQUIREMENTS_QUERY = "SELECT ScreenName, RequiredScreenName FROM FeatureRequirements";

		/// <summary>
		/// Reads the package's AccountingApps, with each app's VersionInfoFile when bIncludeScreenFiles
		/// and its FeatureRequirements when bIncludeFeatureRequirements, and writes them with the
		/// registration name and client number to strXmlFileName. A failure is traced and logged to
		/// logFileWriter (when given), no file is written and false is returned.
		/// </summary>
		public static bool BuildActivationInfoFromMsiDatabase(string strRegistrationName, string strClientNumber, string strMsiFileName, string strXmlFileName, bool bIncludeScreenFiles, bool bIncludeFeatureRequirements, StreamWriter logFileWriter)
		{
			bool bRetVal = true;
			WindowsInstaller.View msiView = null;
			try
			{
				Configuration config = new Configuration();
				config.RegistrationName = strRegistrationName;
				config.ClientNumber = strClientNumber;

				Guid clsid = new Guid(CLSID_WINDOWSINSTALLER);
				WindowsInstaller.Installer msiInstall = (WindowsInstaller.Installer)CoCreateInstance(clsid, null, CLSCTX_INPROC_SERVER, clsid);
				WindowsInstaller.Database msiDataBase = msiInstall.OpenDatabase(strMsiFileName, WindowsInstaller.MsiOpenDatabaseMode.msiOpenDatabaseModeReadOnly);

				Hashtable appsByScreenName = new Hashtable();
				msiView = msiDataBase.OpenView(ACCOUNTINGAPPS_QUERY);
				msiView.Execute(null);
				for (WindowsInstaller.Record msiRecord = msiView.Fetch(); msiRecord != null; msiRecord = msiView.Fetch())
				{
					AccountingApp app = new AccountingApp();
					app.ScreenName = msiRecord.get_StringData(1);
					app.AbbrAppName = msiRecord.get_StringData(2);
					if (bIncludeScreenFiles)
					{
						app.VersionInfoFile = msiRecord.get_StringData(3);
					}
					app.FullAppName = msiRecord.get_StringData(4);
					app.AlwaysInstall = IntField(msiRecord, 5);
					app.Visible = IntField(msiRecord, 6);
					app.DisplayOrder = IntField(msiRecord, 7);
					app.EnableActivationCode = IntField(msiRecord, 8);
					app.EnableUses = IntField(msiRecord, 9);
					app.CombineFeatureRequirementsMethod = IntField(msiRecord, 10);
					app.PreActivated = IntField(msiRecord, 11);
					app.ActivationCode = msiRecord.get_StringData(12);
					app.NumUses = msiRecord.get_StringData(13);
					app.CannotBeRemoved = IntField(msiRecord, 14) != 0;
					app.OverrideNumUses = msiRecord.get_StringData(15);
					if (logFileWriter != null)
					{
						logFileWriter.WriteLine(String.Format("Adding accounting app: Name: {0}, Full name: {1}", app.ScreenName, app.FullAppName));
					}
					config.AccountingApps.Add(app);
					appsByScreenName[app.ScreenName] = app;
				}
				msiView.Close();
				msiView = null;

				if (bIncludeFeatureRequirements)
				{
					msiView = msiDataBase.OpenView(FEATUREREQUIREMENTS_QUERY);
					msiView.Execute(null);
					for (WindowsInstaller.Record msiRecord = msiView.Fetch(); msiRecord != null; msiRecord = msiView.Fetch())
					{
						FeatureRequirement requirement = new FeatureRequirement();
						requirement.ScreenName = msiRecord.get_StringData(2);
						((AccountingApp)appsByScreenName[msiRecord.get_StringData(1)]).FeatureRequirements.Add(requirement);
					}
				}

				config.Serialize(strXmlFileName);
			}
			catch (System.Exception e)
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
				if (null != msiView)
				{
					msiView.Close();
				}
			}
			return bRetVal;
		}

		private static int IntField(WindowsInstaller.Record msiRecord, int field)
		{
			return Convert.ToInt32(msiRecord.get_StringData(field));
		}

		/// <summary>
		/// Accounting is upgraded when it is already installed here, i.e. its folder is registered.
		/// </summary>
		public static bool IsAccountingInUpgradeMode()
		{
			return GetAccountingFolder() != String.Empty;
		}

		/// <summary>
		/// The common application-data folder (C:\ProgramData on Windows).
		/// </summary>
		public static string GetApplicationDataFolder()
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
		}

		public static string GetAccountingFolder()
		{
			return GetGeneralValue("System Directory");
		}

		public static string GetWorkstationAccountingFolder()
		{
			return GetGeneralValue("Workstation Directory");
		}

		public static string GetSharedFolder()
		{
			return GetGeneralValue("Shared Directory");
		}

		/// <summary>
		/// A value of the suite's General registry key; empty when the key or value is missing.
		/// </summary>
		private static string GetGeneralValue(string name)
		{
			using (RegistryKey key = Registry.LocalMachine.OpenSubKey(GENERAL_KEY))
			{
				object value = (key == null) ? null : key.GetValue(name);
				return (value == null) ? String.Empty : value.ToString();
			}
		}
	}
}
