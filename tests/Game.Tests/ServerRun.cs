using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Game.Tests
{
	/// <summary>The server stand-in (stubs/server/server.py) on a free loopback port, with its own accounts file.</summary>
	public sealed class ServerRun : IDisposable
	{
		readonly Process process;
		readonly StringBuilder log = new StringBuilder();
		readonly string state = Path.Combine(Path.GetTempPath(), "server-state-" + Guid.NewGuid().ToString("N") + ".json");
		public readonly string Address;

		public ServerRun(params string[] failures)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "stubs/server/server.py"))) dir = Path.GetDirectoryName(dir);
			string args = "\"" + Path.Combine(dir, "stubs/server/server.py") + "\" --port 0 --state \"" + state + "\"";
			foreach (string f in failures) args += " --fail " + f;
			ProcessStartInfo info = new ProcessStartInfo("python3", args);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			process = Process.Start(info);
			process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
			process.BeginErrorReadLine();
			Address = "http://127.0.0.1:" + process.StandardOutput.ReadLine().Split(' ')[2];
		}

		/// <summary>What the server logged: the requests and the accounts it signed in.</summary>
		public string Log { get { lock (log) return log.ToString(); } }

		public void Dispose()
		{
			try { process.Kill(); } catch (InvalidOperationException) { }
			process.WaitForExit();
			File.Delete(state);
		}
	}
}
