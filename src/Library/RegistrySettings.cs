/*
 * Reads a machine-wide registry setting and returns the default when the key or value is missing;
 * a stored value of another type throws on the cast.
 */
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;

namespace MainApp.Library
{
	internal static class RegistrySettings
	{
		public static TValue GetValue<TValue>(string name, TValue defaultValue)
		{
			using (var settingsKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IXDEFEN\Innergize\CurrentVersion\Settings"))
			{
				var value = settingsKey?.GetValue(name);
				if (value == null) return defaultValue;
				return (TValue)value;
			}
		}
	}
}
