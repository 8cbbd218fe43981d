using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;

namespace Costura
{
internal static class AssemblyLoader
{
    static readonly Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
    static readonly Dictionary<string, string> symbolNames = new Dictionary<string, string>();
    static AssemblyName[] referencedAssemblies;

    static AssemblyLoader()
    {
		assemblyNames.Add("taglibsharp", "costura.taglibsharp.dll.zip");
		symbolNames.Add("taglibsharp", "costura.taglibsharp.pdb.zip");
    }


    public static void Attach()
    {
        var executingAssembly = Assembly.GetExecutingAssembly();
        referencedAssemblies = executingAssembly.GetReferencedAssemblies();

        var currentDomain = AppDomain.CurrentDomain;
        currentDomain.AssemblyResolve += ResolveAssembly;
    }

    static Assembly ReadExistingAssembly(AssemblyName name)
    {
        var currentDomain = AppDomain.CurrentDomain;
        var assemblies = currentDomain.GetAssemblies();

        foreach (var assembly in assemblies)
        {
            var assemblyName = assembly.GetName();

            if(assemblyName.Name == name.Name && (assemblyName.CultureInfo?.Name ?? "") == (name.CultureInfo?.Name ?? "")) {
	            return assembly;
            }
        }

        return null;
    }

	static void CopyTo(Stream source, Stream destination)
	{
	    var buffer = new byte[81920];

	    while(true) {
            var read = source.Read(buffer, 0, buffer.Length);

            if(read == 0) {
                break;
            }

            destination.Write(buffer, 0, read);
		}
	}

    public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
    {
        var requestedAssemblyName = new AssemblyName(e.Name);

        foreach (var asmName in referencedAssemblies)
        {


            if (asmName.Name == requestedAssemblyName.Name && asmName.Version != requestedAssemblyName.Version)
            {
                return Assembly.Load(asmName);

            }
        }


        var existingAssembly = ReadExistingAssembly(requestedAssemblyName);

        if (existingAssembly != null)
        {
            return existingAssembly;
        }


        var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();

        if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
        {
            assemblyName = string.Format("{0}.{1}", requestedAssemblyName.CultureInfo.Name, assemblyName);
        }

        return ReadFromEmbeddedResources(assemblyNames, symbolNames, assemblyName);
	}

    static byte[] ReadStream(Stream stream) {
        var buffer = new byte[stream.Length];
		stream.Read(buffer, 0, buffer.Length);

        return buffer;
    }

    static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, string requestedAssemblyName)
    {
        byte[] assemblyBytes;

	    using(var assemblyStream = LoadStream(assemblyNames, requestedAssemblyName)) {
			if(assemblyStream == null) {
				return null;
			}

			assemblyBytes = ReadStream(assemblyStream);
	    }

        using (var symbolsStream = LoadStream(symbolNames, requestedAssemblyName))
        {
			if(symbolsStream != null) {
				var symbolsBytes = ReadStream(symbolsStream);

				return Assembly.Load(assemblyBytes, symbolsBytes);
			}

            return Assembly.Load(assemblyBytes);
        }
    }

    static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
    {
        string resourceName;

        if (resourceNames.TryGetValue(name, out resourceName))
        {
            return LoadStream(resourceName);
        }

        return null;
    }

    static Stream LoadStream(string fullName)
    {
        var executingAssembly = Assembly.GetExecutingAssembly();

        if (fullName.EndsWith(".zip"))
        {
            using (var stream = executingAssembly.GetManifestResourceStream(fullName))
            using (var compression = new DeflateStream(stream, CompressionMode.Decompress))
            {
                MemoryStream memory = new MemoryStream();

                CopyTo(compression, memory);
                memory.Position = 0;
                return memory;
            }
        }

        return executingAssembly.GetManifestResourceStream(fullName);
    }
}
}
