/*
 * Starts the app's install and conversion tracking once per launch, and reports each purchase to
 * the same trackers. StartAds saves the first launch time under a key; finding that key missing is
 * what sets IsFirstBoot. It then starts each tracker. TrackPurchase sends one purchase to every
 * tracker and adds the price to the player's payment total.
 */
using UnityEngine;
using System.Collections;
using com.adjust.sdk;

/// <summary>
/// 広告連動
/// </summary>
public class AdvertiseCall {
	/// <summary>
	/// 初回起動時間保存用KEY
	/// </summary>
	private const string KEY_BOOT_FIRST_DATE = "boot_first_date";

	public AdvertiseCall() {
		IsFirstBoot = false;
	}

	public bool IsFirstBoot { get; private set; }

	/// <summary>
	/// 広告起動.
	/// </summary>
	/// <returns>The ads.</returns>
	public IEnumerator StartAds() {
		// 起動時間保存
		if (!SyterelPlayerPrefs.HasKey (KEY_BOOT_FIRST_DATE)) {
			// IsFirstBoot is true only on the run that writes the key; later launches find the key
			// and keep the false set by the constructor.
			IsFirstBoot = true;
			SyterelPlayerPrefs.SetString (KEY_BOOT_FIRST_DATE, System.DateTime.Now.ToString(), true);
			SyterelPlayerPrefs.Save ();
		}
		// ADVERTISE
		// パーティトラック
		Partytrack.start(0, "PARTYTRACK_APP_KEY");
		// グーグルコンバージョントラッキング
		GoogleConversionTrackingWrapper.Initialize();
		// ADJUST
		SetAdjust();
		// All the work is done synchronously before the first step; yield break only ends the
		// coroutine.
		yield break;
	}

	/// <summary>
	/// 購入通知
	/// </summary>
	/// <param name="productId">Product identifier.</param>
	/// <param name="price">Price.</param>
	/// <param name="currency">Currency.</param>
	public static void TrackPurchase(string productId, double price, string currency = "JPY") {
		Partytrack.sendPayment (productId, 1, currency, price);
		GoogleConversionTrackingWrapper.TrackPurchase (productId, price, currency);
		// Adjust gets revenue through its own event, built in SetRevenueAdjust.
		SetRevenueAdjust (price, currency);
		SyterelPlayerInfo.AddPayment (price);
	}

	/// <summary>
	/// adjust起動
	/// </summary>
	void SetAdjust() {
		AdjustConfig adjustConfig = new AdjustConfig("ADJUST_APP_TOKEN", AdjustEnvironment.Production);
		adjustConfig.setLogLevel(AdjustLogLevel.Warn);
		// An empty delegate drops every log message passed to it.
		adjustConfig.setLogDelegate(msg => { });
		adjustConfig.setSendInBackground(true);
		adjustConfig.setLaunchDeferredDeeplink (true);
		Adjust.start(adjustConfig);
	}

	/// <summary>
	/// adjust課金計測送信.
	/// </summary>
	/// <param name="price">Price.</param>
	/// <param name="currency">Currency.</param>
	static void SetRevenueAdjust(double price, string currency) {
		AdjustEvent adjustEvent = new AdjustEvent("ADJUST_EVENT_TOKEN");
		adjustEvent.setRevenue (price, currency);
		Adjust.trackEvent(adjustEvent);
	}
}
