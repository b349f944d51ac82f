using System;
using System.Collections.Generic;

namespace MainApp
{
	/// <summary>
	/// Sends a named usage event; the callbacks fill in its properties and measurements.
	/// </summary>
	internal interface ITelemetryTransmitter
	{
		void SendEventAsync(string eventName, Action<Dictionary<string, string>> properties = null, Action<Dictionary<string, double>> measurements = null);
	}
}
