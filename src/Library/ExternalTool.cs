/*
 * Runs the bundled command-line device tool for firmware update, sanitize, health, eject and info,
 * and turns its output into result objects. Each public operation builds an argument string that
 * names the target device, mostly as \\.\PhysicalDriveN, and passes it to Execute. Execute starts
 * the tool hidden, logs its output, and collects its "key: value" lines into a dictionary. One
 * process-wide lock serializes the runs, so only one tool instance works at a time. Exit code zero
 * returns the collected values; any other code throws a ToolException built from the code and
 * those values.
 */
using MainApp.Library;
using MainApp.Models;
using IXDEFEN.Storage;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows;

namespace MainApp.Library
{
	/// <summary>
	/// Sanitize result; Health is null when the tool printed no Health line.
	/// </summary>
	public class ToolSanitizeResult
	{
		public ToolSanitizeResult(int? health)
		{
			this.Health = health;
		}

		public int? Health { get; }
	}

	/// <summary>
	/// Health check result; CheckHealth throws instead of building one when the Health line is
	/// missing.
	/// </summary>
	public class ToolHealthResult
	{
		public ToolHealthResult(int health)
		{
			Health = health;
		}

		public int Health { get; }
	}

	internal class ToolInfoResult
	{
		public ToolInfoResult(string driveIdentifier, string cardType, string cardGeneration, string mediaType, string firmwareVersion)
		{
			DriveIdentifier = driveIdentifier;
			CardType = cardType;
			CardGeneration = cardGeneration;
			MediaType = mediaType;
			FirmwareVersion = firmwareVersion;
		}

		public string DriveIdentifier { get; }
		public string CardType { get; }
		public string CardGeneration { get; }
		public string MediaType { get; }
		public string FirmwareVersion { get; }
	}

	/// <summary>
	/// Carries a non-zero tool exit code together with the tool's parsed output. Its localized
	/// message is picked from the exit code.
	/// </summary>
	public class ToolException : Exception
	{
		public ToolException(ToolExitCode exitCode, Dictionary<string, string> properties = null) : base(GetMessageFromExitCode(exitCode, properties))
		{
			ExitCode = exitCode;
			Properties = properties;
		}

		private static string GetMessageFromExitCode(ToolExitCode exitCode, Dictionary<string, string> properties)
		{
			switch (exitCode)
			{
				case ToolExitCode.Success:
					return null;
				case ToolExitCode.UnrecognizedDeviceReader:
					return MainApp.Properties.Resources.ToolExitCode_NonIXDEFENDeviceReader;
				case ToolExitCode.UnrecognizedDevice:
					return MainApp.Properties.Resources.ToolExitCode_NonIXDEFENDevice;
				case ToolExitCode.ReaderWriteProtect:
					return MainApp.Properties.Resources.ToolExitCode_ReaderWriteProtect;
				case ToolExitCode.DeviceWriteProtect:
					return MainApp.Properties.Resources.ToolExitCode_DeviceWriteProtect;
				case ToolExitCode.DeviceInUse:
					// The message names the locking process when the tool reported one. A missing
					// or empty value, or null properties, falls back to the generic in-use text.
					string lockingProcess = null;
					properties?.TryGetValue("Locking Process", out lockingProcess);
					if (!string.IsNullOrEmpty(lockingProcess))
					{
						return string.Format(MainApp.Properties.Resources.ToolExitCode_DeviceInUseByFormat, lockingProcess);
					}

					return MainApp.Properties.Resources.ToolExitCode_DeviceInUse;
				// Any exit code without its own case gets the generic failure text.
				default:
					return MainApp.Properties.Resources.ToolExitCode_Failure;
			}
		}

		public ToolExitCode ExitCode { get; }

		public Dictionary<string, string> Properties { get; }

		public override string Message
		{
			get
			{
				// Appends the raw exit code in hex, so exit code 26 with text T reads "T (1a)".
				return $"{base.Message} ({(int)ExitCode:x})";
			}
		}

	}

	public class ToolResult
	{
		public ToolResult(Dictionary<string, string> properties)
		{
			Properties = properties;
		}

		public Dictionary<string, string> Properties { get; }
	}

	internal static class ExternalTool
	{
		private const string _toolFileName = "binnergize-win-x86-64.exe";
		/// <summary>
		/// This counter is shared across threads. Each Execute takes the next value through
		/// Interlocked, so parallel runs get distinct IDs in the log.
		/// </summary>
		private static int _toolInstanceID = 0;

		private static readonly TimeSpan _minimumCommandDuration = TimeSpan.FromSeconds(3);

		/// <summary>
		/// Guards SingletonExecution. Execute runs the tool inside it, so tool runs never overlap.
		/// </summary>
		private static readonly object _executionLock = new object();
		/// <summary>
		/// When true, UpdateFirmware sleeps one second instead of running the tool, and GetInfo
		/// lowers the last character of the reported firmware version.
		/// </summary>
		private static bool _shouldSimulateFirmwareUpdate;

		static ExternalTool()
		{
			// Both tool paths are resolved in the folder of the executing assembly, not the
			// current directory.
			var directory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			ToolPath = Path.Combine(directory, _toolFileName);
			SDToolPath = Path.Combine(directory, "format_sd.exe");
		}
		public static string ToolPath { get; }

		public static string SDToolPath { get; }

		public static void UpdateFirmware(DeviceModel device, string newVersion, string filePath, string headerFilePath)
		{
			Trace.WriteLine($"Updating firmware. Name: {device.Disk.DiskInterface.FriendlyName}; disk number: {device.Disk.DeviceNumber}; size: {device.Disk.Size}.");

			var arguments = $"-c ffu -f \"{newVersion}\" -p \"{filePath}\"";
			// SD profiles are addressed through their first mount point, so E:\ becomes -d \\.\E:.
			// Other devices use the disk number, as in \\.\PhysicalDrive2. With no volume or mount
			// point, the update throws before the tool runs.
			if (device.Profile.ID.Contains("-sd-"))
			{
				var mountPoint = device.Disk.RelatedVolumes.FirstOrDefault()?.MountPoints.FirstOrDefault();
				if (mountPoint is null)
				{
					Trace.WriteLine("No mount point.");
					throw new InvalidOperationException();
				}
				arguments += $@" -d \\.\{mountPoint.TrimEnd('\\')}";
			}
			else
			{
				arguments += $@" -d \\.\PhysicalDrive{device.Disk.DeviceNumber}";
			}
			// The header file argument is added only when the package names one.
			if (headerFilePath != null)
			{
				arguments += $@" -b ""{headerFilePath}""";
			}


			if (_shouldSimulateFirmwareUpdate)
			{
				Thread.Sleep(TimeSpan.FromSeconds(1));
			}
			else
			{
				Execute(arguments);
			}
		}

		public static ToolSanitizeResult Sanitize(DeviceModel device)
		{
			Trace.WriteLine($"Sanitizing. Disk number: {device.Disk.DeviceNumber}; size: {device.Disk.Size}.");

			var arguments = $@"-c sanitize -d \\.\PhysicalDrive{device.Disk.DeviceNumber}";
			// SD cards also get the path of the separate SD format tool.
			if (device.Profile.ID.Contains("-sd-"))
			{
				arguments += $@" -s ""{SDToolPath}""";
			}
			// The registry value is in seconds with a default of 0. A value of 5 makes Execute
			// wait 5 seconds while still holding the lock, which holds back any other tool run.
			var duration = TimeSpan.FromSeconds(RegistrySettings.GetValue("DelayAfterSanitize", 0));
			var result = Execute(arguments, duration);
			// A fixed pause after the lock is released, on top of the registry delay.
			Thread.Sleep(_minimumCommandDuration);

			string value;
			int? health = null;
			if (result.Properties.TryGetValue("Health", out value))
			{
				// int.Parse throws FormatException if the reported Health is not an integer.
				health = int.Parse(value);
			}
			return new ToolSanitizeResult(health);
		}

		public static ToolHealthResult CheckHealth(DeviceModel device)
		{
			Trace.WriteLine($"Checking health. Name: {device.Disk.DiskInterface.FriendlyName}; disk number: {device.Disk.DeviceNumber}; size: {device.Disk.Size}.");

			var result = Execute($@"-c health -d \\.\PhysicalDrive{device.Disk.DeviceNumber}");
			// The indexer throws KeyNotFoundException when the tool printed no Health line.
			return new ToolHealthResult(Convert.ToInt32(result.Properties["Health"]));
		}

		public static ToolResult Eject(DeviceModel device)
		{
			Trace.WriteLine($"Ejecting disk. Name: {device.Disk.DiskInterface.FriendlyName}; disk number: {device.Disk.DeviceNumber}; size: {device.Disk.Size}.");

			return Execute($@"-c eject -d \\.\PhysicalDrive{device.Disk.DeviceNumber}");
		}

		public static ToolInfoResult GetInfo(IDisk disk)
		{
			// An offline disk fails as an unrecognized device without starting the tool.
			if (!disk.IsOnline)
			{
				throw new ToolException(ToolExitCode.UnrecognizedDevice);
			}
			Trace.WriteLine($"Evaluating disk. Name: {disk.DiskInterface?.FriendlyName}; disk number: {disk.DeviceNumber}; size: {disk.Size}.");
			var result = Execute($@"-c info -d \\.\PhysicalDrive{disk.DeviceNumber}");
			// Drive Identifier is required, and its indexer throws if the tool left it out. The
			// four values read with TryGetValue are null when absent.
			var driveIdentifier = result.Properties["Drive Identifier"];
			result.Properties.TryGetValue("Card Type", out string cardType);
			result.Properties.TryGetValue("Card Generation", out string cardGeneration);
			result.Properties.TryGetValue("Media Type", out string mediaType);
			result.Properties.TryGetValue("Firmware Version", out string firmwareVersion);

			if (_shouldSimulateFirmwareUpdate)
			{
				// Decrements the last character, so "1.05" is reported as "1.04".
				var lastChar = firmwareVersion[firmwareVersion.Length - 1];
				firmwareVersion = firmwareVersion.Substring(0, firmwareVersion.Length - 1);
				firmwareVersion += ((char)(lastChar - 1)).ToString();
			}

			return new ToolInfoResult(driveIdentifier, cardType, cardGeneration, mediaType, firmwareVersion);
		}

		/// <summary>
		/// Runs the action under the same lock as every tool run. It blocks until any current run,
		/// including its post-run delay, has finished.
		/// </summary>
		public static void SingletonExecution(Action action)
		{
			lock (_executionLock)
			{
				action();
			}
		}

		private static ToolResult Execute(string arguments, TimeSpan? delayAfterExecution = null)
		{
			// The instance ID appears in hex in the log category; run 10 is logged as the tool
			// file name followed by ":000a".
			int instanceID = Interlocked.Increment(ref _toolInstanceID);
			var category = $"{_toolFileName}:{instanceID:x4}";
			Trace.WriteLine("Executing binnergize. Args: " + arguments, category);

			var outputValues = new Dictionary<string, string>();
			using Process process = new Process()
			{
				EnableRaisingEvents = true,
				StartInfo =
				{
					FileName = ToolPath,
					Arguments = arguments,
					UseShellExecute = false,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					WindowStyle = ProcessWindowStyle.Hidden,
					CreateNoWindow = true
				}
			};

			// Standard error is only logged, never parsed. The first space-separated word is
			// dropped, so "E12 card busy" is logged as "card busy", while a line with no space is
			// kept whole. Exceptions from logging are swallowed.
			process.ErrorDataReceived += (s, e) =>
			{
				if (!string.IsNullOrEmpty(e.Data))
				{
					try
					{
						var trimmed = e.Data.Split(new[] { ' ' }, 2).LastOrDefault();
						Trace.WriteLine($"({instanceID:8}) {trimmed}", category);
					}
					catch { }
				}
			};

			process.OutputDataReceived += (s, e) =>
			{
				if (!string.IsNullOrEmpty(e.Data))
				{
					Trace.WriteLine($"({instanceID:8}) {e.Data}", Path.GetFileNameWithoutExtension(category));
					// Only "key: value" lines are kept; a line with no colon, or with nothing after
					// it, is skipped, and a repeated key keeps its last value.
					var parts = e.Data.Split(new[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);
					// For example, "Health: 95" stores Health = 95, and "Time: 12:30" keeps
					// "12:30" because only the first colon splits.
					if (parts.Length < 2)
						return;
					var key = parts[0].Trim();
					var value = parts[1].Trim();
					outputValues[key] = value;
				}
			};

			// Start, both asynchronous reads and WaitForExit all run under the lock. The
			// parameterless WaitForExit also waits for the redirected output to drain, so
			// outputValues is complete once it returns.
			SingletonExecution(() =>
			{
				Trace.WriteLine($"ExternalTool: Acquired look for  {instanceID}");
				process.Start();
				process.BeginOutputReadLine();
				process.BeginErrorReadLine();
				process.WaitForExit();
				Trace.WriteLine($"Exit code: {process.ExitCode}", category);

				Trace.WriteLine($"ExternalTool: Releasing look for  {instanceID}");
				// The optional delay is taken before the lock is released, so no queued run can
				// start during it.
				if (delayAfterExecution != null)
				{
					Trace.WriteLine($"ExternalTool: Delaying for  {delayAfterExecution.Value}");
					Thread.Sleep(delayAfterExecution.Value);
				}
			});

			if (process.ExitCode == 0)
			{
				return new ToolResult(outputValues);
			}
			// Non-zero codes are cast to ToolExitCode whether or not they have a named value, and
			// the collected output travels with the exception.
			throw new ToolException((ToolExitCode)process.ExitCode, outputValues);
		}
	}
}
