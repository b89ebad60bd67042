// Replaces the SDK's common helpers: the log file, sleeping, and the file names the program looks for.
using System;
using System.IO;
using System.Threading;

namespace Gardalor
{
    public static class ResourceFileNames
    {
        public static readonly string DEFAULT_SERVICE_SEARCH_FILE = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ServiceSearchName.txt");

        public const string ConfiguratorExeName = "Configurator.exe";
    }
}

namespace Gardalor.Util
{
    public static class ThreadUtils
    {
        public static void SleepSmart(int milliseconds)
        {
            Thread.Sleep(milliseconds);
        }
    }
}

namespace Gardalor.Common
{
    public sealed class Logger
    {
        private readonly string _name;

        internal Logger(string name)
        {
            _name = name;
        }

        public void LogError(string text)
        {
            LogManager.Write("ERROR", _name, text);
        }

        public void LogInfo(string text)
        {
            LogManager.Write("INFO", _name, text);
        }
    }

    public static class LogManager
    {
        private static readonly object Sync = new object();
        private static readonly string LogPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AppDomain.CurrentDomain.FriendlyName + ".log");

        public static Logger GetLogger()
        {
            return new Logger(string.Empty);
        }

        public static Logger GetLogger(string name)
        {
            return new Logger(name);
        }

        public static void LogError(Exception exception, string text)
        {
            Write("ERROR", string.Empty, text + " " + exception);
        }

        public static void LogInfo(string text)
        {
            Write("INFO", string.Empty, text);
        }

        public static void LogDebug(string text)
        {
            Write("DEBUG", string.Empty, text);
        }

        internal static void Write(string level, string name, string text)
        {
            lock (Sync)
            {
                try
                {
                    File.AppendAllText(LogPath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {level} [{name}] {text}{Environment.NewLine}");
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // Запись в журнал не должна прерывать работу программы.
                }
            }
        }
    }
}
