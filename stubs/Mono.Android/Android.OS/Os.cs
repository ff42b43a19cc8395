// Stand-in for Android.OS.Bundle, IBinder, Process and PowerManager: a bundle of saved values,
// the binder interface a service returns, the app's own process, and wake locks that count
// what they hold.
using System;

namespace Android.OS
{
    /// <summary>Saved instance state; nothing is saved here, so the host passes null.</summary>
    public class Bundle
    {
    }

    public interface IBinder
    {
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        /// <summary>Kills the app's own process at once, as Android does; other ids are not the
        /// app's to kill and are ignored.</summary>
        public static void KillProcess(int pid)
        {
            if (pid != MyPid())
                return;
            Console.WriteLine("[process] killed");
            Console.Out.Flush();
            Environment.Exit(0);
        }
    }

    [Flags]
    public enum WakeLockFlags
    {
        Partial = 1,
        ScreenDim = 6,
        ScreenBright = 10,
        Full = 26,
        AcquireCausesWakeup = 268435456,
        OnAfterRelease = 536870912,
    }

    public sealed class PowerManager
    {
        internal PowerManager()
        {
        }

        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock(levelAndFlags, tag);

        /// <summary>A reference-counted wake lock: each Acquire needs a Release.</summary>
        public sealed class WakeLock
        {
            readonly object _lock = new object();
            int _count;

            internal WakeLock(WakeLockFlags flags, string tag)
            {
                Flags = flags;
                Tag = tag;
            }

            public WakeLockFlags Flags { get; }

            public string Tag { get; }

            public bool IsHeld
            {
                get { lock (_lock) return _count > 0; }
            }

            public void Acquire()
            {
                lock (_lock)
                {
                    if (_count++ == 0)
                        Console.WriteLine($"[wakelock] acquired {Flags} {Tag}");
                }
            }

            public void Release()
            {
                lock (_lock)
                {
                    if (_count == 0)
                        throw new InvalidOperationException("WakeLock under-locked " + Tag);
                    if (--_count == 0)
                        Console.WriteLine($"[wakelock] released {Tag}");
                }
            }
        }
    }
}
