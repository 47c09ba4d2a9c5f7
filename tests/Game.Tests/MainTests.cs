using Xunit;

namespace Game.Tests
{
	public class MainTests
	{
		[Fact]
		public void StartGoesThroughTitleIntoMain()
		{
			using (HostRun host = new HostRun())
			{
				string output = host.Run(null, "wait 9", "dump");
				Assert.Contains("scene \"Main\" loaded", output);
				// Main has moved on from the title: START_GAME opens the indicator, SELECTHAL asks the phone.
				Assert.Contains("[device] WebViewPlugin.OpenIndicator()", output);
				Assert.Contains("[device] WebViewPlugin.AlertHalSelect()", output);
				// The fade has ended: the title is torn down and the footer panel has faded in.
				string dump = output.Substring(output.IndexOf("[screen]"));
				Assert.DoesNotContain("TitleScreen", dump);
				Assert.Contains("  FooterPanel\n", dump.Replace("\r", ""));
			}
		}

		[Fact]
		public void WebViewLinksReachTheirCommands()
		{
			using (HostRun host = new HostRun())
			{
				string output = host.Run(null, "wait 0.5",
					"send WebViewMain CallFromJS appcommand://native_scene=Setting", "wait 0.5", "dump");
				string dump = HostRun.Dumps(output)[1];
				Assert.Contains("    Setting", dump);
				Assert.Contains("InheritingDialog(Clone)", dump);
			}
		}
	}
}
