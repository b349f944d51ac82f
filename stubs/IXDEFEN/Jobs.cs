// Stand-in for the maker's jobs client and telemetry messages. Plain: the worker process and the
// telemetry service behind it are not rebuilt, so a started job writes its message to the trace.
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace IXDEFEN.Telemetry.Messages
{
	public class SendEvent
	{
		public string EventName { get; set; }
		public bool IsEnabled { get; set; }
		public Dictionary<string, string> Properties { get; } = new Dictionary<string, string>();
		public Dictionary<string, double> Measurements { get; } = new Dictionary<string, double>();

		public override string ToString() =>
			$"{EventName}; enabled: {IsEnabled}; properties: {string.Join(", ", Properties.Select(p => $"{p.Key}={p.Value}"))}; measurements: {string.Join(", ", Measurements.Select(m => $"{m.Key}={m.Value}"))}";
	}
}

namespace IXDEFEN.Jobs.Client.Transports
{
	public class DedicatedProcessTransport
	{
		public DedicatedProcessTransport(string workerPath)
		{
			WorkerPath = workerPath;
		}

		public string WorkerPath { get; }
	}
}

namespace IXDEFEN.Jobs.Client
{
	using IXDEFEN.Jobs.Client.Transports;

	public class JobsClient
	{
		private readonly DedicatedProcessTransport _transport;

		public JobsClient(DedicatedProcessTransport transport)
		{
			_transport = transport;
		}

		public Job Job(object message) => new Job(_transport, message);
	}

	public class Job
	{
		private readonly DedicatedProcessTransport _transport;
		private readonly object _message;

		internal Job(DedicatedProcessTransport transport, object message)
		{
			_transport = transport;
			_message = message;
		}

		public void Start()
		{
			Trace.WriteLine($"Job for {_transport.WorkerPath}: {_message}", "Jobs");
		}
	}
}
