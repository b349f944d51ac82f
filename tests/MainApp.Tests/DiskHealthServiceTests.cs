/*
 * Sends two health readings for one drive through a real event aggregator. It checks that
 * DiskHealthService keeps only the latest reading, so 97 is replaced by 80, and that a drive never
 * reported gives null.
 */
using System.Threading.Tasks;
using Caliburn.Micro;
using MainApp.Messages;
using MainApp.Services;
using Xunit;

namespace MainApp.Tests
{
	public class DiskHealthServiceTests
	{
		[Fact]
		public async Task KeepsTheLastPublishedHealthOfEachDrive()
		{
			var eventAggregator = new EventAggregator();
			var service = new DiskHealthService(eventAggregator);

			// Messages are delivered on the test's own thread, so the reads below see both
			// readings.
			await eventAggregator.PublishOnCurrentThreadAsync(new DiskHealthMessage("PhysicalDrive2", 97));
			await eventAggregator.PublishOnCurrentThreadAsync(new DiskHealthMessage("PhysicalDrive2", 80));

			Assert.Equal(80, service.TryGet("PhysicalDrive2"));
			Assert.Null(service.TryGet("PhysicalDrive3"));
		}
	}
}
