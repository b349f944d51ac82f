/*
 * Writes trace output to a timestamped text file in a per-app logs folder under the temp path, and
 * can zip those files for export. The constructor only works out the folder and file paths from
 * the UTC start time; Start creates the folder, trims old logs, attaches the listener to the
 * global Trace listeners, writes an application, OS and culture header, and flushes trace when the
 * application exits. ExportLogs and Dispose use the listener that Start creates, so Start has to
 * run first.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Caliburn.Micro;
using MainApp.Library;
using IXDEFEN.Core;

namespace MainApp.Services
{
    public class TraceToLogFileService : Disposable, IStartable
    {
        private readonly DateTime _startTime;
        private readonly string _folderPath;
        private readonly string _assemblyName;
        private readonly string _fileName;
        private readonly string _filePath;
        private System.Diagnostics.TraceListener _fileTraceListener;

        public TraceToLogFileService(string appID)
        {
            _startTime = DateTime.UtcNow;

            _folderPath = Path.Combine(Path.GetTempPath(), appID, "logs");
            _assemblyName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            // Names take the form assembly-year-month-day-hour-minute-second.millisecond.txt with
            // fixed zero-padded widths, largest unit first, so sorting names as strings also sorts
            // them by start time.
            _fileName = $"{_assemblyName}-{_startTime.Year:D4}-{_startTime.Month:D2}-{_startTime.Day:D2}-{_startTime.Hour:D2}-{_startTime.Minute:D2}-{_startTime.Second:D2}.{_startTime.Millisecond:D4}.txt";
            _filePath = Path.Combine(_folderPath, _fileName);
        }

        protected override void Dispose(bool disposing)
        {
            _fileTraceListener?.Dispose();
        }

        public void Start()
        {
            var app = System.Windows.Application.Current;

            if (!Directory.Exists(_folderPath))
                Directory.CreateDirectory(_folderPath);

            TrimOldLogs();

            _fileTraceListener = new LogFileTraceListener(_filePath);

            System.Diagnostics.Trace.Listeners.Add(_fileTraceListener);
            System.Diagnostics.Trace.WriteLine("Logging started.");
            System.Diagnostics.Trace.WriteLine($"Application: {app.GetType().Assembly.Location}, {app.GetType().Assembly.GetName().Version}");

            var servicePack = Environment.OSVersion.ServicePack;

            System.Diagnostics.Trace.WriteLine($"Windows: {Environment.OSVersion.Platform}, {Environment.OSVersion.Version}, {(!string.IsNullOrEmpty(servicePack) ? servicePack : "(none)")}");
            System.Diagnostics.Trace.WriteLine($"Culture: {System.Threading.Thread.CurrentThread.CurrentCulture}, {System.Threading.Thread.CurrentThread.CurrentUICulture}");

            app.Exit += (sender, e) =>
            {
                System.Diagnostics.Trace.Flush();
            };
        }

        private void TrimOldLogs()
        {
            // Descending name order puts the newest first, and Skip(9) keeps the nine newest files
            // and deletes the rest; this runs before the new file is created, so ten remain once
            // it exists. Files that fail to delete are left in place.
            foreach (var file in Directory.GetFiles(_folderPath, _assemblyName + "-*.txt").OrderByDescending(name => name).Skip(9))
            {
                try
                {
                    File.Delete(file);
                }
                catch
                {
                }
            }
        }

        public string GetDefaultExportFileName()
        {
            var date = DateTime.UtcNow;
            return $"{Assembly.GetEntryAssembly().GetName().Name} log {date.Year:D4}-{date.Month:D2}-{date.Day:D2}-{date.Hour:D2}-{date.Minute:D2}-{date.Second:D2}.{date.Millisecond:D4}.zip";
        }

        public void ExportLogs(string filePath)
        {
            // Flushed first so lines still buffered for the current log are on disk before it is
            // copied.
            _fileTraceListener.Flush();

            // Removed beforehand because opening a zip in Create mode fails when the file already
            // exists.
            if (File.Exists(filePath))
                File.Delete(filePath);

            using (var archive = System.IO.Compression.ZipFile.Open(filePath, System.IO.Compression.ZipArchiveMode.Create))
            {
                foreach (var logFile in Directory.GetFiles(_folderPath, _assemblyName + "-*.txt").OrderByDescending(name => name))
                {
                    using (var destinationStream = archive.CreateEntry(Path.GetFileName(logFile)).Open())
                    using (var originStream = new FileStream(logFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        originStream.CopyTo(destinationStream);
                }
            }
        }
    }
}
