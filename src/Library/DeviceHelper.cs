/*
 * Opens a device path with no access rights just to read its storage device number, then closes
 * the handle.
 */
using MainApp.Native;
using IXDEFEN.NativeIO;

namespace MainApp.Library
{
	internal class DeviceHelper
	{
		internal static int GetDeviceNumber(string devicePath)
		{
			using (var file = NativeFile.OpenDevice(devicePath, NativeFile.DeviceAccessFlags.None))
			{
				return STORAGE_DEVICE_NUMBER.FromDeviceFile(file).DeviceNumber;
			}
		}
	}
}
