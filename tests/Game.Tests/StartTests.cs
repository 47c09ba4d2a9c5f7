using System.IO;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void LaunchSetsFullScreenFromThePrefAndLoadsTitle()
		{
			using (HostRun host = new HostRun())
			{
				string first = host.Run(null, "wait 0.2", "dump");
				Assert.Contains("scene \"Title\" loaded", first);
				Assert.Contains("[screen] 640x1136 full", first);

				File.WriteAllText(Path.Combine(host.DataFolder, "PlayerPrefs.json"), "{\"Screen_Full\": 0}");
				string second = host.Run(null, "wait 0.2", "dump");
				Assert.Contains("[screen] 640x1136 window", second);
			}
		}
	}
}
