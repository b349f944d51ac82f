/*
 * Sends telemetry events by building a SendEvent message and starting it as a job on the injected
 * JobsClient. Callers fill in properties and measurements through optional callbacks that receive
 * new dictionaries, and their entries are copied into the message. The enabled flag is read from a
 * machine-wide registry value on each send and goes with the event instead of stopping it.
 */
using Microsoft.Win32;
using IXDEFEN.Jobs.Client;
using IXDEFEN.Telemetry.Messages;
using System;
using System.Collections.Generic;

namespace MainApp
{
	/// <summary>
	/// Concrete implementation of <see cref="ITelemetryTransmitter"/> for a "live" application.
	/// </summary>
	internal class TelemetryTransmitterLive : ITelemetryTransmitter
	{
		public JobsClient JobsClient { get; }

		public TelemetryTransmitterLive(JobsClient jobsClient)
		{
			JobsClient = jobsClient;
		}

		public void SendEventAsync(string eventName, Action<Dictionary<string, string>> properties = null, Action<Dictionary<string, double>> measurements = null)
		{
			var sendEvent = new SendEvent()
			{
				EventName = eventName,
				IsEnabled = GetIsTelemetryEnabled()
			};

			if (properties != null)
			{
				var dict = new Dictionary<string, string>();
				// The callback fills a new dictionary, so its keys are unique when they are copied
				// across.
				properties(dict);

				foreach (var item in dict)
				{
					sendEvent.Properties.Add(item.Key, item.Value);
				}
			}

			if (measurements != null)
			{
				var dict = new Dictionary<string, double>();
				measurements(dict);

				foreach (var item in dict)
				{
					sendEvent.Measurements.Add(item.Key, item.Value);
				}
			}

			JobsClient.Job(sendEvent).Start();
		}

		private bool GetIsTelemetryEnabled()
		{
			using (var key = Registry.LocalMachine.OpenSubKey(@"Software\IXDEFEN\Innergize\CurrentVersion\Settings\Telemetry"))
			{
				var value = (int?)key?.GetValue("IsEnabled");
				// A missing key or value gives null, which reads as disabled; any nonzero value,
				// such as 1, reads as enabled.
				return value.GetValueOrDefault() != 0;
			}
		}
	}
}
