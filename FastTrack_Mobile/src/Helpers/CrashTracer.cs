/*
 * Hooks the app domain's unhandled exceptions and the unobserved task exceptions when it is
 * constructed, so nothing is recorded until SharedInstance is first read. Each report is a text
 * file with the time and the exception's full text. CheckCrashReports, run on a later start,
 * copies every report into FileLogger's log, deletes it, and shows one alert if any existed. Both
 * sides do nothing while GlobalRecordService.BaseDirectoryPath is null.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using FastTrack_Mobile.Service;

namespace FastTrack_Mobile.Helpers
{
    /// <summary>
    /// Writes a report for every unhandled exception into the crashes folder of the app's data
    /// folder; the next start tells the user of them, logs and removes them.
    /// </summary>
    public class CrashTracer
    {
        public static CrashTracer SharedInstance => _sharedTracer.Value;
        private static readonly Lazy<CrashTracer> _sharedTracer = new Lazy<CrashTracer>(() => new CrashTracer());

        public CrashTracer()
        {
            // ExceptionObject need not be an Exception; any other object becomes null and is
            // skipped.
            AppDomain.CurrentDomain.UnhandledException += (sender, e) => TraceException(e.ExceptionObject as Exception);
            TaskScheduler.UnobservedTaskException += (sender, e) => TraceException(e.Exception);
        }

        private string ReportFolder => GlobalRecordService.BaseDirectoryPath == null ? null : Path.Combine(GlobalRecordService.BaseDirectoryPath, "crashes");

        public void TraceException(Exception exception)
        {
            var folder = ReportFolder;
            if (folder == null || exception == null)
                return;
            Directory.CreateDirectory(folder);
            // The Guid part keeps two crashes in the same second from overwriting each other, and
            // the date-first name makes a sort by name list the reports oldest first.
            File.WriteAllText(Path.Combine(folder, $"crash-{DateTime.Now:yyyyMMdd-HHmmss}-{Guid.NewGuid():N}.txt"), $"{DateTime.Now:yyyy-MM-dd HH:mm:ss}{Environment.NewLine}{exception}");
        }

        public Task CheckCrashReports()
        {
            var folder = ReportFolder;
            if (folder == null || !Directory.Exists(folder))
                return Task.CompletedTask;

            var reports = Directory.GetFiles(folder, "crash-*.txt").OrderBy(x => x).ToList();
            if (reports.Count == 0)
                return Task.CompletedTask;

            foreach (var report in reports)
            {
                FileLogger.Instance.Log("crash report: " + File.ReadAllText(report));
                File.Delete(report);
            }
            Acr.UserDialogs.UserDialogs.Instance.Alert("Die App wurde beim letzten Mal unerwartet beendet. Der Fehlerbericht wurde im Protokoll gespeichert.", "Absturz");
            return Task.CompletedTask;
        }
    }
}
