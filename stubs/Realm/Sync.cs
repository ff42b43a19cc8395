// Stand-in for Realm: Realms.Sync and Realms.Sync.Exceptions, which the app only imports (no sync here).
using System;

namespace Realms.Sync
{
    /// <summary>State of a sync session; no session ever connects here.</summary>
    public enum ConnectionState
    {
        Disconnected
    }
}

namespace Realms.Sync.Exceptions
{
    /// <summary>Error of a sync session.</summary>
    public class SessionException : Exception
    {
        public SessionException(string message) : base(message)
        {
        }
    }
}
