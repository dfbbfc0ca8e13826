using Microsoft.Win32;

namespace Sage.Configuration
{
  /// <summary>
  /// Locations of the suite's shared libraries and configuration, as the installation recorded them
  /// in the registry.
  /// </summary>
  public static class LibraryManager
  {
    /// <summary>
    /// The shared configuration folder: the General key's "Shared Directory" value. A missing key or
    /// value throws, so callers never read or write a manifest in an unknown place.
    /// </summary>
    public static string SharedConfigLocation
    {
      get
      {
        using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Timberline\General", false))
          return key.GetValue("Shared Directory").ToString();
      }
    }
  }
}
