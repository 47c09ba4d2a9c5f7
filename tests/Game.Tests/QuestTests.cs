/*
 * Runs quests through native_scene=QuestStage links after sign-in. The checks cover the quest
 * screen dumps, the server requests and the page loaded at the end. Each TapScreen click advances
 * one step. The webUrl parameter decides which API supplies the quest data. Error replies and
 * missing images send the player to a page instead of showing the quest.
 */
using System;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class QuestTests
	{

		/// <summary>
		/// The query carries a URL-encoded webUrl plus the quest's own parameters. For example,
		/// %2Fquest%2Fexecute%3Fqi%3D1 is /quest/execute?qi=1.
		/// </summary>
		static string Quest(string query) { return "send WebViewMain CallFromJS appcommand://native_scene=QuestStage&" + query; }


		[Fact]
		public void AQuestOfThreeStepsRunsByTapsToItsNextUrl()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				// The script holds four dumps: one after loading and one after each of the three
				// taps. The last wait is longer so the clear sound and the next page can follow.
				string output = host.Run(server.Address, HostRun.Then(HostRun.SignIn, Quest("webUrl=%2Fquest%2Fexecute%3Fqi%3D1&qi=1&qn=2"), "wait 2", "dump",
					"click TapScreen", "wait 0.5", "dump", "click TapScreen", "wait 0.5", "dump", "click TapScreen", "wait 1.5", "dump"));
				Assert.Contains("unity-api_quest/execute", server.Log);
				string[] dumps = HostRun.Dumps(output);
				Assert.Contains("QuestNameLabel label=\"はじまりの森\"", dumps[1]);
				Assert.Contains("NameLabel label=\"リリィ\"", dumps[1]);
				Assert.Contains("MessageLabel label=\"森の奥へ進みましょう\"", dumps[1]);
				Assert.Contains("progressLabel label=\"30\"", dumps[1]);
				Assert.Contains("hpLabel label=\"28/30\"", dumps[1]);
				// The gauge scale is the HP ratio, 28/30 ≈ 0.933, shown as 0.93.
				Assert.Contains("hpGauge scale=0.93", dumps[1]);
				Assert.Contains("NameLabel label=\"ガルド\"", dumps[2]);
				Assert.Contains("expLabel label=\"140/1000\"", dumps[2]);
				Assert.Contains("progressGauge scale=0.6", dumps[2]);
				Assert.Contains("MessageLabel label=\"出口が見えてきた\"", dumps[3]);
				Assert.Contains("progressLabel label=\"100\"", dumps[3]);
				// After the last step: the clear sound, then the quest's next page.
				Assert.Contains("last=se_quest_clear (one shot 1)", dumps[4]);
				Assert.Contains("LoadURL(https://www.service.example/quest/result?qi=1,", output);
			}
		}

		[Fact]
		public void TheWebUrlPicksTheApiAndAnEventQuestRunsToItsResult()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				// Each quest gets 2 s to load, three taps 0.5 s apart, and 1.5 s after the last
				// tap for the result page.
				string[] taps = { "wait 2", "click TapScreen", "wait 0.5", "click TapScreen", "wait 0.5", "click TapScreen", "wait 1.5" };
				// The dungeon quest gets only a 1 s wait and no taps. The raid boss and mission
				// quests each run through the taps. Each webUrl path maps to its own event-quest
				// API.
				string output = host.Run(server.Address, HostRun.SignIn.Concat(new[] { Quest("webUrl=%2Fevent_dungeon%2Fexecute%3Fdi%3D2&di=2"), "wait 1",
					Quest("webUrl=%2Fevent_raid-boss-dungeon%2Fexecute&di=1") }).Concat(taps).Concat(new[] { Quest("webUrl=%2Fevent_mission%2Fexecute&di=1") }).Concat(taps).ToArray());
				Assert.Contains("POST /www.service.example/unity-api_event-quest/dungeon?", server.Log);
				Assert.Contains("POST /www.service.example/unity-api_event-quest/raidboss?", server.Log);
				Assert.Contains("POST /www.service.example/unity-api_event-quest/mission?", server.Log);
				// An executing event quest shows its event's images and runs to its result page.
				Assert.DoesNotContain("\" 404 ", server.Log);
				Assert.Contains("LoadURL(https://www.service.example/event_raid-boss-dungeon/result?di=1,", output);
				Assert.Contains("LoadURL(https://www.service.example/event_mission/result?di=1,", output);
			}
		}

		[Fact]
		public void AQuestWithoutPresentationOrWithAnErrorGoesToItsPage()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				// qi=2 goes straight to its result page. qi=99 gets an error reply whose nextUrl
				// is area-list. qi=3 asks for character9_1.png, which is missing, so it ends on
				// the error page.
				string output = host.Run(server.Address, HostRun.Then(HostRun.SignIn,
					// isExecute false: straight to the quest's next page.
					Quest("webUrl=%2Fquest%2Fexecute&qi=2"), "wait 1",
					// An error reply with nextUrl opens it; a missing image opens the error page.
					Quest("webUrl=%2Fquest%2Fexecute&qi=99"), "wait 1",
					Quest("webUrl=%2Fquest%2Fexecute&qi=3"), "wait 2"));
				Assert.Contains("LoadURL(https://www.service.example/quest/result?qi=2,", output);
				Assert.Contains("LoadURL(https://www.service.example/quest/area-list,", output);
				Assert.Contains("character9_1.png HTTP/1.1\" 404", server.Log);
				Assert.Contains("LoadURL(https://www.service.example/error/error,", output);
			}
		}
	}
}
