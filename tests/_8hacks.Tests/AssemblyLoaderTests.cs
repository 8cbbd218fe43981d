/*
 * Attaches the loader, then asks it for the TagLibSharp assembly that the HTTP class's assembly
 * references.
 */
using System;
using System.Linq;
using Costura;
using Xunit;

namespace _8hacks.Tests
{
    public class AssemblyLoaderTests
    {
        [Fact]
        public void ResolvesTagLibFromTheExeResources()
        {
            AssemblyLoader.Attach();
            var TagLib = typeof(HTTP).Assembly.GetReferencedAssemblies().Single(Name => Name.Name == "TagLibSharp");

            // Calls the resolve handler directly with a null sender.
            var Loaded = AssemblyLoader.ResolveAssembly(null, new ResolveEventArgs(TagLib.FullName));

            Assert.Equal(TagLib.FullName, Loaded.FullName);
            Assert.NotNull(Loaded.GetType("TagLib.File"));
            // A name with no matching assembly resolves to null rather than throwing.
            Assert.Null(AssemblyLoader.ResolveAssembly(null, new ResolveEventArgs("Missing, Version=1.0.0.0")));
        }
    }
}
