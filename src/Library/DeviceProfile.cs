/*
 * Holds one device profile's ID, name and volume label, and loads its icon only when first asked
 * for it. The icon is read from an image stored in the profiles document under the profile ID. The
 * constructor also stores the ID with every all-digit-plus-"g" segment removed.
 */
using System.Text.RegularExpressions;
using System.IO;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Threading;

namespace MainApp.Library
{
    class DeviceProfile
    {
        private readonly ProfilesDocument _profilesDocument;
        private ImageSource _icon;

        public DeviceProfile(ProfilesDocument profilesDocument, string id, string name, string volumeLabel)
        {
            _profilesDocument = profilesDocument;
            ID = id;
            IDWithoutCapacity = GetIDWithoutCapacity(ID);
            Name = name;
            VolumeLabel = volumeLabel;
        }

        public string ID { get; }
        public string IDWithoutCapacity { get; }
        public string BaseName { get; }

        public string Name { get; }
        public string VolumeLabel { get; }

        /// <summary>
        /// Example: "abc-256g-x" splits into "abc", "256g" and "x", drops "256g" and joins to
        /// "abc-x". "256G" and "1t" do not match the pattern and are kept.
        /// </summary>
        private static string GetIDWithoutCapacity(string id)
        {
            var idParts = id.Split('-')
               .Where(part => !Regex.IsMatch(part, "^[0-9]+g$"))
               .ToArray();

            return string.Join("-", idParts);
        }

        public ImageSource Icon
        {
            // Concurrent first reads may each run GetIcon, but only one result is stored, and
            // later reads return that stored image.
            get => LazyInitializer.EnsureInitialized(ref _icon, GetIcon);
        }

        private ImageSource GetIcon()
        {
            using (var resourceStream = _profilesDocument.OpenStream($@"Images\{ID}.png"))
            using (Stream memoryStream = new MemoryStream())
            {
                // The resource is copied into memory and rewound so the decoder starts reading at
                // byte zero of a seekable stream.
                resourceStream.CopyTo(memoryStream);
                memoryStream.Position = 0;

                var image = new BitmapImage();
                    image.BeginInit();
                    image.StreamSource = memoryStream;
                    // OnLoad decodes the whole image during EndInit, so both streams can be
                    // disposed when the using blocks end.
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.EndInit();
                    // Freezing makes the bitmap usable from threads other than the one that
                    // created it.
                    image.Freeze();
                return image;
            }
        }
    }
}
