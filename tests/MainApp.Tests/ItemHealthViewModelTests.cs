/*
 * Checks ItemHealthViewModel at its status thresholds: 50 is good, 49 through 26 give a warning,
 * and 25 is an error. The text always reads "Health: N%".
 */
using IXDEFEN.RocketUI;
using MainApp.ViewModels;
using Xunit;

namespace MainApp.Tests
{
	public class ItemHealthViewModelTests
	{
		[Theory]
		[InlineData(50, StatusType.HealthGood)]
		[InlineData(49, StatusType.Warning)]
		[InlineData(26, StatusType.Warning)]
		[InlineData(25, StatusType.Error)]
		public void HealthMapsToStatusAtTheThresholds(int health, StatusType status)
		{
			var viewModel = new ItemHealthViewModel(health);

			Assert.Equal(status, viewModel.HealthStatus);
			Assert.Equal($"Health: {health}%", viewModel.HealthText);
		}
	}
}
