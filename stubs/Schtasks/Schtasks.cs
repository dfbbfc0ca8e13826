// Stand-in for Windows' Schtasks.exe over a task list it keeps in tasks.csv beside the program, one task
// a line as "\Name","Next Run Time","Status" (Status Ready, Running or Disabled). It serves
// "/query [/NH] [/FO CSV]" (the list, as CSV or as a table) and "/change /tn NAME /ENABLE|/DISABLE".
using System;
using System.IO;
using System.Linq;

static class Schtasks
{
    static int Main(string[] args)
    {
        string store = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tasks.csv");
        string[] tasks = File.Exists(store) ? File.ReadAllLines(store).Where(l => l.Length > 0).ToArray() : new string[0];
        string[] options = args.Select(a => a.ToUpperInvariant()).ToArray();
        if (options.Length > 0 && options[0] == "/QUERY")
        {
            bool csv = options.Contains("CSV"), header = !options.Contains("/NH");
            if (header) Console.WriteLine(csv ? "\"TaskName\",\"Next Run Time\",\"Status\"" : string.Format("{0,-40} {1,-22} {2}", "TaskName", "Next Run Time", "Status"));
            foreach (string task in tasks)
            {
                string[] fields = task.Split(',').Select(f => f.Trim('"')).ToArray();
                Console.WriteLine(csv ? task : string.Format("{0,-40} {1,-22} {2}", fields[0], fields[1], fields[2]));
            }
            return 0;
        }
        int tn = Array.IndexOf(options, "/TN");
        if (options.Length == 4 && options[0] == "/CHANGE" && tn == 1 && (options[3] == "/ENABLE" || options[3] == "/DISABLE"))
        {
            string name = "\"\\" + args[2].TrimStart('\\') + "\"";
            int index = Array.FindIndex(tasks, t => t.Split(',')[0] == name);
            if (index < 0)
            {
                Console.Error.WriteLine("ERROR: The system cannot find the file specified.");
                return 1;
            }
            string[] fields = tasks[index].Split(',');
            fields[2] = options[3] == "/ENABLE" ? "\"Ready\"" : "\"Disabled\"";
            tasks[index] = string.Join(",", fields);
            File.WriteAllLines(store, tasks);
            Console.WriteLine("SUCCESS: The parameters of scheduled task \"{0}\" have been changed.", args[2]);
            return 0;
        }
        Console.Error.WriteLine("usage: Schtasks.exe /query [/NH] [/FO CSV] | /change /tn NAME /ENABLE|/DISABLE");
        return 1;
    }
}
