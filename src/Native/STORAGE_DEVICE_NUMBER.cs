/*
 * Holds the device type, device number and partition number of an open device file, filled by
 * sending the GET_DEVICE_NUMBER control code to it.
 */
using IXDEFEN.NativeIO;

namespace MainApp.Native
{
    internal struct STORAGE_DEVICE_NUMBER
    {
        internal DEVICE_TYPE DeviceType;
        internal int DeviceNumber;
        internal int PartitionNumber;

        internal static STORAGE_DEVICE_NUMBER FromDeviceFile(NativeFile deviceFile) =>
            deviceFile.DeviceIoControl<STORAGE_DEVICE_NUMBER>(IOCTL_STORAGE.GET_DEVICE_NUMBER);
    }
}
