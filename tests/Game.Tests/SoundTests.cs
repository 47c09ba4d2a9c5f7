/*
 * Checks sound handling. Volume and switch links are saved to PlayerPrefs and sent as cookies.
 * Music is chosen per page from a local table and from a server table whose bundle is downloaded.
 * Voices are downloaded singly or in packs. Most tests read HostRun output and dumps. The pack
 * test starts World directly, drives Sound and Engine itself, and resets the Engine and deletes
 * its folder in finally.
 */
using System;
using System.IO;
using Gui;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class SoundTests
	{
		const string Send = "send WebViewMain CallFromJS appcommand://";

		[Fact]
		public void VolumeLinksAreSavedAndSentAsCookies()
		{
			using (HostRun host = new HostRun())
			{
				// A link value is a percentage: soundvol_50 gives cookie 50 and a saved BGM_VOL of
				// 0.5. togglesound turns music off, so BGMON and sr-sound become 0.
				string output = host.Run(null, "wait 0.3", Send + "state=soundvol_50", Send + "state=soundsevol_30",
					Send + "volume_voice=80", Send + "state=sound_3", Send + "state=togglesound", "wait 0.1", "dump");
				Assert.Contains("PutCookie(sr-bgmvol=50)", output);
				Assert.Contains("PutCookie(sr-sevol=30)", output);
				Assert.Contains("PutCookie(sr-voicevol=80)", output);
				Assert.Contains("PutCookie(sr-sound=0)", output);
				Assert.Contains("\"BGM_VOL\": 0.5", host.Prefs);
				Assert.Contains("\"SE_VOL\": 0.3", host.Prefs);
				Assert.Contains("\"VOICE_VOL\": 0.8", host.Prefs);
				Assert.Contains("\"BGMON\": 0", host.Prefs);
				// The music source is stopped by the toggle but keeps its 0.5 volume.
				Assert.Contains("Sound [audio - stopped vol=0.5]", output);
				// The SE source holds the SE volume (0.3): a sound effect at 1 plays at its own scale, not 0.3 again.
				Assert.Contains("[audio - stopped vol=0.3 last=se_counterattack (one shot 1)]", output);
			}
		}

		[Fact]
		public void ThePageTableAndTheDownloadedBundlePickTheMusic()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				// area-list picks bgm_quest, and the help page leaves it playing. After
				// download_bgm, the load start of event/top picks bgm_event.
				string output = host.Run(server.Address, "wait 0.3",
					"send WebViewMain CallFromWebViewLoadFinish https://www.service.example/quest/area-list", "wait 0.1", "dump",
					"send WebViewMain CallFromWebViewLoadFinish https://www.service.example/help/quest", "wait 0.1", "dump",
					Send + "download_bgm=bgm", "wait 1",
					"send WebViewMain CallFromWebViewLoadStart https://www.service.example/event/top", "wait 0.1", "dump");
				string[] dumps = HostRun.Dumps(output);
				Assert.Contains("Sound [audio bgm_quest playing", dumps[1]);
				// A help page is in the ignore list: the music stays.
				Assert.Contains("Sound [audio bgm_quest playing", dumps[2]);
				// The server's table (app_config's bgm is 1) names bgm_event, found in the downloaded bundle.
				Assert.Contains("native/json/bgm_url.json", server.Log);
				Assert.Contains("Sound [audio bgm_event playing", dumps[3]);
			}
		}

		[Fact]
		public void ASingleVoiceIsDownloadedThenPlayed()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				string output = host.Run(server.Address, "wait 0.3", Send + "play_voice=01_0009&with_dl=1", "wait 2", "dump");
				Assert.Contains("voice/single/01_0009.unity3d HTTP/1.1\" 200", server.Log);
				Assert.Contains("[audio 01_0009 ", output);
			}
		}

		[Fact]
		public void AVoiceOfADownloadedPackPlaysAndAMissingOneIsRemembered()
		{
			string data = Path.Combine(Path.GetTempPath(), "voices-" + Guid.NewGuid().ToString("N"));
			using (ServerRun server = new ServerRun())
			{
				try
				{
					World.Start(data, server.Address);
					// The pack download is started without a host. The test waits up to 10 s for
					// the finished flag and for the 02_0001 file to exist.
					new AppCommand("appcommand://download_voice=pack&packcount=2").Execute();
					Assert.True(Engine.RunUntil(() => GameManager.isFinishedVoiceDownload && File.Exists(Path.Combine(Application.persistentDataPath, "voice/02_0001.unity3d")), 10f));
					Engine.Run(0.3f);
					Sound sound = Sound.GetInstance();
					// The voice plays on the third AudioSource. With VOICE_BGM_STATE_OFF, the
					// first source's volume drops to 0.
					AudioSource voice = sound.GetComponents<AudioSource>()[2];
					Assert.True(sound.PlayVoice("02_0001", 0f, 1f, Sound.VOICE_BGM_STATE_OFF));
					// The clip loads asynchronously, so the test waits up to 5 s for it.
					Assert.True(Engine.RunUntil(() => voice.clip != null, 5f));
					Assert.Equal("02_0001", voice.clip.name);
					Assert.True(voice.isPlaying);
					Assert.Equal(0f, sound.GetComponents<AudioSource>()[0].volume);

					// Neither in a pack nor built in: looked for once, then known to be missing.
					Assert.True(sound.PlayVoice("99_9999", 0f, 1f, Sound.VOICE_BGM_STATE_NONE));
					Engine.Run(0.5f);
					// The first call's lookup found the voice nowhere, so the second call refuses
					// it right away.
					Assert.False(sound.PlayVoice("99_9999", 0f, 1f, Sound.VOICE_BGM_STATE_NONE));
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
