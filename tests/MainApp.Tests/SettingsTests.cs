/*
 * Checks the options window view model and the live telemetry transmitter against the IsEnabled
 * value under one HKEY_LOCAL_MACHINE key. The helpers write and read that value directly, so each
 * test fixes its starting state before the view model reads it. The last test hooks a
 * TraceRecorder and checks the trace line that a telemetry send produces for the worker process.
 */
using System.Linq;
using IXDEFEN.Jobs.Client;
using IXDEFEN.Jobs.Client.Transports;
using MainApp.ViewModels;
using Microsoft.Win32;
using Xunit;

namespace MainApp.Tests
{
	/// <summary>
	/// The options window and the telemetry share one registry value.
	/// </summary>
	public class SettingsTests
	{
		private const string TelemetryKey = @"Software\IXDEFEN\Innergize\CurrentVersion\Settings\Telemetry";

		private static object SetTelemetryValue(int value)
		{
			using (var key = Registry.LocalMachine.CreateSubKey(TelemetryKey))
			{
				key.SetValue("IsEnabled", value);
				// An int is stored as a DWORD and read back as an int, which is why the tests
				// compare against the plain numbers 0 and 1.
				return key.GetValue("IsEnabled");
			}
		}

		private static object GetTelemetryValue()
		{
			using (var key = Registry.LocalMachine.OpenSubKey(TelemetryKey))
				return key.GetValue("IsEnabled");
		}

		[Fact]
		public void LanguagesStartWithAutomaticThenRunSortedByName()
		{
			SetTelemetryValue(0);

			// The value is set before construction because the view model's analytics option
			// starts from it.
			var languages = new OptionsWindowViewModel().Languages.ToArray();

			Assert.Equal("automatic", languages[0].Value);
			// Nine languages follow "automatic". Only those nine are checked for sorting by name,
			// while "automatic" stays first.
			Assert.Equal(9, languages.Length - 1);
			var names = languages.Skip(1).Select(l => l.Name).ToArray();
			Assert.Equal(names.OrderBy(n => n), names);
		}

		[Fact]
		public void AnalyticsOptionWritesTheRegistryValue()
		{
			SetTelemetryValue(0);
			var viewModel = new OptionsWindowViewModel();

			viewModel.AreAnalyticsEnabled = true;
			Assert.Equal(1, GetTelemetryValue());

			viewModel.AreAnalyticsEnabled = false;
			Assert.Equal(0, GetTelemetryValue());
		}

		[Fact]
		public void AnalyticsOptionStartsOffAndCreatesTheKeyWhenTheKeyIsMissing()
		{
			// Passing false means no exception is thrown if the key is already absent.
			Registry.LocalMachine.DeleteSubKeyTree(TelemetryKey, false);
			var viewModel = new OptionsWindowViewModel();

			Assert.False(viewModel.AreAnalyticsEnabled);
			viewModel.AreAnalyticsEnabled = true;
			// Setting the property recreates the missing key and writes 1.
			Assert.Equal(1, GetTelemetryValue());
		}

		[Fact]
		public void TelemetryEventReachesTheJobWithItsPropertiesAndFlag()
		{
			SetTelemetryValue(1);
			var telemetry = new TelemetryTransmitterLive(new JobsClient(new DedicatedProcessTransport("worker.exe")));

			using (var trace = new TraceRecorder())
			{
				// The send is checked only through its trace line. That line names worker.exe and
				// carries the event name, the enabled flag read from the registry, and each
				// property as name=value.
				telemetry.SendEventAsync("Device found", props => props.Add("Device type", "card-sd"));

				var line = Assert.Single(trace.Lines, l => l.Contains("worker.exe"));
				Assert.Contains("Device found", line);
				Assert.Contains("enabled: True", line);
				Assert.Contains("Device type=card-sd", line);
			}
		}
	}
}
