/*
 * Wraps one detected disk together with the card details and profile passed in, and keeps a
 * display name worked out from the disk's volumes and partitions. The constructor subscribes to
 * the event aggregator and starts a background task that sets DisplayName and IsUnmountableMacDisk
 * through Set, so bound views are notified when the result lands. OnFirmwareUpdated sets
 * FirmwareVersion on a worker thread, and a FirmwareUpdatedMessage is published only when the
 * version really differs. Equality and hashing go by the wrapped disk.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using MainApp.Library;
using MainApp.Messages;
using MainApp.Properties;
using IXDEFEN.Storage;

namespace MainApp.Models
{
    internal class DeviceModel : PropertyChangedBase
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IStorageProvider _storageProvider;
        private string _firmwareVersion;
        private bool _isUnmountableMacDisk;
        private string _displayName;

        public DeviceModel(IEventAggregator eventAggregator, IStorageProvider storageProvider, IDisk disk, Library.DeviceProfile profile, string cardType, string cardGeneration, string mediaType, string firmwareVersion)
        {
            _eventAggregator = eventAggregator;
            _storageProvider = storageProvider;
            Disk = disk;
            DiskNumber = disk.DeviceNumber;
            Profile = profile;
            CardType = cardType;
            CardGeneration = cardGeneration;
            MediaType = mediaType;
            // Set on the field, so a new device publishes no firmware-updated message.
            _firmwareVersion = firmwareVersion;
            ModelName = profile.Name;

            eventAggregator.SubscribeOnPublishedThread(this);

            // Not awaited: DisplayName stays null and IsUnmountableMacDisk false until the worker
            // finishes, and views pick up the result through change notification.
            UpdateDisplayNameAndPathAsync();
        }

        public IDisk Disk { get; private set; }
        public int DiskNumber { get; }
        public DeviceProfile Profile { get; }
        public string CardType { get; }
        public string CardGeneration { get; }
        public string MediaType { get; }
        public string FirmwareVersion
        {
            get => _firmwareVersion;
            private set
            {
                bool changed = Set(ref _firmwareVersion, value);
                if (changed) _eventAggregator.PublishOnUIThreadAsync(new FirmwareUpdatedMessage(this));
            }
        }

        /// <summary>
        /// Hash and equality both go by Disk, so DeviceModelService's set treats a second model for
        /// the same disk as a duplicate.
        /// </summary>
        public override int GetHashCode() => Disk.GetHashCode();

        public override bool Equals(object obj) => Disk.Equals((obj as DeviceModel)?.Disk);

        internal Task UpdateDisplayNameAndPathAsync() => Task.Run(() =>
        {
            // Cleared first so that rerunning this on a disk which now has a named volume drops an
            // earlier Mac flag.
            IsUnmountableMacDisk = false;
            string displayName = null;

            if (Disk.IsOnline)
            {
                if (displayName == null)
                    displayName = Disk.RelatedVolumes.Select(v => v.FriendlyName).Where(n => !String.IsNullOrEmpty(n)).FirstOrDefault();

                // Each later check runs only if the earlier ones found no name; APFS is checked
                // before HFS, so a disk with both partition types gets the APFS text.
                if (displayName == null)
                {
                    if (Disk.Partitions.OfType<IGptPartition>().Any(p => p.PartitionType == GptPartitionTypes.AppleAPFSContainer))
                    {
                        displayName = Resources.UnmountedApfs;
                        IsUnmountableMacDisk = true;
                    }
                }

                if (displayName == null)
                {
                    if (Disk.Partitions.OfType<IGptPartition>().Any(p => p.PartitionType == GptPartitionTypes.AppleHFS))
                    {
                        displayName = Resources.UnmountedHfsPlus;
                        IsUnmountableMacDisk = true;
                    }
                }

                if (displayName == null)
                    displayName = Resources.UnformattedVolumeName;
            }

            // An offline disk reaches here with null, which clears any earlier name.
            DisplayName = displayName;
        });

        public bool IsUnmountableMacDisk
        {
            get => _isUnmountableMacDisk;
            private set => Set(ref _isUnmountableMacDisk, value);
        }

        internal void OnFirmwareUpdated(string newVersion) => Task.Run(() => FirmwareVersion = newVersion);

        public string DisplayName
        {
            get => _displayName;
            private set => Set(ref _displayName, value);
        }

        public string ModelName { get; }
    }
}
