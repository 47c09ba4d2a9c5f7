// The host example: what Unity and the scene files would do for the game, and no more. It sets
// the data folder, the server address and the development-build flag, loads "Launch", runs the
// frames and takes typed commands from standard input, one a line.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;

public static class Program
{
	public static int Main(string[] args)
	{
		// Settings: GAME_DATA (the data folder), GAME_SERVER (where every request goes),
		// GAME_DEVELOPMENT=1 or --dev (a development build, with the debug menu).
		Configure(Environment.GetEnvironmentVariable("GAME_DATA"), Environment.GetEnvironmentVariable("GAME_SERVER"),
			Environment.GetEnvironmentVariable("GAME_DEVELOPMENT") == "1" || Array.IndexOf(args, "--dev") >= 0);
		BlockingCollection<string> lines = new BlockingCollection<string>();
		Thread reader = new Thread(() =>
		{
			string line;
			while ((line = Console.In.ReadLine()) != null) lines.Add(line);
			lines.CompleteAdding();
		});
		reader.IsBackground = true;
		reader.Start();

		// The first scene: "Launch", as the build starts, or a scene of the table named on the command line.
		string first = Array.Find(args, a => !a.StartsWith("--")) ?? "Launch";
		Engine.LoadScene(first, false);
		while (!Application.isQuit)
		{
			string command;
			if (lines.TryTake(out command))
			{
				// A command's handler that throws is logged, as Unity logs a callback's exception.
				bool more = true;
				Engine.Guard(() => more = Commands.Run(command));
				if (!more) break;
			}
			else if (lines.IsCompleted) break;
			else Engine.Run(0f);
		}
		// As Unity does when the application quits.
		PlayerPrefs.Save();
		return 0;
	}

	/// <summary>The host's settings, and its scene and prefab tables.</summary>
	public static void Configure(string dataFolder, string server, bool development)
	{
		Application.DataFolder = string.IsNullOrEmpty(dataFolder) ? Path.Combine(Directory.GetCurrentDirectory(), "data") : Path.GetFullPath(dataFolder);
		Engine.ServerAddress = string.IsNullOrEmpty(server) ? null : server;
		UnityEngine.Debug.isDebugBuild = development;
		// The phone's own data folder (where the account file lies), inside the data folder.
		AndroidJavaObject.Answers["SystemInfo.getDataDirectory"] = a => Path.Combine(Application.DataFolder, "data/jp.co.torteza.sephi/files");
		// The phone's OK/cancel dialog: shown by SetAlertWindow, answered when `click` names one of its
		// buttons (1 for OK, 0 for the other); -1 while it waits.
		string[] dialog = null;
		AndroidJavaObject.Answers["WebViewPlugin.SetAlertWindow"] = a => dialog = new[] { (string)a[3], (string)a[2] };
		AndroidJavaObject.Answers["WebViewPlugin.GetAlertWindowResullt"] = a =>
			dialog == null ? -1 : Engine.ClickedTexts.Contains(dialog[0]) ? 1 : Engine.ClickedTexts.Contains(dialog[1]) ? 0 : -1;
		Scenes.Register();
	}
}
