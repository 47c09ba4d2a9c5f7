/*
 * Tests that start the game and check the state it sets up at launch. The first test launches a
 * host twice, rewriting the saved prefs between the two runs, and reads the dump output each time.
 * The second test stubs the native OS version, starts the world in a temporary folder and checks
 * how the version is parsed, compared and turned into saved acceleration.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StartTests
	{
		[Fact]
		public void LaunchSetsFullScreenFromThePrefAndLoadsTitle()
		{
			using (HostRun host = new HostRun())
			{
				string first = host.Run(null, "wait 0.2", "dump");
				Assert.Contains("scene \"Title\" loaded", first);
				Assert.Contains("[screen] 640x1136 full", first);

				// With Screen_Full set to 0 in the prefs file, the second run should come up
				// windowed.
				File.WriteAllText(Path.Combine(host.DataFolder, "PlayerPrefs.json"), "{\"Screen_Full\": 0}");
				string second = host.Run(null, "wait 0.2", "dump");
				Assert.Contains("[screen] 640x1136 window", second);
			}
		}

		[Fact]
		public void AnOsVersionOfOneNumberTurnsAccelerationOnAtTheFirstStart()
		{
			string data = Path.Combine(Path.GetTempPath(), "os-" + Guid.NewGuid().ToString("N"));
			// Each native call for the OS version now answers "10", a single number with no dot.
			AndroidJavaObject.Answers["PhoneInfo.getNativeOsVersion"] = a => "10";
			try
			{
				World.Start(data, "http://127.0.0.1:9");
				Assert.Equal(10.0, NativeSystemInfo.DeviceOsValue);
				Assert.True(NativeSystemInfo.GetInstance().CompareDeviceVersion("4.4") > 0);
				// Main's SELECTHAL step: 10 is above 4.4, so acceleration is on without asking.
				Assert.True(AndroidHal.GetInstance().CheckFirstBoot());
				Assert.Contains("\"HAL_ON\": 1", File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
			}
			finally
			{
				// Answers and the started engine are shared static state, so they are cleared even
				// when an assertion fails.
				AndroidJavaObject.Answers.Remove("PhoneInfo.getNativeOsVersion");
				Engine.Reset();
				Directory.Delete(data, true);
			}
		}
	}
}
