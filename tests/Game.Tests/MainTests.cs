using System;
using System.IO;
using UnityEngine;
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
					"send WebViewMain CallFromJS appcommand://native_scene=Setting", "wait 0.5", "dump",
					"send WebViewMain CallFromJS appcommand://state=url&url=%2Fmypage", "wait 0.2", "dump");
				string[] dumps = HostRun.Dumps(output);
				Assert.Contains("    Setting", dumps[1]);
				Assert.Contains("InheritingDialog(Clone)", dumps[1]);
				Assert.Contains("[device] WebViewPlugin.LoadURL(https://www.service.example/mypage", output);
				Assert.DoesNotContain("    Setting", dumps[2]);
			}
		}

		[Fact]
		public void ProcessListDropsAFinishedProcessAndTakesNewOnesWhileRunning()
		{
			string data = Path.Combine(Path.GetTempPath(), "main-" + Guid.NewGuid().ToString("N"));
			Application.DataFolder = data;
			Engine.ServerAddress = "http://127.0.0.1:9";
			GameObject main = new GameObject("Main");
			main.AddComponent<Main>();
			int first = 0, added = 0;
			Main.RegistProceses(() =>
			{
				first++;
				if (first == 1) Main.RegistProceses(() => { added++; return false; });
				return first == 2;
			});
			for (int i = 0; i < 4; i++) Engine.Frame();
			Assert.Equal(2, first);
			Assert.Equal(3, added);
			Engine.Reset();
			Directory.Delete(data, true);
		}
	}
}
