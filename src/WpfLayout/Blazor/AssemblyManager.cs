/*
 * Resolves assemblies by file name for a Blazor WebAssembly app and caches them in a static table
 * keyed by "<name>.dll". Init stores a LazyAssemblyLoader once, and InitAssemblyTable seeds the
 * cache with assemblies already in hand. LoadByName appends ".dll" and delegates to
 * LoadByFileName, which returns a cached entry or loads exactly one assembly through the loader
 * and caches it. An empty name or file name skips the loader and falls back to LoadDefault: the
 * suggested type's assembly, else the entry assembly.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.WebAssembly.Services;

namespace WpfLayout.Blazor
{
    public static class AssemblyManager
    {
        /// <summary>
        /// Stays null until Init gets a non-null loader, and is never replaced after that.
        /// </summary>
        static LazyAssemblyLoader? AssemblyLoader = null;

        /// <summary>
        /// Keys carry the ".dll" extension, so a lookup for "Foo" must use "Foo.dll".
        /// </summary>
        static Dictionary<string, Assembly> AssemblyTable = new();

        public static void Init(LazyAssemblyLoader assemblyLoader)
        {
            // Only the first non-null loader is kept; later calls are ignored, and a null argument
            // leaves the manager uninitialized.
            if (null == AssemblyLoader)
            {
                if (null != assemblyLoader)
                {
                    AssemblyLoader = assemblyLoader;
                }
            }
        }

        public static bool IsInitialized
        {
            get
            {
                return null != AssemblyLoader;
            }
        }

        /// <summary>
        /// Each assembly is keyed by its simple name plus ".dll"; a key already in the table makes
        /// Dictionary.Add throw, so calling this twice with the same assembly fails.
        /// </summary>
        public static void InitAssemblyTable(
            List<Assembly> extraAssemblies)
        {
            foreach (var assembly in extraAssemblies)
            {
                var fileName = assembly.GetName().Name + ".dll";

                if (null != fileName)
                {
                    AssemblyTable.Add(fileName, assembly);
                }
            }
        }

        /// <summary>
        /// Calls LoadByFileName with our .dll extension concatenated to
        /// the input.
        /// </summary>
        public static async Task<Assembly> LoadByName(
            string assemblyName,
            Type? suggestedType = null)
        {
            // For example "Foo" loads "Foo.dll", while "" goes to LoadDefault without needing
            // Init.
            if (0 < assemblyName.Length)
            {
                return await LoadByFileName(assemblyName + ".dll", suggestedType);
            }
            else
            {
                return LoadDefault(suggestedType);
            }
        }

        public static async Task<Assembly> LoadByFileName(
            string fileName,
            Type? suggestedType = null)
        {
            Assembly returnValue;

            if (0 < fileName.Length)
            {
                // The loader check comes before the cache lookup, so even an assembly seeded by
                // InitAssemblyTable throws here until Init has run.
                if (null == AssemblyLoader)
                {
                    throw new TypeLoadException("Missing loader.");
                }

                if (AssemblyTable.ContainsKey(fileName))
                {
                    returnValue = AssemblyTable[fileName];
                }
                else
                {
                    // Confirm that the FILENAME identifies one DLL.
                    List<Assembly> assemblyLoadList =
                        new(await AssemblyLoader.LoadAssembliesAsync(
                            new List<string>() { fileName }));

                    // The loader must yield exactly one assembly for the name; zero or several
                    // both throw instead of guessing.
                    if (0 == assemblyLoadList.Count)
                    {
                        throw new TypeLoadException(
                            "Failure loading " + fileName +
                            " - Not found.");
                    }
                    else if (1 < assemblyLoadList.Count)
                    {
                        throw new TypeLoadException(
                            "Failure loading " + fileName +
                            " - Too many candidates.");
                    }

                    // Obtain the given assembly.
                    returnValue = assemblyLoadList[0];

                    // Cache it in our loaded assemblies to speed later loading...
                    if (!AssemblyTable.ContainsKey(fileName))
                    {
                        // The key is checked again because the table may have gained this entry
                        // while the load was awaited, and Add would throw on the duplicate.
                        AssemblyTable.Add(fileName, returnValue);
                    }
                }
            }
            else
            {
                returnValue = LoadDefault(suggestedType);
            }

            return returnValue;
        }

        private static Assembly LoadDefault(Type? suggestedType)
        {
            Assembly assembly;
            // A suggested type pins the assembly directly; otherwise the entry assembly is used,
            // and its absence is an error.
            if (suggestedType != null)
            {
                assembly = suggestedType.Assembly;
            }
            else
            {
                assembly =
                    Assembly.GetEntryAssembly() ??
                        throw new TypeLoadException(
                            "Unexpected missing entry assembly.");
            }
            return assembly;
        }
    }
}
