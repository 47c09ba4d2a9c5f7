using System;
using System.Diagnostics;
using System.IO;
using System.Text;

namespace Game.Tests
{
	/// <summary>The server stand-in (stubs/server/server.py) on a free loopback port, with its own accounts file.</summary>
	public sealed class ServerRun : IDisposable
	{
		Process process;
		int port;
		readonly StringBuilder log = new StringBuilder();
		readonly string state = Path.Combine(Path.GetTempPath(), "server-state-" + Guid.NewGuid().ToString("N") + ".json");
		public string Address { get { return "http://127.0.0.1:" + port; } }

		public ServerRun(params string[] failures) { Start(failures); }

		/// <summary>Stops the server and starts it again on the same port, with its accounts and sessions, and these failures.</summary>
		public void Restart(params string[] failures)
		{
			Stop();
			Start(failures);
		}

		void Start(string[] failures)
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "stubs/server/server.py"))) dir = Path.GetDirectoryName(dir);
			string args = "\"" + Path.Combine(dir, "stubs/server/server.py") + "\" --port " + port + " --state \"" + state + "\"";
			foreach (string f in failures) args += " --fail " + f;
			ProcessStartInfo info = new ProcessStartInfo("python3", args);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			process = Process.Start(info);
			process.ErrorDataReceived += (s, e) => { if (e.Data != null) lock (log) log.AppendLine(e.Data); };
			process.BeginErrorReadLine();
			port = int.Parse(process.StandardOutput.ReadLine().Split(' ')[2]);
		}

		/// <summary>What the server logged: the requests and the accounts it signed in.</summary>
		public string Log { get { lock (log) return log.ToString(); } }

		void Stop()
		{
			try { process.Kill(); } catch (InvalidOperationException) { }
			process.WaitForExit();
		}

		public void Dispose()
		{
			Stop();
			File.Delete(state);
		}
	}
}
