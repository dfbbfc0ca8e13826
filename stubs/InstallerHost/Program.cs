// Stand-in for the installer that calls these parts on Windows (Windows Installer and InstallUtil).
// It opens a session on a package, sets the properties given on its command line, calls one entry
// the way the installer does, then prints the result, the session's properties and feature states.
//
//   InstallerHost.exe [--package FILE.msi] [--prop NAME=VALUE]... MODE ASSEMBLY.dll TYPE ENTRY [ARGS...]
//   MODE installer: ENTRY is Commit or Uninstall of an Installer class; ARGS are its CustomActionData
//                   parameters (/name=value), handed over in its Context as InstallUtil does.
//   MODE action:    ENTRY is a DTF [CustomAction] (static, one Session argument).
//   MODE method:    ENTRY is a public method; a first uint parameter gets the install handle, ARGS the rest
//                   (parameters left over get null).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace InstallerHost
{
    public static class Program
    {
        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiOpenPackageW")]
        static extern uint MsiOpenPackage(string packagePath, out uint hInstall);

        [DllImport("msi.dll", CharSet = CharSet.Unicode, EntryPoint = "MsiSetPropertyW")]
        static extern uint MsiSetProperty(uint hInstall, string name, string value);

        // The stand-in's own export: prints every session property and feature state.
        [DllImport("msi.dll", EntryPoint = "StandInPrintSession")]
        static extern void StandInPrintSession(uint hInstall);

        [DllImport("libc", EntryPoint = "_exit")]
        static extern void ExitWithoutFinalizers(int status);

        public static int Main(string[] args)
        {
            string package = null;
            var properties = new List<string>();
            int i = 0;
            for (; i < args.Length && args[i].StartsWith("--"); i += 2)
            {
                if (args[i] == "--package") package = args[i + 1];
                else if (args[i] == "--prop") properties.Add(args[i + 1]);
                else return Usage();
            }
            if (args.Length - i < 4) return Usage();
            string mode = args[i], entry = args[i + 3];
            Type type = Assembly.LoadFrom(Path.GetFullPath(args[i + 1])).GetType(args[i + 2], true);
            string[] rest = args.Skip(i + 4).ToArray();

            if (mode == "installer")
            {
                var installer = (Installer)Activator.CreateInstance(type);
                // Parsed as InstallUtil does (leading / or - dropped, case kept): Mono's own
                // InstallContext keeps the slash in the name and lower-cases the value.
                installer.Context = new InstallContext();
                foreach (string arg in rest)
                {
                    string nameValue = arg.TrimStart('/', '-');
                    int eq = nameValue.IndexOf('=');
                    installer.Context.Parameters[eq < 0 ? nameValue : nameValue.Substring(0, eq)] = eq < 0 ? "true" : nameValue.Substring(eq + 1);
                }
                IDictionary state = new Hashtable();
                if (entry == "Commit") installer.Install(state);     // InstallUtil commits what it installed
                type.GetMethod(entry, new[] { typeof(IDictionary) }).Invoke(installer, new object[] { state });
                Console.WriteLine("Result: {0} done", entry);
                return 0;
            }

            uint hInstall;
            uint error = MsiOpenPackage(package ?? "", out hInstall);
            if (error != 0) { Console.Error.WriteLine("cannot open package {0}: error {1}", package, error); return 1; }
            foreach (string property in properties)
            {
                int eq = property.IndexOf('=');
                MsiSetProperty(hInstall, property.Substring(0, eq), property.Substring(eq + 1));
            }

            object result;
            if (mode == "action")
            {
                MethodInfo action = type.GetMethod(entry, BindingFlags.Public | BindingFlags.Static);
                Type sessionType = action.GetParameters()[0].ParameterType;
                object session = sessionType.GetMethod("FromHandle").Invoke(null, new object[] { (IntPtr)hInstall, false });
                result = action.Invoke(null, new[] { session });
            }
            else if (mode == "method")
            {
                MethodInfo method = type.GetMethods().First(m => m.Name == entry && m.GetParameters().Length >= rest.Length);
                ParameterInfo[] parameters = method.GetParameters();
                var values = new List<object>();
                if (parameters.Length > 0 && parameters[0].ParameterType == typeof(uint)) values.Add(hInstall);
                for (int p = 0; p < rest.Length; p++)
                    values.Add(Convert.ChangeType(rest[p], parameters[values.Count].ParameterType));
                while (values.Count < parameters.Length) values.Add(null);   // not given (e.g. a log writer): null
                object target = method.IsStatic ? null : Activator.CreateInstance(type);
                result = method.Invoke(target, values.ToArray());
            }
            else return Usage();

            var list = result as IEnumerable;
            Console.WriteLine("Result: {0}", list != null && !(result is string)
                ? "{" + string.Join(", ", list.Cast<object>()) + "}" : Convert.ToString(result));
            StandInPrintSession(hInstall);
            // Ends the process without running finalizers (Mono's Environment.Exit runs them, and those of
            // a dialog's leftover message box crash): the output is flushed first, as _exit does not.
            Console.Out.Flush();
            Console.Error.Flush();
            ExitWithoutFinalizers(0);
            return 0;
        }

        static int Usage()
        {
            Console.Error.WriteLine("usage: InstallerHost.exe [--package FILE.msi] [--prop NAME=VALUE]... installer|action|method ASSEMBLY.dll TYPE ENTRY [ARGS...]");
            return 2;
        }
    }
}
