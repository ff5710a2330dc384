/*
 * Serialises writes from all threads of the process through one lock, so lines from concurrent
 * calls do not interleave. The path is read on every call, so nothing is written while
 * GlobalRecordService.BaseDirectoryPath is null.
 */
using System;
using System.IO;
using FastTrack_Mobile.Service;

namespace FastTrack_Mobile.Helpers
{
    /// <summary>
    /// Appends time-stamped lines to log.txt in the app's data folder.
    /// </summary>
    public class FileLogger
    {
        public static FileLogger Instance => _sharedLogger.Value;
        private static readonly Lazy<FileLogger> _sharedLogger = new Lazy<FileLogger>(() => new FileLogger());

        private readonly object _lock = new object();

        public string LogFilePath => GlobalRecordService.BaseDirectoryPath == null ? null : Path.Combine(GlobalRecordService.BaseDirectoryPath, "log.txt");

        public void Log(string message)
        {
            var path = LogFilePath;
            if (path == null)
                return;
            lock (_lock)
            {
                try
                {
                    File.AppendAllText(path, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {message}{Environment.NewLine}");
                }
                catch (IOException e)
                {
                    Console.WriteLine(e);
                }
            }
        }
    }
}
