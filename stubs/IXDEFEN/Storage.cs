// Stand-in for the maker's IXDEFEN.Storage library. The disks of the machine are simulated: one file
// Devices\PhysicalDrive<N>.txt in the program's folder per disk, of "Key: Value" lines. An eject
// writes "Online: false" into the disk's file and reads the folder again, as Windows takes an
// ejected disk offline.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using IXDEFEN.Devices;

namespace IXDEFEN.Storage
{
	public enum MediaType
	{
		Unknown,
		RemovableMedia,
		FixedMedia
	}

	public interface IDiskInterface
	{
		string FriendlyName { get; }
		string InstanceID { get; }
		string FilePath { get; }
		IDevice Device { get; }
	}

	public interface IVolume
	{
		string FriendlyName { get; }
		IEnumerable<string> MountPoints { get; }
	}

	public interface IPartition
	{
	}

	public interface IGptPartition : IPartition
	{
		Guid PartitionType { get; }
	}

	public static class GptPartitionTypes
	{
		public static readonly Guid AppleAPFSContainer = new Guid("7C3457EF-0000-11AA-AA11-00306543ECAC");
		public static readonly Guid AppleHFS = new Guid("48465300-0000-11AA-AA11-00306543ECAC");
	}

	public interface IDisk
	{
		int DeviceNumber { get; }
		long Size { get; }
		bool IsOnline { get; }
		bool IsCurrentlyReadOnly { get; }
		MediaType MediaType { get; }
		IDiskInterface DiskInterface { get; }
		IEnumerable<IVolume> RelatedVolumes { get; }
		IEnumerable<IPartition> Partitions { get; }
		Task EjectRemovableMediaAsync();
	}

	public class DiskEventArgs : EventArgs
	{
		public DiskEventArgs(IDisk disk)
		{
			Disk = disk;
		}

		public IDisk Disk { get; }
	}

	public class VolumeEventArgs : EventArgs
	{
		public IVolume Volume { get; set; }
	}

	public class PartitionEventArgs : EventArgs
	{
		public IPartition Partition { get; set; }
	}

	public interface IStorageProvider
	{
		event EventHandler<DiskEventArgs> DiskArrived;
		event EventHandler<DiskEventArgs> DiskDeparted;
		event EventHandler<DiskEventArgs> DiskModified;
		event EventHandler<DiskEventArgs> DiskRelatedVolumesChanged;
		event EventHandler<VolumeEventArgs> VolumeArrived;
		event EventHandler<VolumeEventArgs> VolumeDeparted;
		event EventHandler<VolumeEventArgs> VolumeModified;
		event EventHandler<VolumeEventArgs> VolumeFileSystemModified;
		event EventHandler<VolumeEventArgs> VolumeMountPointsChanged;
		event EventHandler<VolumeEventArgs> VolumeRelatedDisksChanged;
		event EventHandler<PartitionEventArgs> PartitionArrived;
		event EventHandler<PartitionEventArgs> PartitionDeparted;
		event EventHandler<PartitionEventArgs> PartitionModified;
		event EventHandler AvailableDriveLettersChanged;

		IEnumerable<IDisk> Disks { get; }

		void Start();

		Task RefreshAsync();
	}

	public class StorageProvider : IStorageProvider
	{
		private readonly string _folderPath = Path.Combine(AppContext.BaseDirectory, "Devices");
		private readonly Dictionary<string, Disk> _disks = new Dictionary<string, Disk>();
		private readonly object _syncRoot = new object();

		public event EventHandler<DiskEventArgs> DiskArrived;
		public event EventHandler<DiskEventArgs> DiskDeparted;
		public event EventHandler<DiskEventArgs> DiskModified;
		public event EventHandler<DiskEventArgs> DiskRelatedVolumesChanged;
		public event EventHandler<VolumeEventArgs> VolumeArrived;
		public event EventHandler<VolumeEventArgs> VolumeDeparted;
		public event EventHandler<VolumeEventArgs> VolumeModified;
		public event EventHandler<VolumeEventArgs> VolumeFileSystemModified;
		public event EventHandler<VolumeEventArgs> VolumeMountPointsChanged;
		public event EventHandler<VolumeEventArgs> VolumeRelatedDisksChanged;
		public event EventHandler<PartitionEventArgs> PartitionArrived;
		public event EventHandler<PartitionEventArgs> PartitionDeparted;
		public event EventHandler<PartitionEventArgs> PartitionModified;
		public event EventHandler AvailableDriveLettersChanged;

		public IEnumerable<IDisk> Disks
		{
			get { lock (_syncRoot) return _disks.Values.ToArray(); }
		}

		public void Start() => Read();

		public Task RefreshAsync() => Task.Run(() => Read());

		/// <summary>
		/// Reads the folder and raises an event for each disk that arrived, departed or changed
		/// since the last reading; a disk keeps its object for as long as its file exists.
		/// </summary>
		private void Read()
		{
			var arrived = new List<Disk>();
			var modified = new List<Disk>();
			var departed = new List<Disk>();
			lock (_syncRoot)
			{
				var files = Directory.Exists(_folderPath) ? Directory.GetFiles(_folderPath, "PhysicalDrive*.txt") : new string[0];
				foreach (var file in files)
				{
					var text = File.ReadAllText(file);
					if (!_disks.TryGetValue(file, out var disk))
					{
						_disks[file] = disk = new Disk(file, Read);
						disk.Update(text);
						arrived.Add(disk);
					}
					else if (disk.Update(text))
					{
						modified.Add(disk);
					}
				}
				foreach (var file in _disks.Keys.Except(files).ToArray())
				{
					departed.Add(_disks[file]);
					_disks.Remove(file);
				}
			}
			arrived.ForEach(d => DiskArrived?.Invoke(this, new DiskEventArgs(d)));
			departed.ForEach(d => DiskDeparted?.Invoke(this, new DiskEventArgs(d)));
			modified.ForEach(d => DiskModified?.Invoke(this, new DiskEventArgs(d)));
		}

		private class Disk : IDisk, IDiskInterface, IDevice
		{
			private readonly Action _readFolder;
			private string _text;
			private Dictionary<string, string> _values = new Dictionary<string, string>();

			public Disk(string filePath, Action readFolder)
			{
				FilePath = filePath;
				InstanceID = Path.GetFileNameWithoutExtension(filePath);
				DeviceNumber = int.Parse(InstanceID.Substring("PhysicalDrive".Length));
				Parent = new Reader(InstanceID + "\\Reader", TakeOffline);
				_readFolder = readFolder;
			}

			/// <summary>
			/// Takes the file's new text; false when it has not changed.
			/// </summary>
			public bool Update(string text)
			{
				if (text == _text)
					return false;
				_text = text;
				_values = text.Split('\n')
					.Select(line => line.Split(new[] { ':' }, 2))
					.Where(parts => parts.Length == 2)
					.GroupBy(parts => parts[0].Trim())
					.ToDictionary(g => g.Key, g => g.Last()[1].Trim());
				return true;
			}

			private string Value(string key) => _values.TryGetValue(key, out var value) ? value : null;

			private bool Flag(string key) => string.Equals(Value(key), "true", StringComparison.OrdinalIgnoreCase);

			public int DeviceNumber { get; }
			public long Size => long.TryParse(Value("Size"), out var size) ? size : 0;
			public bool IsOnline => !string.Equals(Value("Online"), "false", StringComparison.OrdinalIgnoreCase);
			public bool IsCurrentlyReadOnly => Flag("Read Only");
			public MediaType MediaType => Flag("Removable") ? MediaType.RemovableMedia : MediaType.FixedMedia;
			public IDiskInterface DiskInterface => this;
			public string FriendlyName => Value("Friendly Name");
			public string InstanceID { get; }
			public string FilePath { get; }
			public IDevice Device => this;
			public IDevice Parent { get; }

			public IEnumerable<IVolume> RelatedVolumes => Value("Mount Point") is string mountPoint
				? new IVolume[] { new Volume(Value("Volume Name"), mountPoint) }
				: new IVolume[0];

			public IEnumerable<IPartition> Partitions => Guid.TryParse(Value("Partition Type"), out var type)
				? new IPartition[] { new GptPartition(type) }
				: new IPartition[0];

			public Task EjectRemovableMediaAsync()
			{
				Trace.WriteLine($"Eject removable media {InstanceID}");
				TakeOffline();
				return Task.CompletedTask;
			}

			/// <summary>
			/// Writes "Online: false" in place of the file's Online line, then reads the folder
			/// again, which raises DiskModified for this disk.
			/// </summary>
			private void TakeOffline()
			{
				var lines = File.ReadAllLines(FilePath).Where(line => line.Split(':')[0].Trim() != "Online");
				File.WriteAllLines(FilePath, lines.Concat(new[] { "Online: false" }));
				_readFolder();
			}
		}

		private class Volume : IVolume
		{
			public Volume(string friendlyName, string mountPoint)
			{
				FriendlyName = friendlyName;
				MountPoints = new[] { mountPoint };
			}

			public string FriendlyName { get; }
			public IEnumerable<string> MountPoints { get; }

			public override bool Equals(object obj) => obj is Volume other && other.MountPoints.SequenceEqual(MountPoints);

			public override int GetHashCode() => MountPoints.First().GetHashCode();
		}

		private class GptPartition : IGptPartition
		{
			public GptPartition(Guid partitionType)
			{
				PartitionType = partitionType;
			}

			public Guid PartitionType { get; }
		}
	}
}
