using System;
using Xunit;

namespace Game.Tests
{
	public class GachaTests
	{


		static string Draw(int count) { return "send WebViewMain CallFromJS appcommand://native_scene=Gacha&u=" + count; }

		[Fact]
		public void ADrawShowsItsCardsAndSetsTheRareCount()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				string output = host.Run(server.Address, HostRun.Then(HostRun.SignIn, Draw(3), "wait 0.2", "send Gacha init -1", "wait 2",
					"send Gacha init 0", "send Gacha setThrowType", "send Gacha init 5", "send Gacha init 17", "send Gacha init 10", "wait 0.1", "dump",
					"send Gacha init 12", "send Gacha end", "wait 0.3"));
				string dump = output.Substring(output.IndexOf("[screen]"));
				// Three cards of the card list, one of them rare (R+): its text from the template.
				Assert.Contains("[animator  DisplayTap1=False DownloadEnd=True End=False GachaNum=3 GachaRare=1 GachaRareNum=1 IsRestart=False]", dump);
				Assert.Contains("CardDetail label=\"風の射手リオ\n風 R+\nよろしくね、マスター。(3)\"", dump.Replace("\r", ""));
				Assert.Contains("CardImage texture= 640x853", dump);
				Assert.Contains("Card1\n          Texture texture= 84x112", dump.Replace("\r", ""));
				Assert.Contains("Card3\n          Sprite sprite=card_rare", dump.Replace("\r", ""));
				// After the last rare card, end() opens the draw's next page.
				Assert.Contains("LoadURL(https://www.service.example/gacha/result?count=3,", output);
			}
		}

		[Fact]
		public void AMissingImageAndItsMissingFallbackEndTheLoading()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				// The fourth card of the list has neither its large image nor the 180x240 one.
				string output = host.Run(server.Address, HostRun.Then(HostRun.SignIn, Draw(4), "wait 0.2", "send Gacha init -1", "wait 3", "dump"));
				Assert.Contains("card/640x853/card_1_104.jpg HTTP/1.1\" 404", server.Log);
				Assert.Single(System.Text.RegularExpressions.Regex.Matches(server.Log, "card/180x240/card_1_104.jpg"));
				Assert.Contains("[animator  DisplayTap1=False DownloadEnd=True]", output);
			}
		}

		[Fact]
		public void SkipAndTheErrorRepliesOpenTheirPages()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				string output = host.Run(server.Address, HostRun.Then(HostRun.SignIn, Draw(1), "wait 0.2", "send Gacha init -1", "wait 2", "send Gacha init 0",
					"click SkipButton", "wait 0.5", Draw(0), "wait 0.2", "send Gacha init -1", "wait 1"));
				// The skip's tween completes once: the result page opens once.
				Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, @"LoadURL\(https://www.service.example/gacha/result\?count=1,"));
				Assert.Contains("LoadURL(https://www.service.example/gacha/top,", output);
			}
			// An empty reply, or one that holds no draw (a logic error's reply), shows the connection error page.
			foreach (string failure in new[] { "empty", "1001" })
			{
				using (ServerRun server = new ServerRun("/unity-api_gacha/box-gacha=" + failure))
				using (HostRun host = new HostRun())
				{
					string output = host.Run(server.Address, HostRun.Then(HostRun.SignIn, Draw(1), "wait 0.2", "send Gacha init -1", "wait 1"));
					Assert.Contains("LoadURL(file:///android_asset/connect_error.html,", output);
				}
			}
		}
	}
}
