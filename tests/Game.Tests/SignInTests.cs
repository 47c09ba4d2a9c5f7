using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	public class SignInTests
	{
		[Fact]
		public void FirstStartMakesTheAccountAndASecondStartSignsInWithIt()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				string first = host.Run(server.Address, HostRun.SignIn);
				Assert.Contains("leafId=ManualRegisterFromApplication", server.Log);
				Assert.True(File.Exists(Path.Combine(host.DataFolder, "data/jp.co.torteza.sephi/files/RalviVo.dat")));
				// GAMEUPDATE: the main page is asked of the device with the account and the bridge key.
				Match page = Regex.Match(first, @"LoadURL\(https://www.service.example/top, (\d+), \w+, (\w+)\)");
				Assert.True(page.Success, first);

				string second = host.Run(server.Address, "wait 2", "wait 3");
				Assert.Contains("leafId=EncodeAuth", server.Log);
				Assert.Contains("LoadURL(https://www.service.example/top, " + page.Groups[1].Value + ",", second);
				// The server saw the same account twice and made only one.
				Assert.Equal(2, Regex.Matches(server.Log, "login connectId=" + page.Groups[1].Value).Count);
				Assert.Single(Regex.Matches(server.Log, "ManualRegisterFromApplication"));
			}
		}
	
		[Fact]
		public void AnErrorReplyOpensItsAlertAndRetryOrEndDoWhatTheAlertSays()
		{
			using (ServerRun server = new ServerRun("/recovery-info-api=500"))
			using (HostRun host = new HostRun())
			{
				string output = host.Run(server.Address, HostRun.Then(HostRun.SignIn,
					"send WebViewAlert CallFromJS appcommand://input=retry", "wait 2",
					"send WebViewAlert CallFromJS appcommand://input=end", "wait 2"));
				Assert.Contains("LoadURL(file:///android_asset/connect_error.html", output);
				// retry sends the request again; end gives up on it, and the start goes on to the main page.
				Assert.Equal(2, Regex.Matches(server.Log, "recovery-info-api").Count);
				Assert.Contains("native-app/boot-api", server.Log);
				Assert.Contains("LoadURL(https://www.service.example/top", output);
			}
			using (ServerRun server = new ServerRun("/recovery-info-api=503"))
			using (HostRun host = new HostRun())
			{
				// Maintenance has its own alert, which stays: the start does not go on.
				string output = host.Run(server.Address, HostRun.Then(HostRun.SignIn, "send WebViewAlert CallFromJS appcommand://input=end", "wait 1"));
				Assert.Contains("LoadURL(file:///android_asset/maintenance.html", output);
				Assert.DoesNotContain("native-app/boot-api", server.Log);
			}
			using (ServerRun server = new ServerRun("/recovery-info-api=500", "/boot-api=503"))
			using (HostRun host = new HostRun())
			{
				// An answer belongs to the alert it was given to: after end on the connect error and on the
				// maintenance alert, relogin's new connect error alert waits for its own answer.
				host.Run(server.Address, HostRun.Then(HostRun.SignIn, "send WebViewAlert CallFromJS appcommand://input=end", "wait 1",
					"send WebViewAlert CallFromJS appcommand://input=end", "wait 1", "send WebViewMain CallFromJS appcommand://page=relogin", "wait 3"));
				Assert.Equal(2, Regex.Matches(server.Log, "recovery-info-api").Count);
				Assert.Single(Regex.Matches(server.Log, "boot-api"));
			}
		}

		[Fact]
		public void TheBridgeKeyIsAskedForAgainUntilItComes()
		{
			using (ServerRun server = new ServerRun("/session-info-api=500"))
			using (HostRun host = new HostRun())
			{
				// The server fails the key (no alert for it), then comes back: the start goes on by itself.
				System.Threading.Tasks.Task restart = System.Threading.Tasks.Task.Delay(7000).ContinueWith(t => server.Restart());
				string output = host.Run(server.Address, HostRun.Then(HostRun.SignIn, "wait 7"));
				restart.Wait();
				Assert.True(Regex.Matches(server.Log, "session-info-api").Count > 2, server.Log);
				Assert.Contains("LoadURL(https://www.service.example/top", output);
			}
		}

		[Fact]
		public void RecoveryTimesSetAndCancelTheirReminders()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				// The server's recovery.json: attack in 300 s, hp full (0), gathering in 600 s.
				string output = host.Run(server.Address, HostRun.SignIn);
				Assert.Contains("LocalPushPlugin.setNotification(SEPHI001_ATK_RECOV", output);
				Assert.Contains("LocalPushPlugin.setNotification(SEPHI001_GATHER_RECOV", output);
				Assert.Contains("LocalPushPlugin.cancelNotification(SEPHI001_HP_RECOV)", output);
				Assert.DoesNotContain("setNotification(SEPHI001_HP_RECOV", output);
			}
		}
	}
}
