// Stand-in for IIS's appcmd.exe: "appcmd.exe START|STOP APPPOOL /apppool.name:NAME" starts or stops
// an application pool. The pools and their states are kept in apppools.txt beside the program
// (one "NAME=Started|Stopped" a line).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// Accepts only START or STOP APPPOOL with the name third, returning 1 otherwise; the real
/// appcmd.exe also takes other verbs and objects, such as LIST and SITE.
/// </summary>
static class AppCmd
{
    static int Main(string[] args)
    {
        string store = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "apppools.txt");
        var pools = File.Exists(store)
            ? File.ReadAllLines(store).Where(l => l.Contains("=")).ToDictionary(l => l.Split('=')[0], l => l.Split('=')[1])
            : new Dictionary<string, string>();
        string verb = args.Length > 0 ? args[0].ToUpperInvariant() : "";
        string name = args.Length == 3 && args[2].StartsWith("/apppool.name:") ? args[2].Substring(14).Trim('"') : null;
        if ((verb != "START" && verb != "STOP") || name == null || args[1].ToUpperInvariant() != "APPPOOL")
        {
            Console.Error.WriteLine("usage: appcmd.exe START|STOP APPPOOL /apppool.name:NAME");
            return 1;
        }
        if (!pools.ContainsKey(name))
        {
            Console.WriteLine("ERROR ( message:Cannot find APPPOOL object with identifier \"{0}\". )", name);
            return 1168;
        }
        string state = verb == "START" ? "Started" : "Stopped";
        if (pools[name] == state)
        {
            Console.WriteLine("ERROR ( message:The application pool \"{0}\" is already {1}. )", name, state.ToLowerInvariant());
            return 1062;
        }
        pools[name] = state;
        File.WriteAllLines(store, pools.Select(p => p.Key + "=" + p.Value));
        Console.WriteLine("\"{0}\" successfully {1}.", name, state.ToLowerInvariant());
        return 0;
    }
}
