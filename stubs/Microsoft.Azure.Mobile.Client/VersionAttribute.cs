// Stand-in for Azure Mobile Apps' [Version] attribute: marks the property that carries the
// server's row version (JSON "version"); the client sends it back as If-Match on updates.
using System;

namespace Microsoft.WindowsAzure.MobileServices
{
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false)]
    public sealed class VersionAttribute : Attribute
    {
    }
}
