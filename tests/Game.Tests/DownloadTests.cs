/*
 * Tests downloads the host makes through the test server: the terms text, voice zip sets, and
 * gacha card images with their cache. Each test checks the host's output, the test server's log
 * and the files left in the data folder. A null server, or a server told to fail one path, drives
 * the error branches. Cache use is shown by running the host again over the same data folder and
 * counting requests.
 */
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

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
				// With no server, the request cannot connect, so the label shows the error text
				// instead of the terms.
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
				// packcount=2 makes the host fetch pack1.zip and pack2.zip. Together they must
				// give the three voice files checked below, each unpacked under voice/ and listed
				// in storage_filelist.txt.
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

				// A second run over the same folder clears the set: the unpacked files are
				// removed, and the list loses every voice/ entry.
				host.Run(server.Address, "wait 0.5", "send WebViewMain CallFromJS appcommand://state=download_clear", "wait 0.2");
				Assert.False(File.Exists(Path.Combine(files, "voice/01_0001.unity3d")));
				Assert.DoesNotContain("voice/", File.ReadAllText(Path.Combine(files, "storage_filelist.txt")));
			}
			// A file that is no zip (here the server's error reply) ends the download as an error.
			using (ServerRun server = new ServerRun("pack1.zip=500"))
			using (HostRun host = new HostRun())
			{
				string output = host.Run(server.Address, "wait 0.5",
					"send WebViewMain CallFromJS appcommand://download_voice=pack&packcount=2", "wait 2");
				Assert.Contains("EvaluateJS(errorDownload())", output);
			}
		}

		[Fact]
		public void ANativeScenesImagesAreDownloadedOnceThenReadFromTheCacheUntilCacheClear()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				// The gacha's three cards: their images are downloaded and shown.
				string[] draw = { "send WebViewMain CallFromJS appcommand://native_scene=Gacha&u=3", "wait 0.2", "send Gacha init -1", "wait 2", "send Gacha init 17", "wait 0.1", "dump" };
				string[] first = HostRun.Dumps(host.Run(server.Address, HostRun.Then(HostRun.SignIn, draw)));
				Assert.Contains("Card1\n          Texture texture= 84x112", first[1].Replace("\r", ""));
				// Cached under its hashed name, with its size recorded.
				string files = Path.Combine(host.DataFolder, "Android/data/jp.co.torteza.sephi/files");
				// The expected cache name is the folder followed by the string hash code of the
				// image's full path. It is built here with the same GetHashCode call.
				string cached = "card/84x112png/" + "card/84x112png/card_1_101.png".GetHashCode();
				Assert.True(File.Exists(Path.Combine(files, cached)));
				Assert.Contains(cached, File.ReadAllText(Path.Combine(files, "imagesize.json")));

				// A new start reads them from the cache: the server is not asked again. Then cache clear:
				// the web cache, the stored card images and their sizes.
				string output = host.Run(server.Address, HostRun.Then(HostRun.Then(new[] { "wait 2", "wait 3" }, draw),
					"send WebViewMain CallFromJS appcommand://state=cacheclear&message=1", "wait 0.2"));
				Assert.Contains("Card1\n          Texture texture= 84x112", HostRun.Dumps(output)[1].Replace("\r", ""));
				// The server log covers both runs, so one match means the second run's draw took
				// the image from the cache and not from the server.
				Assert.Single(Regex.Matches(server.Log, "card/84x112png/card_1_101.png"));
				Assert.False(File.Exists(Path.Combine(files, cached)));
				Assert.DoesNotContain(cached, File.ReadAllText(Path.Combine(files, "imagesize.json")));
				Assert.Contains("[device] WebViewPlugin.clearWebViewCache()", output);
				Assert.Contains("[device] WebViewPlugin.SetAlertOkWindow(, キャッシュクリアしました)", output);
			}
		}
	}
}
