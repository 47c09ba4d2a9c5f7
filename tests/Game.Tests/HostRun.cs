using System;
using System.Diagnostics;
using System.IO;
using System.Text;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
	/// <summary>Runs the host example (the program as it starts) in its own process with typed commands.</summary>
	public sealed class HostRun : IDisposable
	{
		public readonly string DataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

		/// <summary>A development build (GAME_DEVELOPMENT=1), the first scene if not "Launch", and the phone's language (LC_ALL) if given.</summary>
		public bool Development;
		public string Scene = "";
		public string Language;

		public HostRun() { Directory.CreateDirectory(DataFolder); }

		/// <summary>Starts the host, types the commands, and returns what it printed once it has quit.</summary>
		public string Run(string server, params string[] commands)
		{
			ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Host.exe") + "\" " + Scene);
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.WorkingDirectory = DataFolder;
			info.EnvironmentVariables["GAME_DATA"] = DataFolder;
			info.EnvironmentVariables["GAME_SERVER"] = server ?? "http://127.0.0.1:9";
			info.EnvironmentVariables["GAME_DEVELOPMENT"] = Development ? "1" : "0";
			if (Language != null) info.EnvironmentVariables["LC_ALL"] = Language;
			StringBuilder output = new StringBuilder();
			using (Process p = Process.Start(info))
			{
				p.OutputDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
				p.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (output) output.AppendLine(e.Data); };
				p.BeginOutputReadLine();
				p.BeginErrorReadLine();
				foreach (string c in commands) p.StandardInput.WriteLine(c);
				p.StandardInput.WriteLine("quit");
				if (!p.WaitForExit(120000)) p.Kill();
				p.WaitForExit();
			}
			lock (output) return output.ToString();
		}

		/// <summary>A first start's sign-in: the hardware acceleration dialog answered, then the way to the main page.</summary>
		public static readonly string[] SignIn = { "wait 2", "send WebViewMain CallFromButton appcommand://button=ha_on", "wait 3" };

		/// <summary>The commands of the first list, then the others.</summary>
		public static string[] Then(string[] first, params string[] more)
		{
			string[] all = new string[first.Length + more.Length];
			first.CopyTo(all, 0);
			more.CopyTo(all, first.Length);
			return all;
		}

		/// <summary>The screens that `dump` printed, in order: [0] is what came before the first.</summary>
		public static string[] Dumps(string output)
		{
			return output.Replace("\r", "").Split(new[] { "[screen]" }, StringSplitOptions.None);
		}

		public string Prefs { get { string f = Path.Combine(DataFolder, "PlayerPrefs.json"); return File.Exists(f) ? File.ReadAllText(f) : ""; } }

		public void Dispose() { try { Directory.Delete(DataFolder, true); } catch (IOException) { } }
	}

	/// <summary>The program in this process: the Main scene from the host's table, over a data folder.</summary>
	public static class World
	{
		public static void Start(string data, string server)
		{
			UnityEngine.Engine.Reset();
			Program.Configure(data, server, false);
			UnityEngine.Engine.LoadScene("Main", false);
			UnityEngine.Engine.Run(0.1f);
		}
	}
}
