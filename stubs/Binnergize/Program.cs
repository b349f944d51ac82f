// Stand-in for the device tool that the program runs: it answers from the simulated device files,
// Devices\PhysicalDrive<N>.txt beside it, instead of from the card reader.
using System;
using System.IO;
using System.Linq;

namespace Binnergize
{
	internal static class Program
	{
		private const int Success = 0;
		private const int Failure = 1;
		private const int UnrecognizedDevice = 2;
		private const int DeviceWriteProtect = 5;

		private static int Main(string[] args)
		{
			string Argument(string name)
			{
				var index = Array.IndexOf(args, name);
				return index >= 0 && index < args.Length - 1 ? args[index + 1] : null;
			}

			var command = Argument("-c");
			var device = Argument("-d") ?? "";
			Console.Error.WriteLine($"binnergize: {command} {device}");

			var filePath = FindDeviceFile(device);
			if (filePath == null)
				return UnrecognizedDevice;
			var lines = File.ReadAllLines(filePath);
			string Value(string key) => lines.Select(l => l.Split(new[] { ':' }, 2))
				.Where(p => p.Length == 2 && p[0].Trim() == key)
				.Select(p => p[1].Trim())
				.LastOrDefault();
			void Print(params string[] keys)
			{
				foreach (var key in keys.Where(k => Value(k) != null))
					Console.WriteLine($"{key}: {Value(key)}");
			}
			var readOnly = string.Equals(Value("Read Only"), "true", StringComparison.OrdinalIgnoreCase);

			switch (command)
			{
				case "info":
					Print("Drive Identifier", "Card Type", "Card Generation", "Media Type", "Firmware Version");
					return Success;
				case "health":
					Print("Health");
					return Success;
				case "sanitize":
					if (readOnly)
						return DeviceWriteProtect;
					Print("Health");
					return Success;
				case "ffu":
					if (readOnly)
						return DeviceWriteProtect;
					if (!File.Exists(Argument("-p") ?? ""))
						return Failure;
					File.WriteAllLines(filePath, lines.Where(l => !l.StartsWith("Firmware Version:"))
						.Concat(new[] { $"Firmware Version: {Argument("-f")}" }));
					return Success;
				case "eject":
					return Success;
				default:
					return Failure;
			}
		}

		/// <summary>
		/// \\.\PhysicalDriveN names the file PhysicalDriveN.txt; \\.\E: the file whose Mount Point
		/// is E:\.
		/// </summary>
		private static string FindDeviceFile(string device)
		{
			var folderPath = Path.Combine(AppContext.BaseDirectory, "Devices");
			var name = device.TrimStart('\\', '.');
			if (!Directory.Exists(folderPath))
				return null;
			if (name.StartsWith("PhysicalDrive"))
			{
				var filePath = Path.Combine(folderPath, name + ".txt");
				return File.Exists(filePath) ? filePath : null;
			}
			return Directory.GetFiles(folderPath, "PhysicalDrive*.txt")
				.FirstOrDefault(f => File.ReadAllLines(f).Any(l => l.Replace(" ", "") == $@"MountPoint:{name}\"));
		}
	}
}
