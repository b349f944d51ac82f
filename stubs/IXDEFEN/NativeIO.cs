// Stand-in for the maker's IXDEFEN.NativeIO and IXDEFEN.Devices libraries. A device path is opened
// as a file, so a simulated device answers and a missing one throws; the device itself is not
// rebuilt, so its control codes answer with an empty structure. An eject of a simulated reader
// takes its disk offline in the disk's device file.
using System;
using System.Diagnostics;
using System.IO;

namespace IXDEFEN.NativeIO
{
	public enum FILE_DEVICE
	{
		FILE_DEVICE_DISK = 0x07,
		FILE_DEVICE_MASS_STORAGE = 0x2d
	}

	public enum DEVICE_TYPE
	{
		FILE_DEVICE_DISK = 0x07,
		FILE_DEVICE_MASS_STORAGE = 0x2d
	}

	public enum METHOD
	{
		METHOD_BUFFERED = 0,
		METHOD_IN_DIRECT = 1,
		METHOD_OUT_DIRECT = 2,
		METHOD_NEITHER = 3
	}

	public enum FILE
	{
		FILE_ANY_ACCESS = 0,
		FILE_READ_ACCESS = 1,
		FILE_WRITE_ACCESS = 2
	}

	public static class Ioctl
	{
		public static int CTL_CODE(FILE_DEVICE deviceType, int function, METHOD method, FILE access) =>
			((int)deviceType << 16) | ((int)access << 14) | (function << 2) | (int)method;
	}

	public sealed class NativeFile : IDisposable
	{
		[Flags]
		public enum DeviceAccessFlags
		{
			None = 0,
			Read = 1,
			Write = 2,
			MutableRead = 4
		}

		private readonly FileStream _stream;

		private NativeFile(FileStream stream)
		{
			_stream = stream;
		}

		public static NativeFile OpenDevice(string path, DeviceAccessFlags access) =>
			new NativeFile(new FileStream(path, FileMode.Open, access.HasFlag(DeviceAccessFlags.Write) ? FileAccess.ReadWrite : FileAccess.Read, FileShare.ReadWrite));

		public T DeviceIoControl<T>(int controlCode) where T : struct
		{
			Trace.WriteLine($"DeviceIoControl {controlCode:x} on {_stream.Name}");
			return new T();
		}

		public void Dispose() => _stream.Dispose();
	}
}

namespace IXDEFEN.Devices
{
	public interface IDevice
	{
		IDevice Parent { get; }
		string InstanceID { get; }
	}

	public static class HotPlug
	{
		public static void EjectDevice(IntPtr ownerWindow, IDevice device)
		{
			Trace.WriteLine($"Eject device {device?.InstanceID}");
			(device as Reader)?.Eject();
		}
	}

	/// <summary>
	/// The simulated reader a disk sits in; ejecting it ejects the disk.
	/// </summary>
	internal class Reader : IDevice
	{
		public Reader(string instanceID, Action eject)
		{
			InstanceID = instanceID;
			Eject = eject;
		}

		public IDevice Parent => null;
		public string InstanceID { get; }
		public Action Eject { get; }
	}
}
