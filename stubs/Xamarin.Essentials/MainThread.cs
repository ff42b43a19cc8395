// Stand-in for Xamarin.Essentials MainThread: runs work on Xamarin.Forms' main thread.
using System;
using Xamarin.Forms;

namespace Xamarin.Essentials
{
    public static class MainThread
    {
        /// <summary>Runs the action now when already on the main thread, else queues it there.</summary>
        public static void BeginInvokeOnMainThread(Action action)
        {
            if (Device.IsInvokeRequired)
                Device.BeginInvokeOnMainThread(action);
            else
                action();
        }
    }
}
