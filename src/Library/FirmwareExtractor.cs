/*
 * Copies a firmware package's content file, and its header file when the package names one, from
 * the profiles document into a new temporary folder. The paths of the written files are exposed as
 * properties. Disposing the extractor deletes that folder and everything in it, so the files exist
 * only while the instance is alive.
 */
using MainApp.Library;
using IXDEFEN.Core;
using System;
using System.IO;

namespace MainApp.Library
{
    class FirmwareExtractor : Disposable
    {
        private readonly string _folderPath;

        public FirmwareExtractor(ProfilesDocument profilesDocument, FirmwarePackage package)
        {
            // A new GUID name per instance keeps simultaneous extractions from writing into the
            // same folder.
            _folderPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());

            try
            {
                if (!Directory.Exists(_folderPath))
                {
                    Directory.CreateDirectory(_folderPath);
                }

                using (var stream = profilesDocument.OpenStream(package.FileName))
                {
                    FilePath = Path.Combine(_folderPath, "content.bin");
                    Save(stream, FilePath);
                }

                // When the package names no header file, HeaderFilePath stays null.
                if (package.HeaderFileName != null)
                {
                    using (var stream = profilesDocument.OpenStream(package.HeaderFileName))
                    {
                        HeaderFilePath = Path.Combine(_folderPath, "header.bin");
                        Save(stream, HeaderFilePath);
                    }
                }
            }
            catch
            {
                // On any failure the partly filled folder is deleted before rethrowing, because
                // the caller never receives an instance it could dispose.
                Dispose();
                throw;
            }
        }

        private void Save(Stream sourceStream, string targetFilePath)
        {
            using (var content = File.Create(targetFilePath))
            {
                sourceStream.CopyTo(content);
            }
        }

        public string FilePath { get; }
        public string HeaderFilePath { get; }

        /// <summary>
        /// Deletes the folder recursively whatever the disposing flag is. A folder that is already
        /// gone is skipped.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (Directory.Exists(_folderPath))
                Directory.Delete(_folderPath, true);
        }
    }
}
