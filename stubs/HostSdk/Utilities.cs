// Stand-in for the host's SDK: JSON serialization of contract payloads and the add-in's log.
using System;
using Newtonsoft.Json;

namespace Lenovo.VantageService.Utilities.SerializeUtil
{
    public abstract class Serialization<T>
    {
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

namespace Lenovo.VantageService.Utilities
{
    /// <summary>A class, not a namespace: the add-in reaches Logger through a using of
    /// Lenovo.VantageService.Utilities as well as through the full name.</summary>
    public static class LogUtil
    {
        /// <summary>Writes each line, with its level, to standard error.</summary>
        public static class Logger
        {
            public static void Info(string message) { Write("INFO", message); }
            public static void Warn(string message) { Write("WARN", message); }
            public static void Error(string message) { Write("ERROR", message); }

            private static void Write(string level, string message)
            {
                Console.Error.WriteLine($"[{level}] {message}");
            }
        }
    }
}
