/*
 * Holds device I/O control codes for DeviceIoControl calls: the disk-geometry and manage-data-set
 * codes are built with CTL_CODE from device type, function, method and access, while the
 * device-number and query-property codes are given as literal values.
 */
using IXDEFEN.NativeIO;

namespace MainApp.Native
{
    internal static class IOCTL_DISK
    {
        public static readonly int GET_DRIVE_GEOMETRY = Ioctl.CTL_CODE(
                FILE_DEVICE.FILE_DEVICE_DISK,
                0,
                METHOD.METHOD_BUFFERED,
                FILE.FILE_ANY_ACCESS);
    }

    internal static class IOCTL_STORAGE
    {
        public static readonly int GET_DEVICE_NUMBER = 0x2D1080;
        public static readonly int QUERY_PROPERTY = 0x2D1400;
        public static readonly int MANAGE_DATA_SET_ATTRIBUTES = Ioctl.CTL_CODE(
                FILE_DEVICE.FILE_DEVICE_MASS_STORAGE,
                0x501,
                METHOD.METHOD_BUFFERED,
                FILE.FILE_WRITE_ACCESS);
    }
}
