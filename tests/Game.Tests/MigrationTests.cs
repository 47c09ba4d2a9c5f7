/*
 * Checks account migration end to end by driving the game with HostRun against one ServerRun. A
 * key issued in one data folder is entered in a second folder, which then signs in as the first
 * account. A wrong key shows an error label, and a failed profile fetch shows the error page. A
 * launch counter kept in PlayerPrefs offers the move on the tenth launch. Each script chains
 * HostRun.SignIn, OpenDialog and then button clicks, and the checks read the output, the screen
 * dumps and the server log.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace Game.Tests
{
	public class MigrationTests
	{
		/// <summary>
		/// The settings link arrives as a JS call, and the 1.5 s wait puts the dialog on screen
		/// before the clicks that follow it.
		/// </summary>
		static readonly string[] OpenDialog = { "send WebViewMain CallFromJS appcommand://native_scene=Setting", "wait 1.5" };


		[Fact]
		public void AKeyIssuedOnOneDataFolderMovesTheAccountIntoAnotherAndAWrongKeyShowsTheError()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun first = new HostRun())
			using (HostRun second = new HostRun())
			{
				// Both hosts use the same server, so the account that first issues its key under
				// still exists when second enters that key.
				string issued = first.Run(server.Address, HostRun.Then(HostRun.Then(HostRun.SignIn, OpenDialog), new[] {
					"click Button1", "wait 1.5", "click Button6", "wait 1", "type MailInput player@example.org", "wait 0.2",
					"click Button8", "wait 2", "dump", "click Button10" }));
				// The key is taken from IdLabel in the dump. If no key was shown, the match is
				// empty and the next assert fails.
				string key = Regex.Match(issued, "IdLabel label=\"(@[0-9a-f]+)\"").Groups[1].Value;
				Assert.NotEqual("", key);
				Assert.Contains("OpenURL(mailto:player@example.org?subject=", issued);
				// The body is escaped for the URL: "引き継ぎID: @...".
				Assert.Contains("&body=%E5%BC%95%E3%81%8D%E7%B6%99%E3%81%8EID%3A%20%40", issued);
				// firstId is the numeric account id from the first host's main page load. It is
				// later looked for in the server log and in the second host's load.
				string firstId = Regex.Match(issued, @"LoadURL\(https://www.service.example/top, (\d+),").Groups[1].Value;

				string moved = second.Run(server.Address, HostRun.Then(HostRun.Then(HostRun.SignIn, OpenDialog), new[] {
					"click Button2", "wait 1", "type IdInput @wrong", "wait 0.2", "click Button3", "wait 2", "dump",
					"click Button5", "wait 1", "type IdInput " + key, "wait 0.2", "click Button3", "wait 3", "dump" }));
				// dumps[1] is the screen after the wrong key, and dumps[2] is the screen after the
				// correct key, following the order of the two dump commands.
				string[] dumps = HostRun.Dumps(moved);
				Assert.Contains("Label label=\"引き継ぎIDが正しくありません\"", dumps[1]);
				Assert.Contains("      Success", dumps[2]);
				Assert.Contains("migration to connectId=" + firstId, server.Log);
				// The second data folder now signs in as the first account.
				Assert.Contains("LoadURL(https://www.service.example/top, " + firstId + ",", second.Run(server.Address, "wait 3"));
			}
		}

		[Fact]
		public void AProfileThatCannotBeFetchedShowsTheErrorPage()
		{
			using (ServerRun server = new ServerRun("GetProfile=empty"))
			using (HostRun host = new HostRun())
			{
				string output = host.Run(server.Address, HostRun.Then(HostRun.Then(HostRun.SignIn, OpenDialog), new[] { "click Button1", "wait 2", "dump" }));
				Assert.Contains("Label label=\"通信に失敗しました\"", HostRun.Dumps(output)[1]);
			}
		}

		[Fact]
		public void TheTenthLaunchWithoutAMailAddressOffersTheMove()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				// The count is seeded at 8, so this run is the ninth launch and the next run is
				// the tenth.
				File.WriteAllText(Path.Combine(host.DataFolder, "PlayerPrefs.json"), "{\"MIGRATION_COUNT\": 8, \"HAL_ON\": 1}");
				string ninth = host.Run(server.Address, "wait 4");
				Assert.DoesNotContain("SetAlertWindow(引き継ぎキーの発行はお済みですか？", ninth);
				Assert.Contains("\"MIGRATION_COUNT\": 9", host.Prefs);
				// Only on this tenth launch does the alert appear. Clicking its button loads the
				// account_transfer-prepare page.
				string tenth = host.Run(server.Address, "wait 4", "click キーを発行", "wait 0.3");
				Assert.Contains("SetAlertWindow(引き継ぎキーの発行はお済みですか？", tenth);
				Assert.Contains("LoadURL(https://www.service.example/account_transfer-prepare,", tenth);
				Assert.Contains("\"MIGRATION_COUNT\": 10", host.Prefs);
			}
		}
	}
}
