// Stand-in for BepInEx.Logging: ManualLogSource writes "[Level:Source] text" to the console and hands
// every entry to the listeners in Logger.Listeners (a test adds its own ILogListener there).
using System;
using System.Collections.Generic;

namespace BepInEx.Logging
{
    [Flags]
    public enum LogLevel { None = 0, Fatal = 1, Error = 2, Warning = 4, Message = 8, Info = 16, Debug = 32, All = 63 }

    public sealed class LogEventArgs : EventArgs
    {
        public LogEventArgs(object data, LogLevel level, ManualLogSource source)
        {
            Data = data; Level = level; Source = source;
        }
        public object Data { get; }
        public LogLevel Level { get; }
        public ManualLogSource Source { get; }
        public override string ToString() => $"[{Level}:{Source.SourceName}] {Data}";
    }

    public interface ILogListener
    {
        void LogEvent(object sender, LogEventArgs eventArgs);
    }

    public static class Logger
    {
        public static ICollection<ILogListener> Listeners { get; } = new List<ILogListener>();
    }

    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) => SourceName = sourceName;

        public string SourceName { get; }

        public void Log(LogLevel level, object data)
        {
            var args = new LogEventArgs(data, level, this);
            // Every entry goes straight to the console here; in BepInEx, Log only raises the
            // source's LogEvent, and console text comes from a listener in Logger.Listeners.
            Console.WriteLine(args.ToString());
            ILogListener[] listeners;
            lock (Logger.Listeners) { listeners = new List<ILogListener>(Logger.Listeners).ToArray(); }
            foreach (ILogListener listener in listeners) listener.LogEvent(this, args);
        }

        public void LogError(object data) => Log(LogLevel.Error, data);
        public void LogWarning(object data) => Log(LogLevel.Warning, data);
        public void LogInfo(object data) => Log(LogLevel.Info, data);
    }
}
