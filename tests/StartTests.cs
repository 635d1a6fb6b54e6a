// The jobs played on one device, each run from the start as a user would.
using Xunit;

public class StartTests
{
	[Fact]
	public void FirstStartShowsATipThenTheTutorialAndALaterStartRestoresTheGame()
	{
		string data = Device.NewFolder();
		using (Device device = new Device(data))
		{
			string shown = device.Run("wait 0.3", "screen", "wait 3", "screen");
			Assert.Contains("label Loading Screen UI Root (2D)/Camera/Loading Graphics/Tip: ", shown);
			Assert.Contains("Notification Panel/Text: Welcome!", shown);
			Assert.Contains("Skip Panel/Skip Button/Label: Skip tutorial", shown);
			device.Quit();
		}
		using (Device device = new Device(data))
		{
			string shown = device.Run("wait 3", "screen");
			Assert.Contains("Model loaded", shown);
			Assert.Contains("Skip Panel/Skip Button", shown);
			device.Quit();
		}
	}
}
