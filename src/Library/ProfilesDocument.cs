/*
 * Reads device profiles and firmware packages from a zip archive described by its Profiles.xml.
 * The constructor opens the archive read-only, then loads and checks the XML, and disposes the
 * archive if either step fails. Afterwards the XDocument stays in memory and the archive stays
 * open, so OpenStream can hand out entry streams. Queries lock _syncRoot, and the same object is
 * passed to each ConcurrentStream that wraps an entry.
 */
using MainApp.Properties;
using IXDEFEN.Core;
using IXDEFEN.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO.Compression;
using System.IO;

namespace MainApp.Library
{
	internal class ProfilesDocument : Disposable
	{
		private readonly ZipArchive _archive;
		private readonly XDocument _document;
		private readonly object _syncRoot = new object();

		public ProfilesDocument(string archiveFilePath)
		{
			_archive = OpenArchive(archiveFilePath);
			try
			{
				_document = OpenDocument();
				VerifyDocument();
			}
			catch
			{
				_archive.Dispose();
				throw;
			}
		}

		/// <summary>
		/// Each FirmwareUpdate's To version must match the DisplayVersion of exactly one
		/// FirmwarePackage. With no match the exception below is thrown; with more than one,
		/// SingleOrDefault throws InvalidOperationException.
		/// </summary>
		private void VerifyDocument()
		{
			var firmwareUpdates = _document.Root.Element("Devices")
				.Elements("Device")
				.Elements("FirmwareUpdates")
				.Elements("FirmwareUpdate");

			foreach (var firmwareUpdate in firmwareUpdates)
			{
				var toVersion = firmwareUpdate.Attribute("To").Value;
				var target = _document.Root.Element("FirmwarePackages")
					.Elements("FirmwarePackage")
					.Where(e => e.Attribute("DisplayVersion").Value == toVersion)
					.SingleOrDefault();
				if (target == null)
				{
					throw new Exception($"FirmwareUpdate element references non-existent To version '{toVersion}'.");
				}
			}
		}

		public Stream OpenStream(string path)
		{
			// Zip entries are looked up with backslashes, so "fw/a.bin" is requested as
			// "fw\a.bin".
			path = path.Replace('/', '\\');
			return new ConcurrentStream(_archive.GetEntry(path).Open(), _syncRoot);
		}

		private XDocument OpenDocument()
		{
			using (var stream = OpenStream("Profiles.xml"))
			{
				return XDocument.Load(stream);
			}
		}

		/// <summary>
		/// If the zip cannot be read, the file stream is closed here. Otherwise the archive owns
		/// the stream and closes it on dispose, because leaveOpen is false.
		/// </summary>
		private ZipArchive OpenArchive(string archiveFilePath)
		{
			var stream = new FileStream(archiveFilePath, FileMode.Open, FileAccess.Read);
			try
			{
				return new ZipArchive(stream, ZipArchiveMode.Read, false);
			}
			catch
			{
				stream.Dispose();
				throw;
			}
		}

		protected override void Dispose(bool disposing)
		{
			_archive?.Dispose();
		}

		/// <summary>
		/// Takes the first Device whose ID matches; VolumeLabel is optional and becomes null when
		/// absent.
		/// </summary>
		public DeviceProfile GetDeviceProfile(string id)
		{
			lock (_syncRoot)
			{
				var target = _document.Root.Element("Devices")
					.Elements("Device")
					.Where(e => e.Attribute("ID").Value == id)
					.FirstOrDefault();

				var name = target.Element("Name").LocalizedElement("String").Value;
				var volumeLabel = target.Element("VolumeLabel")?.LocalizedElement("String").Value;

				return new DeviceProfile(this, id, name, volumeLabel);
			}
		}

		public IEnumerable<FirmwarePackage> GetFirmwareUpdates(
			DeviceProfile deviceProfile,
			string currentVersion)
		{
			var deviceID = deviceProfile.ID;
			lock (_syncRoot)
			{
				// Single throws unless exactly one Device has this ID.
				var target = _document.Root.Element("Devices")
					.Elements("Device")
					.Where(e => e.Attribute("ID").Value == deviceID)
					.Single();

				var firmwareIDs = new List<string>();

				// Follows the upgrade chain in one pass in document order. From 1.0 with updates
				// 1.0 to 1.1 and 1.1 to 1.2 listed in that order, the result is 1.1 then 1.2. If
				// 1.1 to 1.2 were listed first, it would be skipped, since 1.1 had not yet been
				// reached.
				var lastVersion = currentVersion;
				// A device with no FirmwareUpdates element yields an empty list.
				var firmwareUpdates = target.Element("FirmwareUpdates")?.Elements("FirmwareUpdate").ToArray() ?? new XElement[0];
				foreach (var firmwareUpdate in firmwareUpdates)
				{
					if (firmwareUpdate.Attribute("From").Value == lastVersion)
					{
						var newVersion = firmwareUpdate.Attribute("To").Value;
						firmwareIDs.Add(newVersion);
						lastVersion = newVersion;
					}
				}

				var firmwareUpdatePackages = new List<FirmwarePackage>();
				foreach (var firmwareID in firmwareIDs)
				{
					var element = _document.Root.Element("FirmwarePackages")
						.Elements("FirmwarePackage")
						.Where(e => firmwareID == e.Attribute("DisplayVersion")?.Value)
						.SingleOrDefault();

					// A version with no matching package is dropped without error.
					if (element != null)
					{
						// A missing or unparsable flag counts as false.
						bool.TryParse(element.Attribute("IsDestructive")?.Value, out var isDestructive);
						bool.TryParse(element.Attribute("ForceSanitize")?.Value, out var forceSanitize);
						firmwareUpdatePackages.Add(
							new FirmwarePackage(
								element.Attribute("DisplayVersion").Value,
								element.Attribute("FunctionalVersion").Value,
								element.Attribute("FileName").Value,
								element.Attribute("HeaderFileName")?.Value,
								isDestructive,
								forceSanitize));
					}
				}
				return firmwareUpdatePackages;
			}
		}
	}
}
