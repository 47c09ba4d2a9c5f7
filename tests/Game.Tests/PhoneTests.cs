/*
 * Checks how the game answers phone-side links and events, through HostRun output and saved
 * PlayerPrefs. It covers the native dialog, push and hardware-acceleration switches, purchases
 * with paid and unpaid answers, play minutes and days, and the report of a touched notification.
 * Most tests run a command script through HostRun. The paid purchase test instead starts World
 * directly in its own temporary folder and captures Console output. In finally it must restore the
 * console, the billing answer and the Engine, so that later tests start from a clean state.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class PhoneTests
	{
		const string Js = "send WebViewMain CallFromJS appcommand://";
		// {"url":"https://example.org/news","subject":"News","body":"Read?","OK":"Open","NO":"Later"}
		const string Dialog = Js + "state=native_dialog&message=%7B%22url%22%3A%22https%3A%2F%2Fexample.org%2Fnews%22%2C%22subject%22%3A%22News%22%2C%22body%22%3A%22Read%3F%22%2C%22OK%22%3A%22Open%22%2C%22NO%22%3A%22Later%22%7D";

		[Fact]
		public void TheNativeDialogsOkOpensItsUrlAndTheOtherButtonDoesNot()
		{
			using (HostRun host = new HostRun())
			{
				string ok = host.Run(null, "wait 0.3", Dialog, "wait 0.3", "click Open", "wait 0.2");
				// The expected arguments put the NO label (Later) before the OK label (Open),
				// after the subject and body.
				Assert.Contains("[device] WebViewPlugin.SetAlertWindow(News, Read?, Later, Open, False)", ok);
				Assert.Contains("[device] OpenURL(https://example.org/news)", ok);
				// The same host runs again, and clicking Later opens no URL.
				string no = host.Run(null, "wait 0.3", Dialog, "wait 0.3", "click Later", "wait 0.2");
				Assert.DoesNotContain("OpenURL(", no);
			}
		}

		[Fact]
		public void ThePushSwitchIsSavedAndSentAsACookie()
		{
			using (HostRun host = new HostRun())
			{
				// The values are inverted between link and pref: localpush=0 goes into the cookie
				// as 0 but is saved as IsRejectLocalNotification 1.
				string output = host.Run(null, "wait 0.3", Js + "state=pushreject&localpush=0", Js + "state=push-sound&push_sound_number=1");
				Assert.Contains("PutCookie(sr-localpush=0)", output);
				Assert.Contains("PutCookie(sr-push-sound=1)", output);
				Assert.Contains("\"IsRejectLocalNotification\": 1", host.Prefs);
				Assert.Contains("\"NotificationSoundNumber\": 1", host.Prefs);
				// The next start sends the saved switch.
				Assert.Contains("PutCookie(sr-localpush=0)", host.Run(null, "wait 0.3"));
			}
		}

		[Fact]
		public void HardwareAccelerationIsToggled()
		{
			using (HostRun host = new HostRun())
			{
				// The sequence is a toggle before any choice, then ha_on, then a second toggle.
				// The expected order of saves is True and then False.
				string output = host.Run(null, "wait 0.3", Js + "state=togglehardaccel",
					"send WebViewMain CallFromButton appcommand://button=ha_on", Js + "state=togglehardaccel");
				// Before a choice is stored, toggling does nothing but reopen the settings.
				int on = output.IndexOf("[device] SystemInfo.saveHardwareAcceleration(True)");
				int off = output.IndexOf("[device] SystemInfo.saveHardwareAcceleration(False)");
				Assert.True(on >= 0 && off > on, output);
				// Exactly two saves means the first toggle, made with nothing stored yet, saved
				// nothing.
				Assert.Equal(2, System.Text.RegularExpressions.Regex.Matches(output, "saveHardwareAcceleration").Count);
				// The cookie and HAL_ON both show the final state after the second toggle turned
				// acceleration off.
				Assert.Contains("PutCookie(sr-hardaccel=0)", output);
				Assert.Contains("\"HAL_ON\": 0", host.Prefs);
			}
		}

		[Fact]
		public void APaidPurchaseIsToldToTheTrackersAndAddedToThePaymentTotal()
		{
			// A fresh folder per run keeps this run's PlayerPrefs.json apart from any other run's.
			string data = Path.Combine(Path.GetTempPath(), "paid-" + Guid.NewGuid().ToString("N"));
			TextWriter console = Console.Out;
			StringWriter output = new StringWriter();
			try
			{
				World.Start(data, "http://127.0.0.1:9");
				Console.SetOut(output);
				// This makes the billing answer paid with 480, and that amount then appears in
				// every tracker call and in the payment total. The finally block sets it to -1
				// before any other test runs.
				Billing.AnswerPaidForTest(480);
				GameObject.Find("WebViewMain").SendMessage("CallFromJS", "appcommand://state=connectpayment&productid=p1&productType=1&producttypeid=2&callback=%2Fshop%2Fresult");
				// Advances the engine 0.2 s so that the queued purchase work runs.
				Engine.Run(0.2f);
				Assert.Contains("[billing] purchase p1 (type 1, 2): paid", output.ToString());
				Assert.Contains("[ads] Partytrack.sendPayment(p1, 1, JPY, 480)", output.ToString());
				Assert.Contains("[ads] Adjust.trackEvent(ADJUST_EVENT_TOKEN, 480 JPY)", output.ToString());
				Assert.Contains("[device] GoogleConversionTrackingWrapper.trackPurchase(p1, 480, JPY)", output.ToString());
				// The total is stored as JSON inside a string pref, which is why the quote before
				// the colon is escaped.
				Assert.Contains("player_payment_total\\\":480", File.ReadAllText(Path.Combine(data, "PlayerPrefs.json")));
			}
			finally
			{
				Console.SetOut(console);
				Billing.AnswerPaidForTest(-1);
				Engine.Reset();
				Directory.Delete(data, true);
			}
		}

		[Fact]
		public void LeavingTheAppSavesThePlayMinutes()
		{
			using (HostRun host = new HostRun())
			{
				// With a pause after 1 s of play, the saved play minutes are no longer 0.0.
				host.Run(null, "wait 1", "pause", "resume");
				Assert.Contains("player_play_minutes", host.Prefs);
				Assert.DoesNotContain("player_play_minutes\\\":0.0,", host.Prefs);
			}
		}

		[Fact]
		public void ThePlayDaysDoNotCountAgainWhenThePhonesLanguageChanges()
		{
			using (HostRun host = new HostRun())
			{
				host.Run(null, "wait 0.3");
				// Thai dates are in the Buddhist era: the saved time must still read as today.
				host.Language = "th_TH.UTF-8";
				host.Run(null, "wait 0.3");
				Assert.Contains("player_play_days\\\":1,", host.Prefs);
			}
		}

		[Fact]
		public void ATouchedNotificationIsReportedOnce()
		{
			using (ServerRun server = new ServerRun())
			using (HostRun host = new HostRun())
			{
				// After the push touch and a 1 s wait, the server log must hold exactly one report
				// for id 777.
				host.Run(server.Address, HostRun.Then(HostRun.SignIn, "push 777", "wait 1"));
				Assert.Single(System.Text.RegularExpressions.Regex.Matches(server.Log, "leafId=Push&push_id=777"));
			}
		}

		[Fact]
		public void APaymentLinkMeetsAnUnpaidAnswer()
		{
			using (HostRun host = new HostRun())
			{
				// No paid answer is set here, so billing answers unpaid. The callback page still
				// loads and jscommand is still evaluated.
				string output = host.Run(null, "wait 0.3",
					Js + "state=connectpayment&productid=p1&productType=1&producttypeid=2&callback=%2Fshop%2Fresult&jscommand=done()", "wait 1");
				Assert.Contains("[billing] purchase p1 (type 1, 2): unpaid", output);
				Assert.DoesNotContain("sendPayment", output);
				Assert.Contains("LoadURL(https://www.service.example/shop/result,", output);
				Assert.Contains("EvaluateJS(done())", output);
			}
		}
	}
}
