// Stand-ins for the ad services (Adjust, Partytrack): they print what they are told and send nothing.
using System;
using com.adjust.sdk;

namespace com.adjust.sdk
{
	public class AdjustConfig
	{
		internal readonly string appToken;
		internal readonly AdjustEnvironment environment;
		internal AdjustLogLevel logLevel;
		public AdjustConfig(string appToken, AdjustEnvironment environment) { this.appToken = appToken; this.environment = environment; }
		public void setLogLevel(AdjustLogLevel level) { logLevel = level; }
		/// <summary>
		/// The log delegate, background sending and deferred deeplink settings are dropped here,
		/// unlike the Adjust SDK, whose config keeps each of them for start.
		/// </summary>
		public void setLogDelegate(Action<string> logDelegate) { }
		public void setSendInBackground(bool send) { }
		public void setLaunchDeferredDeeplink(bool launch) { }
	}

	public class AdjustEvent
	{
		internal readonly string eventToken;
		internal double revenue;
		internal string currency;
		public AdjustEvent(string eventToken) { this.eventToken = eventToken; }
		public void setRevenue(double amount, string currency) { revenue = amount; this.currency = currency; }
	}

	public static class Adjust
	{
		public static void start(AdjustConfig config)
		{
			Console.WriteLine("[ads] Adjust.start(" + config.appToken + ", " + config.environment + ", " + config.logLevel + ")");
		}
		public static void trackEvent(AdjustEvent e)
		{
			Console.WriteLine("[ads] Adjust.trackEvent(" + e.eventToken + ", " + e.revenue + " " + e.currency + ")");
		}
	}
}

public static class Partytrack
{
	public static void start(int appId, string appKey) { Console.WriteLine("[ads] Partytrack.start(" + appId + ", " + appKey + ")"); }
	public static void sendPayment(string itemName, int itemNum, string currency, double price)
	{
		Console.WriteLine("[ads] Partytrack.sendPayment(" + itemName + ", " + itemNum + ", " + currency + ", " + price + ")");
	}
}
