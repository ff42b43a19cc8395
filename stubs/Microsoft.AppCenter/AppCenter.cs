// Stand-in for Microsoft App Center: the SDK entry point; there is no App Center service here, so it logs what it starts.
using System;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            Log("started " + string.Join(", ", (services ?? new Type[0]).Select(s => s.Name)));
        }

        /// <summary>One line on standard error per event.</summary>
        internal static void Log(string line)
        {
            Console.Error.WriteLine("[AppCenter] " + line);
        }
    }
}
