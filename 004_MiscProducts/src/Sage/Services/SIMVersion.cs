using System;

namespace Sage.Services
{
  /// <summary>
  /// A dotted version of a fixed number of numeric positions, such as the five-position
  /// "12.0.0.195.1" (System.Version holds four at most). Missing positions are 0; a position that
  /// is not a number throws.
  /// </summary>
  public class SIMVersion
  {
    int[] _parts;

    public SIMVersion(string version, int positions)
    {
      _parts = new int[positions];
      string[] given = version.Split('.');
      for (int i = 0; i < positions && i < given.Length; i++)
        _parts[i] = int.Parse(given[i]);
    }

    public int Major
    {
      get { return _parts[0]; }
    }

    public int Minor
    {
      get { return _parts[1]; }
    }

    /// <summary>
    /// The first positions parts joined with dots.
    /// </summary>
    public string ToString(int positions)
    {
      return string.Join(".", Array.ConvertAll(_parts, p => p.ToString()), 0, positions);
    }
  }
}
