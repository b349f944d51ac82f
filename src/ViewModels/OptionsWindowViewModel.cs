/*
 * Backs an options window with a fixed list of interface languages and a telemetry switch stored
 * in the local machine registry. The language list is built once: each culture name becomes a
 * display string, the list is sorted, and an automatic entry is put in front. The telemetry flag
 * is read from the registry at construction, and each change through the property is written
 * straight back.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Caliburn.Micro;
using MainApp.Properties;
using Microsoft.Win32;
using IXDEFEN.RocketApp;

namespace MainApp.ViewModels
{
    [PerRequest]
    internal class OptionsWindowViewModel : Screen
    {
        private bool _areAnalyticsEnabled;

        public OptionsWindowViewModel()
        {
            var cultures = new[]
            {
                "de",
                "en-US",
                "es",
                "fr",
                "it",
                "ja",
                "pt",
                "zh-CN",
                "zh-TW"
            };
            var languages = cultures
                .Select(n => new CultureInfo(n))
                .Select(c =>
                {
                    // One name is shown when display and native names match; otherwise both, as in
                    // "German (Deutsch)" for German under an English UI.
                    string name = c.DisplayName == c.NativeName ? c.DisplayName : $"{c.DisplayName} ({c.NativeName})";
                    return new NamedValue(name, c.Name);
                })
                .OrderBy(v => v.Name)
                .ToArray();

            // The automatic entry is added after sorting so it always stays at the top.
            Languages = new[] { new NamedValue(Resources.LanguageOptionAutomatic, "automatic") }.Concat(languages)
                .ToArray();

            _areAnalyticsEnabled = GetIsTelemetryEnabled();
        }

        public IEnumerable<NamedValue> Languages { get; }

        public bool AreAnalyticsEnabled
        {
            get => _areAnalyticsEnabled;
            set
            {
                bool changed = Set(ref _areAnalyticsEnabled, value);
                // Only a real change writes to the registry, so setting the same value again does
                // nothing.
                if (changed) SetIsTelemetryEnabled(value);
            }
        }

        private bool GetIsTelemetryEnabled()
        {
            // Reads from the local machine hive; a missing key or value counts as off, as it does
            // for the telemetry itself.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\IXDEFEN\Innergize\CurrentVersion\Settings\Telemetry"))
                return ((int?)key?.GetValue("IsEnabled")).GetValueOrDefault() != 0;
        }

        private void SetIsTelemetryEnabled(bool value)
        {
            // Opens the key for writing, creating it if it is missing, which needs rights to the
            // local machine hive.
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\IXDEFEN\Innergize\CurrentVersion\Settings\Telemetry"))
                key.SetValue("IsEnabled", value ? 1 : 0);
        }
    }
}
