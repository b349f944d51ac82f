/*
 * Builds the strings shown in an About window. The product name and version come from the Windows
 * Installer records of the first installed product related to a fixed upgrade code. If that lookup
 * fails or finds nothing, they come from the entry assembly's title (or simple name) and version
 * instead. Everything is computed once in the constructor and exposed as read-only properties.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using MainApp.Library;
using MainApp.Properties;
using IXDEFEN.RocketApp;
using WindowsInstaller;

namespace MainApp.ViewModels
{
    [PerRequest]
    class AboutWindowViewModel
    {
        /// <summary>
        /// Windows Installer upgrade code used to find the installed related products.
        /// </summary>
        private const string _upgradeCode = "{7FED3AB7-4085-4390-BEF4-A7C04C5326ED}";

        /// <summary>
        /// The link target and its visible text are kept apart so that LearnMoreLinkFormat can
        /// place each one separately.
        /// </summary>
        private const string _learnMoreUrl = "https://go.vendor.example/innergize";
        private const string _learnMoreText = "go.vendor.example/innergize";

        public AboutWindowViewModel()
        {
            string productName;
            string version;

            if (!TryGetAppInfoFromMsi(_upgradeCode, out productName, out version))
            {
                var assy = Assembly.GetEntryAssembly();
                // The assembly title attribute is used when present; otherwise the assembly's
                // simple name is.
                productName = assy.GetCustomAttribute<AssemblyTitleAttribute>()?.Title ?? assy.GetName().Name;
                version = assy.GetName().Version.ToString();
            }

            AppName = productName;
            AppVersion = string.Format(Resources.VersionFormat, version);
            // Reads the file version of the executable at ExternalTool.ToolPath, separately from
            // the application version.
            CoreVersion = string.Format(Resources.CoreVersionFormat, FileVersionInfo.GetVersionInfo(ExternalTool.ToolPath).FileVersion);
            Title = string.Format(Resources.AboutProductTitle, AppName);
            LearnMoreHypertext = string.Format(Resources.LearnMoreLinkFormat, _learnMoreUrl, _learnMoreText);
        }

        /// <summary>
        /// Creates the Windows Installer COM object from its ProgID. Any exception, from creation
        /// or lookup, is traced and turned into a false result with both outputs null.
        /// </summary>
        private bool TryGetAppInfoFromMsi(string msiUpgradeCode, out string name, out string version)
        {
            try
            {
                var installer = (Installer)Activator.CreateInstance(Type.GetTypeFromProgID("WindowsInstaller.Installer"));
                try
                {
                    var relatedProducts = installer.RelatedProducts[msiUpgradeCode];
                    // With several related products, only the first one's name and version are
                    // reported.
                    if(relatedProducts.Count > 0)
                    {
                        string productCode = relatedProducts[0];
                        name = installer.ProductInfo[productCode, "ProductName"];
                        version = installer.ProductInfo[productCode, "VersionString"];
                        return true;
                    }
                }
                finally
                {
                    // Runs on every path out of the inner try, including the successful return.
                    Marshal.FinalReleaseComObject(installer);
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Error getting product info: {ex.Message}");
            }

            name = null;
            version = null;
            return false;
        }

        public string AppName { get; }
        public string AppVersion { get; }
        public string CoreVersion { get; }
        public string LearnMoreHypertext { get; }
        public string Title { get; }
    }
}
