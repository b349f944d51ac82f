namespace MainApp.Library
{
    /// <summary>
    /// Represents a firmware package of a device,
    /// containing the display and functional version
    /// numbers as well as the names of the files
    /// in the device profile
    /// </summary>
    class FirmwarePackage
    {
        public FirmwarePackage(string displayVersion, string functionalVersion, string fileName, string headerFileName, bool isDestructive, bool forceSanitize)
        {
            DisplayVersion = displayVersion;
            FunctionalVersion = functionalVersion;
            FileName = fileName;
            HeaderFileName = headerFileName;
            IsDestructive = isDestructive;
            ForceSanitize = forceSanitize;
        }

        public string DisplayVersion { get; }
        public string FunctionalVersion { get; }
        public string FileName { get; }
        public string HeaderFileName { get; }
        public bool IsDestructive { get; }
        public bool ForceSanitize { get; }
    }
}
