/*
 * Tests ExternalTool.GetInfo against simulated device files. Each test writes a PhysicalDriveN.txt
 * of "Key: value" lines into a Devices folder beside the test binaries, starts a StorageProvider
 * to enumerate the disks, and then checks the returned info or the ToolException. A TraceRecorder
 * collects trace output, so a test can tell from an "Executing" line whether the tool actually
 * ran. Every test shares that folder and the global Trace.Listeners, and parallel test runs are
 * turned off for the whole assembly.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using IXDEFEN.Storage;
using MainApp.Library;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MainApp.Tests
{
	/// <summary>
	/// Runs the device tool stand-in over simulated device files in the test's own folder.
	/// </summary>
	public class ExternalToolTests : IDisposable
	{
		private readonly string _devicesPath = Path.Combine(AppContext.BaseDirectory, "Devices");
		private readonly TraceRecorder _trace = new TraceRecorder();

		/// <summary>
		/// xUnit builds a new instance for each test, so every test starts with an empty Devices
		/// folder, even if an earlier run left files behind.
		/// </summary>
		public ExternalToolTests()
		{
			if (Directory.Exists(_devicesPath))
				Directory.Delete(_devicesPath, true);
			Directory.CreateDirectory(_devicesPath);
		}

		/// <summary>
		/// The recorder is unhooked first, so later output is no longer collected, and then the
		/// whole folder is removed.
		/// </summary>
		public void Dispose()
		{
			_trace.Dispose();
			Directory.Delete(_devicesPath, true);
		}

		/// <summary>
		/// Writes the device file and then starts a fresh provider so the new file is enumerated.
		/// Single throws unless exactly one disk has the given number.
		/// </summary>
		private IDisk ReadDisk(int number, params string[] lines)
		{
			File.WriteAllLines(Path.Combine(_devicesPath, $"PhysicalDrive{number}.txt"), lines);
			var storageProvider = new StorageProvider();
			storageProvider.Start();
			return storageProvider.Disks.Single(d => d.DeviceNumber == number);
		}

		[Fact]
		public void GetInfoReadsTheCardFromTheTool()
		{
			var disk = ReadDisk(3, "Friendly Name: Reader", "Drive Identifier: card-sd-64g", "Card Type: SD",
				"Card Generation: III", "Media Type: NAND", "Firmware Version: 1.0", "Health: 90");

			var info = ExternalTool.GetInfo(disk);

			Assert.Equal("card-sd-64g", info.DriveIdentifier);
			Assert.Equal("SD", info.CardType);
			Assert.Equal("III", info.CardGeneration);
			Assert.Equal("NAND", info.MediaType);
			Assert.Equal("1.0", info.FirmwareVersion);
		}

		[Fact]
		public void GetInfoRefusesAnOfflineDiskWithoutRunningTheTool()
		{
			// "Online: false" makes GetInfo refuse the disk before anything is executed, so no
			// Executing line is traced. The exit code is still UnrecognizedDevice.
			var disk = ReadDisk(4, "Online: false", "Drive Identifier: card-sd-64g");

			var exception = Assert.Throws<ToolException>(() => ExternalTool.GetInfo(disk));

			Assert.Equal(ToolExitCode.UnrecognizedDevice, exception.ExitCode);
			Assert.DoesNotContain(_trace.Lines, line => line.Contains("Executing"));
		}

		[Fact]
		public void GetInfoThrowsTheToolsExitCodeForADiskItDoesNotKnow()
		{
			var disk = ReadDisk(5, "Drive Identifier: card-sd-64g");
			// The disk is enumerated first and its file is deleted afterwards. GetInfo therefore
			// gets a known disk, but the tool finds no device and reports UnrecognizedDevice.
			File.Delete(Path.Combine(_devicesPath, "PhysicalDrive5.txt"));

			var exception = Assert.Throws<ToolException>(() => ExternalTool.GetInfo(disk));

			Assert.Equal(ToolExitCode.UnrecognizedDevice, exception.ExitCode);
			Assert.Contains(_trace.Lines, line => line.Contains("Executing"));
		}

		[Fact]
		public void ToolExceptionMessagesFollowTheExitCode()
		{
			// Each message ends with the exit code in hexadecimal in parentheses: 6 gives "(6)"
			// and 26 gives "(1a)". A "Locking Process" detail selects the format resource, and
			// code 26 gets the Failure text.
			Assert.Equal(string.Format(Properties.Resources.ToolExitCode_DeviceInUseByFormat, "backup.exe") + " (6)",
				new ToolException(ToolExitCode.DeviceInUse, new Dictionary<string, string> { ["Locking Process"] = "backup.exe" }).Message);
			Assert.Equal(Properties.Resources.ToolExitCode_DeviceInUse + " (6)", new ToolException(ToolExitCode.DeviceInUse).Message);
			Assert.Equal(Properties.Resources.ToolExitCode_Failure + " (1a)", new ToolException((ToolExitCode)26).Message);
		}
	}

	/// <summary>
	/// Keeps the trace lines written while it is listening.
	/// </summary>
	internal class TraceRecorder : TraceListener
	{
		/// <summary>
		/// Adds are made under a lock so that trace writes from several threads cannot corrupt the
		/// list.
		/// </summary>
		public readonly List<string> Lines = new List<string>();

		/// <summary>
		/// Recording starts as soon as the object exists, and Dispose removes the listener again.
		/// </summary>
		public TraceRecorder()
		{
			Trace.Listeners.Add(this);
		}

		public override void Write(string message)
		{
			lock (Lines) Lines.Add(message);
		}

		/// <summary>
		/// Each WriteLine call becomes one entry of its own, with no newline added.
		/// </summary>
		public override void WriteLine(string message) => Write(message);

		protected override void Dispose(bool disposing)
		{
			Trace.Listeners.Remove(this);
			base.Dispose(disposing);
		}
	}
}
