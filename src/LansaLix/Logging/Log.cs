using System;
using System.Collections.Generic;
using System.IO;

namespace LansaLix.Logging
{
    /// <summary>
    /// The game's log. A record has a level and a group; it is kept when its level passes LogLevel
    /// (errors always pass) and, below error level, when its group is enabled. Kept records go to
    /// every log provider (the Unity console by default) and, when LogPath is set, are appended to
    /// that file. A message may be any object (its text is logged); with arguments it is a
    /// composite format string.
    /// </summary>
    public static class Log
    {
        private enum Kind
        {
            Verbose,
            Debug,
            Warning,
            Error,
        }

        private static readonly object _lock = new object();
        private static readonly List<ILogProvider> _providers = new List<ILogProvider> { new LogProviderUnityConsole() };

        /// <summary>
        /// The least severe records kept: All keeps verbose records, ErrorsOnly only errors.
        /// </summary>
        public static LogLevel LogLevel { get; set; } = LogLevel.All;

        /// <summary>
        /// Groups whose verbose, debug and warning records are kept. Determinism, which traces
        /// every random draw, is off unless switched on.
        /// </summary>
        public static LogGroups EnabledGroups { get; set; } = LogGroups.All & ~LogGroups.Determinism;

        /// <summary>
        /// The file the log is also written to, or null when it goes to the providers only.
        /// </summary>
        public static string LogPath { get; set; }

        public static void Verbose(LogGroups group, object format, params object[] args)
        {
            if (IsEnabled(Kind.Verbose, group))
            {
                Write(Kind.Verbose, group, format, args);
            }
        }

        public static void Debug(LogGroups group, object format, params object[] args)
        {
            if (IsEnabled(Kind.Debug, group))
            {
                Write(Kind.Debug, group, format, args);
            }
        }

        public static void Warning(LogGroups group, object format, params object[] args)
        {
            if (IsEnabled(Kind.Warning, group))
            {
                Write(Kind.Warning, group, format, args);
            }
        }

        public static void Error(LogGroups group, object format, params object[] args)
        {
            Write(Kind.Error, group, format, args);
        }

        /// <summary>
        /// Logs an error when the condition is false; execution goes on either way.
        /// </summary>
        public static void Assert(bool condition, LogGroups group, object format = null, params object[] args)
        {
            if (condition)
            {
                return;
            }
            string text = Format(format, args);
            string message = text.Length == 0 ? "Assertion failed" : "Assertion failed: " + text;
            Write(Kind.Error, group, message, null);
        }

        internal static bool IsVerboseEnabled(LogGroups group)
        {
            return IsEnabled(Kind.Verbose, group);
        }

        private static bool IsEnabled(Kind kind, LogGroups group)
        {
            if (kind == Kind.Error)
            {
                return true;
            }
            if ((EnabledGroups & group) == 0)
            {
                return false;
            }
            switch (kind)
            {
                case Kind.Verbose:
                    return LogLevel <= LogLevel.All;
                case Kind.Debug:
                    return LogLevel <= LogLevel.DebugWarningsAndErrors;
                default:
                    return LogLevel <= LogLevel.WarningsAndErrors;
            }
        }

        private static void Write(Kind kind, LogGroups group, object format, object[] args)
        {
            string record = $"[{group}] {Format(format, args)}";

            ILogProvider[] providers;
            lock (_lock)
            {
                providers = _providers.ToArray();
                AppendToFile(kind, record);
            }

            foreach (var provider in providers)
            {
                switch (kind)
                {
                    case Kind.Verbose:
                        provider.Verbose(record);
                        break;
                    case Kind.Debug:
                        provider.Debug(record);
                        break;
                    case Kind.Warning:
                        provider.Warning(record);
                        break;
                    default:
                        provider.Error(record);
                        break;
                }
            }
        }

        /// <summary>
        /// The message as text; with arguments it is used as a composite format string.
        /// </summary>
        private static string Format(object format, object[] args)
        {
            string text = format?.ToString() ?? string.Empty;
            if (args == null || args.Length == 0)
            {
                return text;
            }
            try
            {
                return string.Format(text, args);
            }
            catch (FormatException)
            {
                return text + " " + string.Join(", ", args);
            }
        }

        private static void AppendToFile(Kind kind, string record)
        {
            string path = LogPath;
            if (string.IsNullOrEmpty(path))
            {
                return;
            }
            try
            {
                string directory = Path.GetDirectoryName(path);
                if (!string.IsNullOrEmpty(directory))
                {
                    Directory.CreateDirectory(directory);
                }
                File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {kind.ToString().ToUpperInvariant()} {record}{Environment.NewLine}");
            }
            catch (IOException)
            {
                // The log file is a convenience; the providers still receive the record.
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
