// Stand-in for Windows' Regedt32.exe: "Regedt32.exe /s FILE" merges a .reg file (REGEDIT4 or
// version 5.00 text) into the registry, here Mono's emulated one. It handles [KEY] and [-KEY]
// sections and "name"= / @= values that are strings, dword:xxxxxxxx or - (delete).
using System;
using System.IO;
using System.Text.RegularExpressions;
using Microsoft.Win32;

static class Regedt32
{
    static int Main(string[] args)
    {
        if (args.Length != 2 || args[0].ToLowerInvariant() != "/s")
        {
            Console.Error.WriteLine("usage: Regedt32.exe /s FILE.reg");
            return 1;
        }
        RegistryKey key = null;
        foreach (string raw in File.ReadAllLines(args[1]))
        {
            string line = raw.Trim();
            if (line.StartsWith("[-"))
            {
                var path = Split(line.Substring(2, line.Length - 3));
                path.Item1.DeleteSubKeyTree(path.Item2, false);
            }
            else if (line.StartsWith("["))
            {
                if (key != null) key.Close();
                var path = Split(line.Substring(1, line.Length - 2));
                key = path.Item1.CreateSubKey(path.Item2);
            }
            else if (key != null && (line.StartsWith("\"") || line.StartsWith("@=")))
            {
                Match m = Regex.Match(line, "^(?:@|\"((?:[^\"\\\\]|\\\\.)*)\")=(.*)$");
                string name = m.Groups[1].Success ? Unescape(m.Groups[1].Value) : "";
                string data = m.Groups[2].Value;
                // Data such as hex: or hex(2): is stored here as a string holding its text, while
                // Windows' registry editor stores binary or expandable-string data.
                if (data == "-") key.DeleteValue(name, false);
                else if (data.StartsWith("dword:")) key.SetValue(name, Convert.ToInt32(data.Substring(6), 16), RegistryValueKind.DWord);
                else key.SetValue(name, Unescape(data.Trim('"')));
            }
        }
        if (key != null) key.Close();
        return 0;
    }

    static Tuple<RegistryKey, string> Split(string path)
    {
        int slash = path.IndexOf('\\');
        string hive = slash < 0 ? path : path.Substring(0, slash), rest = slash < 0 ? "" : path.Substring(slash + 1);
        switch (hive.ToUpperInvariant())
        {
            case "HKEY_LOCAL_MACHINE": return Tuple.Create(Registry.LocalMachine, rest);
            case "HKEY_CURRENT_USER": return Tuple.Create(Registry.CurrentUser, rest);
            case "HKEY_CLASSES_ROOT": return Tuple.Create(Registry.ClassesRoot, rest);
            case "HKEY_USERS": return Tuple.Create(Registry.Users, rest);
            // HKEY_CURRENT_CONFIG, which Windows' editor accepts, throws here.
            default: throw new ArgumentException("unknown hive " + hive);
        }
    }

    static string Unescape(string s)
    {
        return s.Replace("\\\"", "\"").Replace("\\\\", "\\");
    }
}
