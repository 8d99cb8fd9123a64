// Stand-in for the installed APK: the app's assemblies are the dlls beside the program. They are
// loaded on demand, into the load context that this stand-in itself runs in.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;
using System.Runtime.Loader;

namespace Android.Runtime
{
    static class AppFolder
    {
        public static AssemblyLoadContext Context => AssemblyLoadContext.GetLoadContext(typeof(AppFolder).Assembly);

        // Loads every dll in the folder that references the named assembly; gives all the
        // assemblies of the context.
        public static Assembly[] LoadReferencing(string referenced)
        {
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                if (!References(file, referenced))
                {
                    continue;
                }
                var name = AssemblyName.GetAssemblyName(file);
                if (Context.Assemblies.Any(a => a.GetName().Name == name.Name))
                {
                    continue;
                }
                try
                {
                    Context.LoadFromAssemblyName(name);
                }
                catch (FileNotFoundException)
                {
                    Context.LoadFromAssemblyPath(file);
                }
            }
            return Context.Assemblies.ToArray();
        }

        static bool References(string file, string referenced)
        {
            try
            {
                using (var stream = File.OpenRead(file))
                using (var pe = new PEReader(stream))
                {
                    if (!pe.HasMetadata)
                    {
                        return false;
                    }
                    var md = pe.GetMetadataReader();
                    return md.AssemblyReferences.Any(h => md.GetString(md.GetAssemblyReference(h).Name) == referenced);
                }
            }
            catch (BadImageFormatException)
            {
                return false;
            }
        }
    }
}
