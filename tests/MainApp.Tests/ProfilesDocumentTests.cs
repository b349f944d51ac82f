using System;
using System.Linq;
using System.IO;
using System.IO.Compression;
using System.Text;
using MainApp.Library;
using Xunit;

namespace MainApp.Tests
{
	public class ProfilesDocumentTests
	{
		internal const string ProfilesXml = @"<Profiles>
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
		/// Writes a profiles zip with backslash entry names, as the build does, and returns its path.
		/// </summary>
		internal static string CreateProfilesZip(string toVersion, params string[] otherEntries)
		{
			var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".zip");
			using (var archive = ZipFile.Open(path, ZipArchiveMode.Create))
			{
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
			var exception = Assert.Throws<Exception>(() => new ProfilesDocument(CreateProfilesZip("3.0")));
			Assert.Contains("'3.0'", exception.Message);

			using (var document = new ProfilesDocument(CreateProfilesZip("2.0")))
			{
				Assert.NotNull(document);
			}
		}
	}
}
