/*
 * Wizard page that installs a chain of firmware packages on a background task and then moves to
 * the success or error page on the UI thread. For each package it extracts the files to a
 * temporary folder and checks a machine-wide registry value that can block the tool. It then runs
 * the external update tool with up to three retries, refreshes the wizard's device reference and
 * waits for the disk to answer again. After the chain it may sanitize the device, then reports the
 * new version to the device model. Initialize hides Finish and disables Cancel before starting.
 */
using Caliburn.Micro;
using MainApp.Library;
using MainApp.Models;
using MainApp.Native;
using MainApp.Properties;
using MainApp.Services;
using Microsoft.Win32.SafeHandles;
using IXDEFEN.Core;
using IXDEFEN.NativeIO;
using IXDEFEN.RocketApp;
using IXDEFEN.Wizards;
using IXDEFEN.Wizards.ViewModels;
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MainApp.Modules.UpdateFirmware.ViewModels
{
    class ProgressViewModel : Screen, IPage
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ProfilesDocument _profilesDocument;
        private readonly WizardViewModel _wizard;
        private readonly DeviceModelService _deviceModelService;
        private string _statusText;

        /// <summary>
        /// Private, so instances come only from the nested Factory. Title and warning use the
        /// device name as it is at construction.
        /// </summary>
        private ProgressViewModel(IEventAggregator eventAggregator,
            ProfilesDocument profilesDocument,
            DeviceModelService deviceModelService,
            WizardViewModel wizard)
        {
            var device = wizard.Device;

            _eventAggregator = eventAggregator;
            _profilesDocument = profilesDocument;
            _wizard = wizard;
            _deviceModelService = deviceModelService;

            Title = string.Format(Resources.UpdateFirmwareProgressTitleSingular, device.DisplayName);
            DisconnectWarning = string.Format(Resources.UpdateFirmwareDisconnectWarningSingular, device.DisplayName);
        }

        public string Title { get; }
        public string DisconnectWarning { get; }

        /// <summary>
        /// Assigned both on the UI thread and from the background task. Set raises the
        /// property-change notification.
        /// </summary>
        public string StatusText
        {
            get => _statusText;
            private set => Set(ref _statusText, value);
        }        

        private void InstallFirmwareAsync(IPageContext context)
        {            
            StatusText = Resources.Initializing;
            // The body runs on a thread-pool thread, so its blocking sleeps and tool calls do not
            // hold the UI thread.
            Task.Run(() =>
            {
                var fromVersion = _wizard.Device.FirmwareVersion;
                // ToArray lets IndexOf give the step number and Length the total. Last() throws
                // inside the task when the array is empty, which ends on the error page.
                var packages = _profilesDocument.GetFirmwareUpdates(_wizard.Device.Profile, fromVersion).ToArray();
                var toVersion = packages.Last().DisplayVersion;
                var isDestructive = packages.Any(f => f.IsDestructive);
                // Both flags are computed once over the whole chain, before any package runs.
                var forceSanitize = packages.Any(f => f.ForceSanitize);

                foreach (var package in packages)
                {
                    using (var extractor = new FirmwareExtractor(_profilesDocument, package))
                    {
                        // Example: the second of three packages shows position 2 and total 3.
                        StatusText = string.Format(Resources.InstallingFirmwareFormat, Array.IndexOf(packages, package) + 1, packages.Length);

                        // attempts is decremented only when a retry is granted, so the tool runs
                        // at most four times. Failures leave the counter at 2, 1 and 0, with a
                        // 2-second pause before each retry, and the fourth failure is thrown.
                        var attempts = 3;
                        bool retry;
                        do
                        {
                            retry = false;
                            try
                            {
                                using (var blockFirmwareUpdateToolKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IXDEFEN\Innergize\CurrentVersion\Settings"))
                                {
                                    // A missing key, a missing value or a value that is not an int
                                    // all count as 0 and allow the update. Because the throw is
                                    // inside the try, a blocked tool is also retried before it
                                    // fails.
                                    if ((blockFirmwareUpdateToolKey?.GetValue("BlockFirmwareUpdateTool") as int?).GetValueOrDefault() != 0)
                                    {
                                        throw new InvalidOperationException("Firmware update tool is blocked by registry setting.");
                                    }
                                }

                                // HeaderFilePath is null when the package has no header file.
                                ExternalTool.UpdateFirmware(_wizard.Device, package.FunctionalVersion, extractor.FilePath, extractor.HeaderFilePath);
                                // After each package the device is looked up again by disk number,
                                // so later packages and the sanitize check use the refreshed model
                                // when there is one.
                                _wizard.UpdateDeviceReference();
                            }
                            catch (Exception ex)
                            {
                                if (attempts > 0)
                                {
                                    attempts--;
                                    retry = true;
                                    Thread.Sleep(TimeSpan.FromSeconds(2));
                                }
                                else
                                {
                                    // Only the last failure is traced; earlier failures are
                                    // absorbed by the retry.
                                    System.Diagnostics.Trace.WriteLine(
                                        $"Firmware update failed. From: {fromVersion}, To: {toVersion}. Error: {ex.Message}");
                                    System.Diagnostics.Trace.WriteLine(ex.StackTrace);

                                    throw;
                                }
                            }
                        }
                        while (retry);

                        // Still inside the using, so the temporary files stay until the device
                        // answers or the wait times out, plus 2 more seconds.
                        WaitForDeviceToBecomeResponsive();
                        Thread.Sleep(TimeSpan.FromSeconds(2));
                    }
                }

                // Sanitize runs if any package forces it, or if any is destructive and the
                // refreshed disk lists no related volumes.
                if (forceSanitize || (isDestructive && _wizard.Device.Disk.RelatedVolumes.Count() == 0))
                {
                    StatusText = Resources.SanitizingStatus;
                    ExternalTool.Sanitize(_wizard.Device);
                    WaitForDeviceToBecomeResponsive();
                }

                Trace.WriteLine($"Firmware update succeeded. From: {fromVersion}, To: {toVersion}.");
                // Reached only when no step threw, so the device model gets the new version only
                // after a complete run.
                _wizard.Device.OnFirmwareUpdated(toVersion);
            })
            .ContinueWith((t) => OnUIThread(() =>
            {
                // The continuation runs whether or not the task faulted, and OnUIThread moves
                // navigation back to the UI thread.
                if (t.IsFaulted)
                {
                    // The task's aggregate exception is passed through Unwrap before it is shown.
                    var exception = t.Exception.Unwrap();
                    // A new Factory is built for the error page with retryable false.
                    var errorViewModel = new ErrorViewModel(_eventAggregator, new Factory(_eventAggregator, _profilesDocument, _deviceModelService), _wizard, exception, false);
                    context.Navigator.NavigateTo(errorViewModel);
                }
                else
                {
                    context.Navigator.NavigateTo(new SuccessViewModel(_wizard));
                }
            }));
        }

        /// <summary>
        /// Waits 2 seconds, then checks once a second until the disk answers or 30 seconds have
        /// passed. Hitting the limit returns quietly, so the caller carries on without an error.
        /// </summary>
        private void WaitForDeviceToBecomeResponsive()
        {
            Trace.WriteLine("Waiting for device to restart.");

            Thread.Sleep(TimeSpan.FromSeconds(2));

            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            do
            {
                if (IsDeviceResponsive())
                {
                    Trace.WriteLine("Device started..");
                    return;
                }

                Trace.WriteLine("Waiting for device to start.");
                Thread.Sleep(TimeSpan.FromSeconds(1));

            } while (stopwatch.Elapsed < TimeSpan.FromSeconds(30));
        }

        /// <summary>
        /// Opens the disk device for reading and asks for its geometry. Any exception, from the
        /// open or the request, counts as not responsive.
        /// </summary>
        private bool IsDeviceResponsive()
        {
            try
            {
                using (var nativeFile = NativeFile.OpenDevice(_wizard.Device.Disk.DiskInterface.FilePath, NativeFile.DeviceAccessFlags.Read | NativeFile.DeviceAccessFlags.MutableRead))
                {
                    nativeFile.DeviceIoControl<DISK_GEOMETRY>(IOCTL_DISK.GET_DRIVE_GEOMETRY);
                    return true;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Because the install starts here, initializing the page starts the update; Cancel stays
        /// disabled while it runs.
        /// </summary>
        public void Initialize(IPageContext context)
        {
            context.Navigator.Elements.Finish.State = NavigationElementState.Hidden;
            context.Navigator.Elements.Cancel.State = NavigationElementState.Disabled;
            InstallFirmwareAsync(context);
        }

        /// <summary>
        /// Holds the services the page needs so that callers supply only the wizard. The
        /// confirmation and error pages use it to create fresh progress pages.
        /// </summary>
        [PerRequest]
        public class Factory
        {
            private readonly IEventAggregator _eventAggregator;
            private readonly ProfilesDocument _profilesDocument;
            private readonly DeviceModelService _deviceModelService;

            public Factory(IEventAggregator eventAggregator,
                ProfilesDocument profilesDocument,
                DeviceModelService deviceModelService)
            {
                _eventAggregator = eventAggregator;
                _profilesDocument = profilesDocument;
                _deviceModelService = deviceModelService;
            }

            public ProgressViewModel CreateViewModel(WizardViewModel wizard)
            {
                return new ProgressViewModel(
                    _eventAggregator,
                    _profilesDocument,
                    _deviceModelService,
                    wizard);
            }
        }
    }
}
