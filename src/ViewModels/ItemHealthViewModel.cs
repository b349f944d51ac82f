/*
 * Turns a health percentage into a status level and formatted text. The thresholds are read once
 * per process from the local machine registry, with defaults of 50 and 26.
 */
using Microsoft.Win32;
using IXDEFEN.RocketUI;

namespace MainApp.ViewModels
{
	internal class ItemHealthViewModel : Caliburn.Micro.Screen
	{
		public ItemHealthViewModel(int health)
		{
			// With the default thresholds, 50 and above is good, 26 to 49 is a warning and below
			// 26 is an error; for example, 30 gives Warning.
			if (health >= _healthyThreshold)
				HealthStatus = StatusType.HealthGood;
			else if (health >= _unhealthyThreshold)
				HealthStatus = StatusType.Warning;
			else
				HealthStatus = StatusType.Error;

			HealthText = string.Format(Properties.Resources.HealthPercentFormat, health);
		}

		private static readonly int _healthyThreshold = GetThresholdSetting("Test.HealthyThreshold", 50);
		private static readonly int _unhealthyThreshold = GetThresholdSetting("Test.UnhealthyThreshold", 26);

		private static int GetThresholdSetting(string valueName, int defaultValue)
		{
			using (var registrySettingsKey =
				Registry.LocalMachine.OpenSubKey(@"SOFTWARE\IXDEFEN\Innergize\CurrentVersion\Settings"))
			{
				// A missing key, a missing value or a value that is not an integer falls back to
				// the default.
				return (registrySettingsKey?.GetValue(valueName) as int?).GetValueOrDefault(defaultValue);
			}
		}

		public StatusType HealthStatus { get; }

		public string HealthText { get; }
	}
}
