/*
 * Ejects a device: for a removable-media disk the media is ejected and the call blocks until that
 * finishes; any other disk is ejected through hot-plug on the parent of the disk interface's
 * device.
 */
using System;
using IXDEFEN.Devices;
using IXDEFEN.Storage;

namespace MainApp.Services
{
    internal static class EjectService
    {
        private const int FSCTL_LOCK_VOLUME     = 0x90018;
        private const int FSCTL_UNLOCK_VOLUME   = 0x9001C;
        private const int FSCTL_DISMOUNT_VOLUME = 0x90020;
        private const int IOCTL_STORAGE_EJECT_MEDIA = 0x2D4808;

        internal static void Eject(Models.DeviceModel deviceModel)
        {
            if (deviceModel.Disk.MediaType == MediaType.RemovableMedia)
                deviceModel.Disk.EjectRemovableMediaAsync().Wait();
            else
                HotPlug.EjectDevice(IntPtr.Zero, deviceModel.Disk.DiskInterface.Device.Parent);
        }
    }
}
