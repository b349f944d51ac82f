/*
 * Tests ProfilesDocument and FirmwareExtractor against zip files built on the fly.
 * CreateProfilesZip writes a Profiles.xml with one firmware update, from 1.0 to a chosen version,
 * while the only package is 2.0, so any other target leaves the document invalid. Every other
 * entry uses a backslash name and holds its own name as text. That lets a test identify by content
 * exactly which entry was read or extracted.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using MainApp.Library;
using Xunit;

namespace MainApp.Tests
{
	public class ProfilesDocumentTests
	{
		/// <summary>
		/// string.Format fills {0} with the update's target version. The XML must hold no other
		/// braces, or Format would reject it.
		/// </summary>
		private const string ProfilesXml = @"<Profiles>
  <Devices>
    <Device ID=""card-sd-64g"">
      <Name><String Culture=""en-US"">Card</String></Name>
      <FirmwareUpdates><FirmwareUpdate From=""1.0"" To=""{0}"" /></FirmwareUpdates>
    </Device>
  </Devices>
  <FirmwarePackages>
    <FirmwarePackage DisplayVersion=""2.0"" FunctionalVersion=""2.0"" FileName=""Firmware\2.0.bin"" HeaderFileName=""Firmware\2.0.hdr"" />
  </FirmwarePackages>
</Profiles>";

		/// <summary>
		/// Writes a profiles zip with backslash entry names, as the build does; each other entry
		/// holds its own name as its content.
		/// </summary>
		internal static string CreateProfilesZip(string toVersion, params string[] otherEntries)
		{
			// A GUID file name keeps every zip separate in the temp folder.
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
			using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
			{
				// Profiles.xml is always the first entry, followed by the extra entries in the
				// order given.
				foreach (var entry in new[] { "Profiles.xml" }.Concat(otherEntries))
				{
					using (var stream = archive.CreateEntry(entry).Open())
					{
						var content = Encoding.UTF8.GetBytes(entry == "Profiles.xml" ? string.Format(ProfilesXml, toVersion) : entry);
						stream.Write(content, 0, content.Length);
					}
				}
			}
			return path;
		}

		[Fact]
		public void RefusesAnUpdateToAMissingPackageAndOpensAWholeDocument()
		{
			// The target 3.0 has no matching package, so construction throws an Exception whose
			// message quotes the missing version.
			var exception = Assert.Throws<Exception>(() => new ProfilesDocument(CreateProfilesZip("3.0")));
			Assert.Contains("'3.0'", exception.Message);

			using (var document = new ProfilesDocument(CreateProfilesZip("2.0")))
			{
				Assert.NotNull(document);
			}
		}

		[Fact]
		public void OpenStreamFindsABackslashEntryGivenForwardSlashes()
		{
			using (var document = new ProfilesDocument(CreateProfilesZip("2.0", @"Images\card-sd-64g.png")))
			using (var reader = new StreamReader(document.OpenStream("Images/card-sd-64g.png")))
			{
				Assert.Equal(@"Images\card-sd-64g.png", reader.ReadToEnd());
			}
		}

		[Fact]
		public void FirmwareExtractorWritesThePackageAndRemovesItsFolder()
		{
			var package = new FirmwarePackage("2.0", "2.0", @"Firmware\2.0.bin", @"Firmware\2.0.hdr", false, false);
			using (var document = new ProfilesDocument(CreateProfilesZip("2.0", @"Firmware\2.0.bin", @"Firmware\2.0.hdr")))
			{
				var extractor = new FirmwareExtractor(document, package);
				// The firmware is written out as content.bin, but its text shows it came from the
				// .bin entry.
				Assert.Equal("content.bin", Path.GetFileName(extractor.FilePath));
				Assert.Equal(@"Firmware\2.0.bin", File.ReadAllText(extractor.FilePath));
				Assert.Equal(@"Firmware\2.0.hdr", File.ReadAllText(extractor.HeaderFilePath));

				// Dispose is called here, inside the using, so the folder check runs while the
				// document is still open.
				extractor.Dispose();
				Assert.False(Directory.Exists(Path.GetDirectoryName(extractor.FilePath)));
			}
		}

		[Fact]
		public void FirmwareExtractorRemovesItsFolderWhenAFileIsMissing()
		{
			var package = new FirmwarePackage("2.0", "2.0", @"Firmware\2.0.bin", @"Firmware\2.0.hdr", false, false);
			using (var document = new ProfilesDocument(CreateProfilesZip("2.0", @"Firmware\2.0.bin")))
			{
				// Takes a snapshot of the temp subfolders to compare afterwards. Any new folder
				// means the failed extraction left its folder behind.
				var foldersBefore = Directory.GetDirectories(Path.GetTempPath());

				// Only the .bin entry exists, so extracting the header file fails.
				Assert.ThrowsAny<Exception>(() => new FirmwareExtractor(document, package));

				Assert.Empty(Directory.GetDirectories(Path.GetTempPath()).Except(foldersBefore));
			}
		}
	}
}
