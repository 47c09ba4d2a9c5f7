using System;
using System.Linq;
using Xunit;

namespace Game.Tests
{
	public class CatalogTests
	{
		static readonly string[] SignInAndOpen = HostRun.Then(HostRun.SignIn, "send WebViewMain CallFromJS appcommand://native_scene=Catalog", "wait 6");
		// The first visit's memory stone cut-in: its animation's end, a tap to close it, then the new cards.
		static readonly string[] CloseTheCutIn = { "wait 2", "send MemoryStoneGet EndCutIn", "click TapDisplay", "wait 2" };
		static readonly string[] FirstVisit = HostRun.Then(HostRun.Then(SignInAndOpen, CloseTheCutIn), "click MemoryStoneTap", "wait 1");


		static string LastDump(string output) { string[] dumps = HostRun.Dumps(output); return dumps[dumps.Length - 1]; }

		[Fact]
		public void ALoadShowsTheStoneCutInTheNewCardsThenTheFirstPageAndTheCounts()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				string output = host.Run(server.Address, HostRun.Then(SignInAndOpen, "wait 2", "dump", "send MemoryStoneGet EndCutIn", "click TapDisplay", "wait 2", "dump",
					"click MemoryStoneTap", "wait 1", "dump"));
				string[] dumps = HostRun.Dumps(output).Select(d => d.Replace("\r", "")).ToArray();
				// The first visit gets a stone: its cut-in, over the memory stone's points.
				Assert.Contains("GetPoint label=\"+2\"", dumps[1]);
				Assert.Contains("MemoryStoneGet\n        Str1", dumps[1]);
				// A tap closes it: the new cards (105, 106) and the stone's +1.
				Assert.DoesNotContain("MemoryStoneGet", dumps[2]);
				Assert.Contains("SearchText label=\"全て/最新2件/", dumps[2]);
				Assert.Contains("OneUp label=\"+1\"", dumps[2]);
				// Then the whole book: 12 cards, owned ones with their image and marks, the others by number only.
				string book = dumps[3];
				Assert.Contains("SearchMax label=\"／12\"", book);
				Assert.Contains("findCountLabel label=\"12\"", book);
				Assert.Contains("maxPageLabel label=\"/1\"", book);
				string[] tiles = book.Split(new[] { "CardItem(Clone)" }, StringSplitOptions.None);
				string owned = Array.Find(tiles, t => t.Contains("ViewId label=\"001-1\""));
				Assert.Contains("CardImage texture= 84x112", owned);
				Assert.Contains("Mark1 sprite=icon_lvmax", owned);
				Assert.Contains("Mark2 sprite=icon_evomax", owned);
				Assert.DoesNotContain("texture=", Array.Find(tiles, t => t.Contains("ViewId label=\"004-1\"")));
				Assert.Contains("catalog.json", string.Join(" ", System.IO.Directory.GetFiles(System.IO.Path.Combine(host.DataFolder, "Android/data/jp.co.torteza.sephi/files"))));
			}
		}

		[Fact]
		public void AFilterNarrowsTheCountAndIsKeptForTheNextStart()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				string output = host.Run(server.Address, HostRun.Then(FirstVisit, "click FilterButton", "wait 1",
					"type NameInput 炎", "click ExecuteButton", "wait 1.5", "dump"));
				Assert.Contains("findCountLabel label=\"4\"", LastDump(output));
				Assert.Contains("SearchText label=\"全て/名前検索/", LastDump(output));
				Assert.Contains("\"NameRetrieval\": \"炎\"", host.Prefs);

				string again = host.Run(server.Address, HostRun.Then(SignInAndOpen, "click MemoryStoneTap", "wait 1", "dump"));
				Assert.Contains("findCountLabel label=\"4\"", LastDump(again));
			}
		}

		[Fact]
		public void ATapOnAnOwnedCardShowsItsDetailAndASwipeTurnsIt()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				string[] dumps = HostRun.Dumps(host.Run(server.Address, HostRun.Then(FirstVisit, "click CardItem(Clone)", "wait 2", "dump",
					"drag CardDetail -640", "wait 2", "dump", "drag CardDetail 640", "wait 2", "dump")));
				string dump = dumps[1];
				Assert.Contains("unity-api_catalog/card-detail", server.Log);
				Assert.Contains("CardInfo label=\"火の炎の剣士アレン。\"", dump);
				Assert.Contains("Atk label=\"1101\"", dump);
				Assert.Contains("Title label=\"はじまりの章\"", dump);
				Assert.Contains("Num label=\"名鑑番号：001-1\"", dump);
				Assert.Contains("Words label=\"よろしくね、マスター。(1)\"", dump);
				Assert.Contains("CardImage texture= 640x853", dump);
				// A swipe left shows the next owned card, a swipe right the one before it.
				Assert.Contains("Num label=\"名鑑番号：002-1\"", dumps[2]);
				Assert.Contains("Words label=\"よろしくね、マスター。(2)\"", dumps[2]);
				Assert.Contains("Num label=\"名鑑番号：001-1\"", dumps[3]);
			}
		}

		[Fact]
		public void ASessionErrorGoesToTheTopPageAndAnEmptyReplyShowsTheErrorWindow()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				// Before sign-in there is no bridge key: the server answers a session error.
				string output = host.Run(server.Address, "wait 0.5", "send WebViewMain CallFromJS appcommand://native_scene=Catalog", "wait 2");
				Assert.Contains("LoadURL(https://www.service.example/top,", output);
			}
			// An empty reply, another error, or a reply that cannot be set up (a logic error's reply, which
			// holds no catalog) all show the error window.
			foreach (string failure in new[] { "empty", "500", "1001" })
			{
				using (ServerRun server = new ServerRun("/unity-api_catalog/info=" + failure))
				using (HostRun host = new HostRun())
				{
					Assert.Contains("  ErrorWindow\n", LastDump(host.Run(server.Address, HostRun.Then(SignInAndOpen, "dump"))));
				}
			}
		}
	}
}
