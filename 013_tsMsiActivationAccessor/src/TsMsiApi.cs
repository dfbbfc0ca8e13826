using System;
using System.Runtime.InteropServices;
using System.Text;

namespace TsMsiApiAssembly
{
	/// <summary>
	/// The Windows Installer (msi.dll) calls the custom actions make on their install session.
	/// </summary>
	public class TsMsiApi
	{
		public const int INSTALLSTATE_ABSENT = 2;
		public const int INSTALLSTATE_LOCAL = 3;
		public const int ERROR_SUCCESS = 0;
		private const int ERROR_MORE_DATA = 234;

		[DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiGetPropertyW")]
		private static extern int MsiGetProperty(uint hInstall, string szName, StringBuilder szValueBuf, ref uint pcchValueBuf);

		[DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiSetPropertyW")]
		public static extern int MsiSetProperty(uint hInstall, string szName, string szValue);

		[DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiSetFeatureStateW")]
		public static extern int MsiSetFeatureState(uint hInstall, string szFeature, int iState);

		/// <summary>
		/// Returns the value of an installer property; an unknown property is empty. A failure
		/// (e.g. a handle that is no session) throws.
		/// </summary>
		public static string tsMsiGetProperty(uint hInstall, string szName)
		{
			uint size = 0;
			StringBuilder value = new StringBuilder();
			int ret = MsiGetProperty(hInstall, szName, value, ref size);
			if (ret == ERROR_MORE_DATA)
			{
				// The first call gives the length; the buffer needs one more for the terminating null.
				size++;
				value = new StringBuilder((int)size);
				ret = MsiGetProperty(hInstall, szName, value, ref size);
			}
			if (ret != ERROR_SUCCESS)
			{
				throw new Exception(String.Format("MsiGetProperty({0}) failed with error {1}.", szName, ret));
			}
			return value.ToString();
		}
	}
}
