using System;
using System.IO;
using System.Text.RegularExpressions;
using Gui;
using Torteza.Resource;
using UnityEngine;
using Xunit;
using File = System.IO.File;

namespace Game.Tests
{
	public class DownloadTests
	{
		[Fact]
		public void TermsOfServiceShowTheDownloadedTextOrTheErrorText()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				string shown = host.Run(server.Address, "wait 0.3", "click TermsOfServiceButton", "wait 1", "dump");
				Assert.Contains("Label label=\"第1条 この規約は、本ゲームの利用について定めます。\"", shown);
				Assert.True(File.Exists(Path.Combine(host.DataFolder, "Android/data/jp.co.torteza.sephi/files/json/agreement.json")));
			}
			using (HostRun host = new HostRun())
			{
				string failed = host.Run(null, "wait 0.3", "click TermsOfServiceButton", "wait 2", "dump");
				Assert.Contains("Label label=\"利用規約を取得できませんでした。\"", failed);
			}
		}

		[Fact]
		public void AZipSetIsDownloadedUnpackedRegisteredAndCleared()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				string files = Path.Combine(host.DataFolder, "Android/data/jp.co.torteza.sephi/files");
				string output = host.Run(server.Address, "wait 0.5",
					"send WebViewMain CallFromJS appcommand://download_voice=pack&packcount=2", "wait 2");
				Assert.Contains("voice/pack1.zip", server.Log);
				Assert.Contains("voice/pack2.zip", server.Log);
				Assert.Contains("EvaluateJS(finishDownload())", output);
				string list = File.ReadAllText(Path.Combine(files, "storage_filelist.txt"));
				foreach (string voice in new[] { "01_0001", "01_0002", "02_0001" })
				{
					Assert.True(File.Exists(Path.Combine(files, "voice/" + voice + ".unity3d")));
					Assert.Contains("voice/" + voice + ".unity3d", list);
				}

				host.Run(server.Address, "wait 0.5", "send WebViewMain CallFromJS appcommand://state=download_clear", "wait 0.2");
				Assert.False(File.Exists(Path.Combine(files, "voice/01_0001.unity3d")));
				Assert.DoesNotContain("voice/", File.ReadAllText(Path.Combine(files, "storage_filelist.txt")));
			}
		}

		static SephiNativeImageLoader Load(string path)
		{
			SephiNativeImageLoader loader = new SephiNativeImageLoader();
			loader.Load(path, TextureFormat.ARGB32);
			Assert.True(Engine.RunUntil(() => { loader.Process(); return loader.IsDone; }, 10f));
			return loader;
		}

		[Fact]
		public void AnImageIsDownloadedOnceThenReadFromTheCacheUntilCacheClear()
		{
			string data = Path.Combine(Path.GetTempPath(), "images-" + Guid.NewGuid().ToString("N"));
			using (ServerRun server = new ServerRun())
			{
				try
				{
					World.Start(data, server.Address);
					SephiNativeImageLoader first = Load("card/84x112png/card_1_101.png");
					Assert.Equal(84, first.texture.width);
					Assert.Equal(112, first.texture.height);
					// Cached under its hashed name, with its size recorded.
					string cached = "card/84x112png/" + "card/84x112png/card_1_101.png".GetHashCode();
					string files = Application.persistentDataPath;
					Assert.True(File.Exists(Path.Combine(files, cached)));
					Assert.Contains(cached, File.ReadAllText(Path.Combine(files, "imagesize.json")));

					// A new start reads it from the cache: the server is not asked again.
					World.Start(data, server.Address);
					Assert.Equal(112, Load("card/84x112png/card_1_101.png").texture.height);
					Assert.Single(Regex.Matches(server.Log, "card/84x112png/card_1_101.png"));

					// Cache clear: the web cache, the stored card images and their sizes.
					new AppCommand("appcommand://state=cacheclear&message=1").Execute();
					Engine.Run(0.1f);
					Assert.False(File.Exists(Path.Combine(files, cached)));
					Assert.DoesNotContain(cached, File.ReadAllText(Path.Combine(files, "imagesize.json")));
					Assert.Contains("[device] WebViewPlugin.clearWebViewCache()", string.Join("\n", AndroidJavaObject.Calls));
					Assert.Contains("[device] WebViewPlugin.SetAlertOkWindow(, キャッシュクリアしました)", string.Join("\n", AndroidJavaObject.Calls));
				}
				finally
				{
					Engine.Reset();
					Directory.Delete(data, true);
				}
			}
		}
	}
}
