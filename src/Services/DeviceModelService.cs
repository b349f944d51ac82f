/*
 * Keeps the set of recognized devices in step with the storage provider and announces changes
 * through the event aggregator. Start creates a serial queue, attaches the storage handlers,
 * starts the provider, then sends the disks already present through the same arrival path on a
 * worker thread. Every read and write of _devices runs on that queue, so the set needs no lock,
 * and Devices hands out a copy taken there. Arrivals query an external tool, add a DeviceModel,
 * send telemetry and publish DeviceArrivedMessage; departures remove the model and publish
 * DeviceRemovedMessage; volume events publish VolumeDetailsChangedMessage for the owning device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using MainApp.Library;
using MainApp.Messages;
using MainApp.Models;
using IXDEFEN.Core;
using IXDEFEN.Linq;
using IXDEFEN.RocketApp;
using IXDEFEN.Storage;

namespace MainApp.Services
{
    [Singleton]
    internal class DeviceModelService : Disposable, IStartable
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly ITelemetryTransmitter _telemetry;
        private readonly IStorageProvider _storageProvider;
        private readonly ProfilesDocument _profiles;
        /// <summary>
        /// Changed only by work queued on _serialQueue; since models compare by disk, a disk is
        /// held at most once.
        /// </summary>
        private readonly HashSet<DeviceModel> _devices = new HashSet<DeviceModel>();
        /// <summary>
        /// Null before Start and after Dispose; every handler calls it with ?., so events in those
        /// windows are dropped.
        /// </summary>
        private SerialQueue _serialQueue;

        public DeviceModelService(IEventAggregator eventAggregator, ITelemetryTransmitter telemetry, IStorageProvider storageProvider, ProfilesDocument profiles)
        {
            _eventAggregator = eventAggregator;
            _telemetry = telemetry;
            _storageProvider = storageProvider;
            _profiles = profiles;
        }

        protected override void Dispose(bool disposing)
        {
            // Called before Start leaves the queue null, and the null check covers that; the storage
            // handlers, still attached, skip their work once the queue is gone.
            _serialQueue?.Dispose();
            _serialQueue = null;
        }

        public void Start()
        {
            _serialQueue = new SerialQueue("ixdefen.innergize.devicemodels.queue");

            _storageProvider.DiskArrived               += (sender, e) => OnDiskArrived(e.Disk);
            _storageProvider.DiskDeparted              += (sender, e) => OnDiskDeparted(e.Disk);
            _storageProvider.DiskModified              += OnDiskModified;
            _storageProvider.DiskRelatedVolumesChanged += OnDiskRelatedVolumesChanged;
            _storageProvider.VolumeFileSystemModified  += OnVolumeModified;
            _storageProvider.VolumeArrived             += OnVolumeModified;
            _storageProvider.VolumeDeparted            += OnVolumeModified;
            _storageProvider.VolumeModified            += OnVolumeModified;
            _storageProvider.VolumeMountPointsChanged  += OnVolumeModified;
            // These handlers do nothing; the events are subscribed to but ignored.
            _storageProvider.VolumeRelatedDisksChanged += (sender, e) => { };
            _storageProvider.PartitionArrived          += (sender, e) => { };
            _storageProvider.PartitionDeparted         += (sender, e) => { };
            _storageProvider.PartitionModified         += (sender, e) => { };
            _storageProvider.AvailableDriveLettersChanged += (sender, e) => { };

            _storageProvider.Start();

            // Each present disk goes through OnDiskArrived; if an arrival event for the same disk
            // also comes in, the set rejects the second model.
            Task.Run(() => PopulateInitialDevices());
        }

        private void OnDiskDeparted(IDisk disk)
        {
            _serialQueue?.InvokeAsync(() =>
            {
                try
                {
                    // Any exception here is swallowed so a failed removal does not disturb the
                    // queue.
                    var device = _devices.Where(d => d.Disk.Equals(disk)).FirstOrDefault();

                    if (device != null)
                    {
                        _devices.Remove(device);
                        _eventAggregator.PublishOnUIThreadAsync(new DeviceRemovedMessage(device));
                    }
                }
                catch { }
            });
        }

        private void OnVolumeModified(object sender, VolumeEventArgs e)
        {
            _serialQueue?.InvokeAsync(() =>
            {
                // Picks the first tracked device whose disk lists the changed volume; volumes on
                // unrecognized disks produce no message.
                var device = _devices.Where(d => d.Disk.RelatedVolumes.Any(v => v.Equals(e.Volume))).FirstOrDefault();
                if (device != null)
                    _eventAggregator.PublishOnUIThreadAsync(new VolumeDetailsChangedMessage(device));
            });
        }

        private void OnDiskArrived(IDisk disk)
        {
            // Checked on the calling thread before queuing; an offline disk is picked up later
            // through OnDiskModified once it comes online.
            if (!disk.IsOnline)
                return;

            _serialQueue?.InvokeAsync(() =>
            {
                try
                {
                    // The tool runs on the serial queue, so other device work waits until it
                    // returns. An unrecognized device or reader ends the work quietly and the disk
                    // is not tracked.
                    ToolInfoResult info = ExternalTool.GetInfo(disk);
                    DeviceModel device = new DeviceModel(_eventAggregator, _storageProvider, disk, _profiles.GetDeviceProfile(info.DriveIdentifier), info.CardType, info.CardGeneration, info.MediaType, info.FirmwareVersion);
                    // Add returns false when the disk is already tracked, so telemetry and the
                    // arrival message are sent once per disk.
                    if (!_devices.Add(device))
                        return;

                    _telemetry.SendEventAsync("Device found", props =>
                    {
                        props.Add("Device type", device.Profile.IDWithoutCapacity);
                        props.Add("Device type with capacity", device.Profile.ID);
                    }, null);

                    _eventAggregator.PublishOnUIThreadAsync(new DeviceArrivedMessage(device));
                }
                catch (ToolException e) when (e.ExitCode == ToolExitCode.UnrecognizedDevice || e.ExitCode == ToolExitCode.UnrecognizedDeviceReader)
                {
                }
            });
        }

        private void OnDiskRelatedVolumesChanged(object sender, DiskEventArgs e)
        {
            // Hands off to OnDiskModified on a worker thread, so a change in related volumes is
            // handled like any disk modification.
            Task.Run(() => OnDiskModified(sender, e));
        }

        private void OnDiskModified(object sender, DiskEventArgs e)
        {
            IDisk disk = e.Disk;

            _serialQueue?.InvokeAsync(() =>
            {
                // The decision is made inside the queue against the current set, but the add or
                // remove is queued again through OnDiskArrived or OnDiskDeparted and runs after
                // this item. An online untracked disk arrives, an offline tracked disk departs,
                // and the other two cases do nothing.
                IDisk diskToArrive = null;
                IDisk diskToDepart = null;

                var existing = _devices.Where(d => disk.Equals(d.Disk)).FirstOrDefault();

                if (e.Disk.IsOnline)
                {
                    if (existing == null)
                        diskToArrive = e.Disk;
                }
                else
                {
                    if (existing != null)
                        diskToDepart = e.Disk;
                }

                if (diskToArrive != null)
                    OnDiskArrived(diskToArrive);

                if (diskToDepart != null)
                    OnDiskDeparted(diskToDepart);
            });
        }

        private void PopulateInitialDevices()
        {
            _storageProvider.Disks.ForEach(d => OnDiskArrived(d));
        }

        internal void RefreshStorage()
        {
            // Fire and forget: a worker thread blocks on the refresh, and any resulting changes
            // come back through the provider events.
            Task.Run(() => _storageProvider.RefreshAsync().Wait());
        }

        /// <summary>
        /// Invoke blocks the caller until the queue returns a snapshot, so callers can enumerate
        /// while the queue keeps changing the set.
        /// </summary>
        public IEnumerable<DeviceModel> Devices => _serialQueue.Invoke(() => new List<DeviceModel>(_devices));
    }
}
