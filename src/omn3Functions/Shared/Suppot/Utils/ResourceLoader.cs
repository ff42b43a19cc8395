using System.IO;
using System.Linq;
using System.Reflection;

namespace omn3Functions.Shared.Suppot.Utils
{
    /// <summary>
    /// Opens a resource embedded in an assembly. The name may be the full manifest name or its
    /// ending, such as a file name.
    /// </summary>
    public static class ResourceLoader
    {
        public static Stream GetEmbeddedResourceStream(Assembly assembly, string resourceFileName)
        {
            var name = assembly.GetManifestResourceNames()
                .FirstOrDefault(n => n == resourceFileName || n.EndsWith("." + resourceFileName) || n.EndsWith("/" + resourceFileName));
            if (name == null)
                throw new FileNotFoundException($"Resource {resourceFileName} is not embedded in {assembly.GetName().Name}");
            return assembly.GetManifestResourceStream(name);
        }
    }
}
