// Stand-in for Windows' CMD.exe, for the one form the code uses: "CMD.exe /c PROGRAM ARGS... > FILE".
// It runs PROGRAM (found on PATH like any program) with ARGS and writes its standard output to FILE
// (to the console when there is no "> FILE"); the exit code is PROGRAM's.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

static class Cmd
{
    static int Main(string[] args)
    {
        if (args.Length < 2 || args[0].ToLowerInvariant() != "/c")
        {
            Console.Error.WriteLine("usage: CMD.exe /c PROGRAM [ARGS...] [> FILE]");
            return 1;
        }
        int redirect = Array.IndexOf(args, ">");
        string[] command = args.Skip(1).Take((redirect < 0 ? args.Length : redirect) - 1).ToArray();
        var info = new ProcessStartInfo(command[0], string.Join(" ", command.Skip(1).Select(a => a.Contains(" ") ? "\"" + a + "\"" : a)))
        {
            UseShellExecute = false,
            RedirectStandardOutput = true
        };
        using (Process program = Process.Start(info))
        {
            string output = program.StandardOutput.ReadToEnd();
            program.WaitForExit();
            if (redirect < 0) Console.Write(output);
            else File.WriteAllText(args[redirect + 1], output);
            return program.ExitCode;
        }
    }
}
