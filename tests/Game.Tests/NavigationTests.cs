using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class NavigationTests
	{
		const string Js = "send WebViewMain CallFromJS appcommand://";
		const string Button = "send WebViewMain CallFromButton appcommand://";

		static string Page(string url) { return "send WebViewMain CallFromWebViewLoadStart " + url; }

		[Fact]
		public void LinksAndButtonsOpenTheirPages()
		{
			using (HostRun host = new HostRun())
			{
				// A link that throws in its handler is logged, and the next one still runs.
				string output = host.Run(null, "wait 0.3", Js + "state=url",
					Js + "state=url&url=%2Fgacha", Js + "state=url&localurl=assets%2Fempty", Js + "page=versionup",
					Js + "state=webnetworkerror", Button + "button=url&url=%2Fcard%3Fbk%3D&x=1", Button + "button=footer_menu_4_3");
				Assert.Contains("exception: System.NullReferenceException", output);
				Assert.Contains("LoadURL(https://www.service.example/gacha,", output);
				Assert.Contains("LoadURL(file:///android_asset/empty.html,", output);
				Assert.Contains("LoadURL(https://www.service.example/error/upgrade,", output);
				Assert.Contains("LoadURL(file:///android_asset/network_error.html,", output);
				// button=url drops the bridge key parameter.
				Assert.Contains("LoadURL(https://www.service.example/card,", output);
				// The footer menu's pages come from Resources/Json/footer_menu_url.
				Assert.Contains("LoadURL(https://www.service.example/menu/setting,", output);
			}
		}

		[Fact]
		public void TheBackUrlComesFromAppBackOrFromThePageThatOpenedHelp()
		{
			using (HostRun host = new HostRun())
			{
				string output = host.Run(null, "wait 0.3",
					Page("https://www.service.example/card/list?app_back=https%3A%2F%2Fwww.service.example%2Fgather%3Fp%3D2&bk=abc"), Button + "button=goback",
					Page("https://www.service.example/gather?p=2"), Page("https://www.service.example/shop/top?x=1&bk=abc"), Page("https://www.service.example/help/shop"), Button + "button=goback",
					Page("https://www.service.example/shop/top?x=1"), Page("https://www.service.example/present/list"), Button + "button=goback");
				string[] loads = output.Split('\n').Where(l => l.Contains("WebViewPlugin.LoadURL(")).ToArray();
				Assert.Equal(2, loads.Length);
				Assert.Contains("LoadURL(https://www.service.example/gather?p=2,", loads[0]);
				// Back from help reopens the page without its bk parameter; an ordinary page has nowhere to go back to.
				Assert.Contains("LoadURL(https://www.service.example/shop/top?x=1,", loads[1]);
			}
		}

		[Fact]
		public void FooterBadgesAndTheTickerComeFromTheServer()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				string output = host.Run(server.Address, HostRun.Then(HostRun.SignIn,
					Page("https://www.service.example/mypage?x=1"), "send WebViewMain CallFromWebViewLoadFinish https://www.service.example/mypage?x=1",
					"wait 5", "dump")).Replace("\r", "");
				string dump = output.Substring(output.LastIndexOf("[screen]"));
				Assert.Contains("main2\n          Badge sprite=badge\n            Label label=\"3\"", dump);
				// main6 shows the sum of the submenu's badges (2 + 120).
				Assert.Contains("main6\n          Badge sprite=badge_l\n            Label label=\"99+\"", dump);
				Assert.DoesNotContain("main1\n          Badge", dump);
				Assert.Contains("InfoLabel label=\"お知らせです\"", dump);
				Assert.Contains("MissionLabel label=\"ミッション 3/5\"", dump);
				// The mypage header and the footer set the main view's margins.
				Assert.Contains("WebViewPlugin.SetMargins(0, 160, 0, 120)", output);
			}
		}

		[Fact]
		public void TheMypageHeaderFollowsThePageEvenDuringItsFade()
		{
			using (HostRun host = new HostRun())
			{
				const string Mypage = "send WebViewMain CallFromWebViewLoadFinish https://www.service.example/mypage";
				const string Quest = "send WebViewMain CallFromWebViewLoadFinish https://www.service.example/quest";
				// Back to the mypage while its header fades out, then away from it while the header fades in.
				string[] dumps = HostRun.Dumps(host.Run(null, "wait 0.5", Mypage, "wait 1", Quest, Mypage, "wait 1", "dump",
					Quest, "wait 1", Mypage, Quest, "wait 1", "dump"));
				Assert.Contains("Mypage\n    Base", dumps[1]);
				Assert.DoesNotContain("Mypage\n    Base", dumps[2]);
			}
		}

		[Fact]
		public void TheBackKeyGoesBackOrAsksToQuitOnTheMypage()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				string output = host.Run(server.Address, HostRun.Then(HostRun.SignIn,
					Page("https://www.service.example/card/list?app_back=https%3A%2F%2Fwww.service.example%2Fgather%3Fp%3D2"), "key Escape",
					"send WebViewMain CallFromWebViewLoadFinish https://www.service.example/card/list", "key Escape",
					Page("https://www.service.example/mypage?a=1"), "send WebViewMain CallFromWebViewLoadFinish https://www.service.example/mypage?a=1", "key Escape"));
				// While the page loads, the key does nothing; once loaded, it opens the back URL.
				Assert.Single(System.Text.RegularExpressions.Regex.Matches(output, @"LoadURL\(https://www.service.example/gather\?p=2,"));
				Assert.Contains("WebViewPlugin.AlertDialogQuitOpen()", output);
			}
		}
	}
}
