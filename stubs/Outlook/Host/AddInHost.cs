// Stand-in for the host Outlook 2003 with the VSTO loader: loads an add-in assembly and starts and stops its
// ThisAddIn as VSTO does (HostApplication, Initialize, Startup; Shutdown).
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Office.Tools.Outlook;

namespace OutlookHost
{
    public static class AddInHost
    {
        private static string addInDirectory;

        /// <summary>
        /// Loads the assembly, creates its one OutlookAddIn subclass, sets HostApplication, calls
        /// Initialize() and raises Startup (an exception of a Startup handler is written to
        /// standard error). Throws when the assembly or the class cannot be loaded.
        /// </summary>
        public static OutlookAddIn Start(Microsoft.Office.Interop.Outlook.Application app, string addInAssemblyPath)
        {
            string path = Path.GetFullPath(addInAssemblyPath);
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Add-in assembly not found: " + path, path);
            }
            if (addInDirectory == null)
            {
                AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
            }
            addInDirectory = Path.GetDirectoryName(path);

            Assembly assembly = Assembly.LoadFrom(path);
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                types = ex.Types.Where(t => t != null).ToArray();
            }
            Type[] addInTypes = types.Where(t => !t.IsAbstract && typeof(OutlookAddIn).IsAssignableFrom(t)).ToArray();
            if (addInTypes.Length != 1)
            {
                throw new InvalidOperationException(string.Format("{0} has {1} OutlookAddIn classes, expected one", path, addInTypes.Length));
            }

            OutlookAddIn addIn = (OutlookAddIn)Activator.CreateInstance(addInTypes[0], true);
            addIn.HostInitialize(app);
            addIn.RaiseStartup();
            return addIn;
        }

        /// <summary>Raises Shutdown (an exception of a handler is written to standard error).</summary>
        public static void Stop(OutlookAddIn addIn)
        {
            if (addIn != null)
            {
                addIn.RaiseShutdown();
            }
        }

        /// <summary>
        /// An assembly the add-in references: the one already loaded (this host's "Outlook"
        /// included, so there is one copy of its types), else the file beside the add-in.
        /// </summary>
        private static Assembly ResolveAssembly(object sender, ResolveEventArgs args)
        {
            string name = new AssemblyName(args.Name).Name;
            Assembly loaded = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => a.GetName().Name == name);
            if (loaded != null)
            {
                return loaded;
            }
            foreach (string extension in new[] { ".dll", ".exe" })
            {
                string file = Path.Combine(addInDirectory ?? string.Empty, name + extension);
                if (File.Exists(file))
                {
                    return Assembly.LoadFrom(file);
                }
            }
            return null;
        }
    }
}
