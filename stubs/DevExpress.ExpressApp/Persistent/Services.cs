// Stand-in for DevExpress.Persistent.Base ValueManager, Tracing and FormattingProvider (plain replacement, see README).
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;

namespace DevExpress.Persistent.Base
{
    public interface IValueManager<T>
    {
        T Value { get; set; }
        bool CanManageValue { get; }
    }

    public static class ValueManager
    {
        static readonly Dictionary<string, object> managers = new Dictionary<string, object>();

        /// <summary>
        /// Each key here maps to one static value shared by the whole process; XAF's ValueManager
        /// picks a manager suited to the platform, such as one per web session.
        /// </summary>
        public static IValueManager<T> GetValueManager<T>(string key)
        {
            lock (managers)
            {
                if (!managers.TryGetValue(key, out var manager) || !(manager is IValueManager<T>))
                    managers[key] = manager = new StaticValueManager<T>();
                return (IValueManager<T>)manager;
            }
        }

        sealed class StaticValueManager<T> : IValueManager<T>
        {
            public T Value { get; set; }
            public bool CanManageValue => true;
        }
    }

    public enum FileLocation { None, ApplicationFolder, CurrentUserApplicationDataFolder }

    public class Tracing
    {
        static readonly object sync = new object();
        public static Tracing Tracer { get; } = new Tracing();
        public static string LocalUserAppDataPath { get; set; }
        public static string LogFileName { get; private set; }

        public static FileLocation GetFileLocationFromSettings() =>
            Enum.TryParse(ConfigurationManager.AppSettings["TraceLogLocation"], true, out FileLocation location) ? location : FileLocation.ApplicationFolder;

        public static void Initialize()
        {
            var location = GetFileLocationFromSettings();
            var folder = location == FileLocation.CurrentUserApplicationDataFolder && !string.IsNullOrEmpty(LocalUserAppDataPath)
                ? LocalUserAppDataPath : AppDomain.CurrentDomain.BaseDirectory;
            LogFileName = location == FileLocation.None ? null : Path.Combine(folder, "eXpressAppFramework.log");
        }

        public void LogError(Exception exception) => Write("ERROR " + exception);

        static void Write(string line)
        {
            line = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + line;
            lock (sync)
            {
                Console.Error.WriteLine(line);
                if (LogFileName == null) return;
                try { File.AppendAllText(LogFileName, line + Environment.NewLine); }
                catch (IOException) { }
                catch (UnauthorizedAccessException) { }
            }
        }
    }

    public static class FormattingProvider
    {
        public static bool UseMaskSettings { get; set; }
    }
}
