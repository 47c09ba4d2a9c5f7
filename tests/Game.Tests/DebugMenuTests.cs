/*
 * Tests the debug menu by running the host as a development build, or from the DebugInitialize
 * scene. Each test reads the host's printed output, the saved PlayerPrefs.json, the account file
 * and the test server's log. Several tests run the host more than once over one data folder, so
 * the second run reads what the first one saved.
 */
using System.IO;
using Xunit;

namespace Game.Tests
{
	public class DebugMenuTests
	{
		[Fact]
		public void TheServerChoiceIsSavedAndRestoredAtTheNextStart()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun { Development = true })
			{
				// The dev1 choice is printed as a device call, saved to the prefs and shown as the
				// menu's current server.
				string chosen = host.Run(server.Address, "wait 0.5", "click dev1", "wait 0.2", "dump");
				Assert.Contains("[device] SystemInfo.SetDebugDomain(test-app-dev1.example)", chosen);
				Assert.Contains("\"NativeDebug_Domain\": \"test-app-dev1.example\"", host.Prefs);
				Assert.Contains("サーバー選択\ntest-app-dev1.example", chosen.Replace("\r", ""));

				string restored = host.Run(server.Address, "wait 0.5", "click GameStart", "wait 2",
					"send WebViewMain CallFromButton appcommand://button=ha_on", "wait 3");
				Assert.Contains("[device] SystemInfo.SetDebugDomain(test-app-dev1.example)", restored);
				// Still on this machine: the chosen domain is only the first path segment.
				Assert.Contains("POST /test-app-dev1.example/session-info-api", server.Log);
			}
		}

		[Fact]
		public void GameStartLeavesTheMenuForTheNormalStart()
		{
			using (HostRun host = new HostRun { Development = true })
			{
				// A null server makes HostRun point the host at port 9 on the local machine, so
				// this test needs no ServerRun.
				string output = host.Run(null, "wait 0.5", "dump", "click GameStart", "wait 0.5", "dump").Replace("\r", "");
				string[] dumps = HostRun.Dumps(output);
				Assert.Contains("[imgui] button: GameStart", dumps[1]);
				// Main waits in DEBUG_MENU until GameStart.
				Assert.True(output.IndexOf("[device] WebViewPlugin.AlertHalSelect()") > output.IndexOf("[imgui] button: GameStart"));
				// START_GAME, then SELECTHAL: the menu is gone and the footer is back.
				Assert.DoesNotContain("[imgui]", dumps[2]);
				Assert.Contains("      Footer\n", dumps[2]);
			}
		}

		[Fact]
		public void AccountDeleteAsksFirstThenRemovesTheAccountFile()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				host.Run(server.Address, HostRun.SignIn);
				// The account file comes from a normal build's sign-in. Development is switched on
				// only for the later runs, which need the menu.
				string account = Path.Combine(host.DataFolder, "data/jp.co.torteza.sephi/files/RalviVo.dat");
				Assert.True(File.Exists(account));
				host.Development = true;
				// Cancel must leave the file in place. Only the OK in the next run deletes it and
				// drops HAL_ON from the prefs.
				host.Run(server.Address, "wait 0.5", "click ｱｶｳﾝﾄ削除", "wait 0.2", "click キャンセル", "wait 0.2");
				Assert.True(File.Exists(account));
				string deleted = host.Run(server.Address, "wait 0.5", "click ｱｶｳﾝﾄ削除", "wait 0.2", "click OK", "wait 0.2", "dump");
				Assert.False(File.Exists(account));
				Assert.Contains("アカウントを削除しました", deleted);
				Assert.DoesNotContain("HAL_ON", host.Prefs);
			}
		}

		[Fact]
		public void TheDebugSceneSignsInThenShowsItsNativeScene()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun { Scene = "DebugInitialize" })
			{
				// The dump at 0.05 s is taken before the sign-in has finished, so Setting must not
				// appear yet. After 3 s more, the native scene and its dialog are there.
				string output = host.Run(server.Address, "wait 0.05", "dump", "wait 3", "dump");
				string[] dumps = HostRun.Dumps(output);
				Assert.DoesNotContain("    Setting", dumps[1]);
				Assert.Contains("session-info-api", server.Log);
				Assert.Contains("    Setting", dumps[2]);
				Assert.Contains("InheritingDialog(Clone)", dumps[2]);
			}
		}
	}
}
