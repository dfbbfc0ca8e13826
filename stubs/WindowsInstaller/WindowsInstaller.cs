// Stand-in for the WindowsInstaller interop assembly (tlbimp of msi.dll's automation type library):
// only the members the parts call. The objects come from ole32's CoCreateInstance, served with msi.dll by
// stubs/msi/msi.c, which lays out each vtable as declared here: IUnknown, then these methods in order.
using System.Runtime.InteropServices;

namespace WindowsInstaller
{
	public enum MsiOpenDatabaseMode
	{
		msiOpenDatabaseModeReadOnly = 0
	}

	[ComImport, Guid("1E5A3F02-7C41-4B8A-9D6E-3A0C5B7D9E01"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface Installer
	{
		[return: MarshalAs(UnmanagedType.Interface)]
		Database OpenDatabase([MarshalAs(UnmanagedType.BStr)] string DatabasePath, [MarshalAs(UnmanagedType.Struct)] object OpenMode);
	}

	[ComImport, Guid("1E5A3F02-7C41-4B8A-9D6E-3A0C5B7D9E02"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface Database
	{
		[return: MarshalAs(UnmanagedType.Interface)]
		View OpenView([MarshalAs(UnmanagedType.BStr)] string Sql);
	}

	[ComImport, Guid("1E5A3F02-7C41-4B8A-9D6E-3A0C5B7D9E03"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface View
	{
		void Execute([MarshalAs(UnmanagedType.Interface)] Record Params);
		[return: MarshalAs(UnmanagedType.Interface)]
		Record Fetch();
		void Close();
	}

	[ComImport, Guid("1E5A3F02-7C41-4B8A-9D6E-3A0C5B7D9E04"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface Record
	{
		// The interop's indexed property StringData[Field], called as get_StringData(Field).
		[return: MarshalAs(UnmanagedType.BStr)]
		string get_StringData(int Field);
	}
}
