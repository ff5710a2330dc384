// Stand-in support (no package): the phone's permission store, shared by the Plugin.Permissions and
// Xamarin.Essentials stand-ins. Status per permission name, optionally kept in a file of "Name=Status" lines.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace StandIns
{
    public static class PermissionStore
    {
        public const string Granted = "Granted";
        public const string Denied = "Denied";

        private static readonly object Gate = new object();
        private static readonly Dictionary<string, string> States = new Dictionary<string, string>();
        private static string filePath;

        /// <summary>The file the statuses are kept in (null: memory only). Setting it loads the file.</summary>
        public static string FilePath
        {
            get => filePath;
            set
            {
                lock (Gate)
                {
                    filePath = value;
                    States.Clear();
                    if (value == null || !File.Exists(value))
                        return;
                    foreach (var line in File.ReadAllLines(value))
                    {
                        int eq = line.IndexOf('=');
                        if (eq > 0)
                            States[line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                    }
                }
            }
        }

        /// <summary>The stored status ("Granted", "Denied"), or null when the permission was never answered.</summary>
        public static string Get(string name)
        {
            lock (Gate)
                return States.TryGetValue(name, out var status) ? status : null;
        }

        public static void Set(string name, string status)
        {
            lock (Gate)
            {
                States[name] = status;
                if (filePath != null)
                    File.WriteAllLines(filePath, States.Select(s => s.Key + "=" + s.Value));
            }
        }

        /// <summary>Asks the user for the permission unless it is granted already; stores and returns the status.</summary>
        public static string Request(string name)
        {
            if (Get(name) == Granted)
                return Granted;
            var answer = StandInConsole.Ask($"PERMISSION {name} (y/n)");
            var status = string.Equals(answer?.Trim(), "y", StringComparison.OrdinalIgnoreCase) ? Granted : Denied;
            Set(name, status);
            return status;
        }

        /// <summary>Parses a stored status into the caller's enum; missing or unknown text gives the fallback.</summary>
        public static T Read<T>(string name, T fallback) where T : struct
            => Enum.TryParse(Get(name), out T value) ? value : fallback;
    }
}
