// Stand-in for Android.OS.Looper and Android.OS.Handler: the main thread's message queue.
// Work posted to the main looper runs on the thread that runs the loop (Loop, RunPending or
// RunUntil), with a SynchronizationContext that posts back to the queue, so awaits in code run
// by the loop come back to the main thread as on Android.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper
    {
        static readonly object s_lock = new object();
        static Looper s_main;

        readonly Queue<Action> _queue = new Queue<Action>();
        readonly LooperSynchronizationContext _context;
        Thread _thread;
        bool _quit;

        Looper(Thread thread)
        {
            _thread = thread;
            _context = new LooperSynchronizationContext(this);
        }

        /// <summary>The main looper; the first thread to ask for it prepares it, as the
        /// process's first thread does on Android.</summary>
        public static Looper MainLooper
        {
            get
            {
                lock (s_lock)
                    return s_main ??= new Looper(Thread.CurrentThread);
            }
        }

        /// <summary>Makes the calling thread the main thread.</summary>
        public static void PrepareMainLooper()
        {
            MainLooper._thread = Thread.CurrentThread;
        }

        /// <summary>Runs the main loop on the calling thread until Quit is called.</summary>
        public static void Loop()
        {
            var looper = MainLooper;
            looper._quit = false;
            while (!looper._quit)
            {
                looper.RunPending();
                looper.WaitForWork(Timeout.InfiniteTimeSpan);
            }
        }

        public void Quit()
        {
            lock (_queue)
            {
                _quit = true;
                Monitor.PulseAll(_queue);
            }
        }

        public bool IsCurrentThread => _thread == Thread.CurrentThread;

        internal SynchronizationContext SynchronizationContext => _context;

        internal void Enqueue(Action action)
        {
            lock (_queue)
            {
                _queue.Enqueue(action);
                Monitor.PulseAll(_queue);
            }
        }

        /// <summary>Runs the work queued so far, and what it queues in turn, on the calling
        /// thread, which becomes the main thread. Returns how many items ran.</summary>
        public int RunPending()
        {
            int count = 0;
            while (true)
            {
                Action next;
                lock (_queue)
                {
                    if (_queue.Count == 0)
                        return count;
                    next = _queue.Dequeue();
                }
                RunAsMain(next);
                count++;
            }
        }

        /// <summary>Runs the loop until the condition holds or the timeout passes; true if it
        /// held.</summary>
        public bool RunUntil(Func<bool> condition, TimeSpan timeout)
        {
            var end = DateTime.UtcNow + timeout;
            while (true)
            {
                RunPending();
                if (condition())
                    return true;
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                    return false;
                WaitForWork(left < TimeSpan.FromMilliseconds(20) ? left : TimeSpan.FromMilliseconds(20));
            }
        }

        /// <summary>Waits until work is queued (or Quit is called); false on timeout.</summary>
        public bool WaitForWork(TimeSpan timeout)
        {
            lock (_queue)
            {
                if (_queue.Count > 0 || _quit)
                    return true;
                return Monitor.Wait(_queue, timeout);
            }
        }

        /// <summary>Runs an action now on the calling thread as the main thread.</summary>
        public void RunAsMain(Action action)
        {
            var previous = SynchronizationContext.Current;
            _thread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(_context);
            try
            {
                action();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        sealed class LooperSynchronizationContext : SynchronizationContext
        {
            readonly Looper _looper;

            public LooperSynchronizationContext(Looper looper) => _looper = looper;

            public override void Post(SendOrPostCallback d, object state) => _looper.Enqueue(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    Exception error = null;
                    _looper.Enqueue(() =>
                    {
                        try { d(state); }
                        catch (Exception ex) { error = ex; }
                        finally { done.Set(); }
                    });
                    done.Wait();
                    if (error != null)
                        throw error;
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public class Handler
    {
        readonly Looper _looper;

        public Handler(Looper looper) => _looper = looper ?? throw new ArgumentNullException(nameof(looper));

        public bool Post(Action action)
        {
            _looper.Enqueue(action);
            return true;
        }

        public bool PostDelayed(Action action, long delayMillis)
        {
            if (delayMillis <= 0)
                return Post(action);
            System.Threading.Tasks.Task.Delay(TimeSpan.FromMilliseconds(delayMillis))
                .ContinueWith(_ => _looper.Enqueue(action), System.Threading.Tasks.TaskScheduler.Default);
            return true;
        }
    }
}
