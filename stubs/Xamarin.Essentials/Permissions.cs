// Stand-in for Xamarin.Essentials Permissions: a phone whose user allows what the app asks for; grants are kept in the app's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Permissions
    {
        static readonly object gate = new object();

        /// <summary>Granted when every Android permission it needs has been granted before.</summary>
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new()
        {
            var needed = new TPermission().AndroidPermissions;
            lock (gate)
            {
                var granted = Load();
                return Task.FromResult(needed.All(granted.Contains) ? PermissionStatus.Granted : PermissionStatus.Denied);
            }
        }

        /// <summary>The user allows: the permissions are granted and remembered.</summary>
        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new()
        {
            var needed = new TPermission().AndroidPermissions;
            lock (gate)
            {
                var granted = Load();
                var asked = needed.Where(p => !granted.Contains(p)).ToList();
                if (asked.Count > 0)
                {
                    Console.WriteLine("[Permissions] asked: " + string.Join(", ", asked) + " (allowed)");
                    granted.UnionWith(asked);
                    AppFolder.WriteAll(FilePath, string.Join("\n", granted.OrderBy(p => p)) + "\n");
                }
            }
            // Always Granted, because the user here allows every request; on a phone the user may
            // deny it.
            return Task.FromResult(PermissionStatus.Granted);
        }

        static string FilePath => Path.Combine(AppFolder.Path, "permissions.txt");

        static HashSet<string> Load()
        {
            var path = FilePath;
            return File.Exists(path)
                ? new HashSet<string>(File.ReadAllLines(path).Where(l => l.Length > 0))
                : new HashSet<string>();
        }

        public abstract class BasePermission
        {
            internal abstract string[] AndroidPermissions { get; }
        }

        public class LocationWhenInUse : BasePermission
        {
            internal override string[] AndroidPermissions => new[]
            {
                "android.permission.ACCESS_COARSE_LOCATION",
                "android.permission.ACCESS_FINE_LOCATION"
            };
        }

        /// <summary>Location in the foreground and in the background.</summary>
        public class LocationAlways : BasePermission
        {
            internal override string[] AndroidPermissions => new[]
            {
                "android.permission.ACCESS_COARSE_LOCATION",
                "android.permission.ACCESS_FINE_LOCATION",
                "android.permission.ACCESS_BACKGROUND_LOCATION"
            };
        }
    }

    /// <summary>
    /// Xamarin.Essentials also has Unknown, Disabled and Restricted.
    /// </summary>
    public enum PermissionStatus
    {
        Denied,
        Granted
    }
}
