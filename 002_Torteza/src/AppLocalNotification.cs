using UnityEngine;
using System;

/// <summary>
/// Schedules local reminders through the Android plugin and sends the notification preferences to
/// the web view as cookies.
/// </summary>
public class AppLocalNotification
{
	public static void Invoke()
	{
		AppNotificationConfigs.Initialize();
		//クッキー送信
		Gui.LayoutManager.GetInstance().PutCookie("sr-localpush=" + (AppNotificationConfigs.isLocalReject != 0 ? "0" : "1"));
		//サウンド種類
		Gui.LayoutManager.GetInstance().PutCookie("sr-push-sound=" + AppNotificationConfigs.soundNumber); 

	}
	
	public static void Notify (string id, DateTime date, string message, string sound = null)
	{
		//無効の場合は処理しない
		if(AppNotificationConfigs.isLocalReject != 0)
		{
			return;
		}
		
		// The Java object is disposed after the call, which releases its JNI reference.
		using (AndroidJavaObject javaObj = new AndroidJavaObject ("jp.co.torteza.androidlocalpush.LocalPushPlugin"))
		{
			// The time is sent as local wall-clock text with no time zone, in the invariant culture.
			// The sound argument is not passed to the plugin.
			javaObj.CallStatic("setNotification", id, date.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture), message);
		}
	}
	
	public static void Cancel (string id)
	{
		using (AndroidJavaObject javaObj = new AndroidJavaObject ("jp.co.torteza.androidlocalpush.LocalPushPlugin"))
		{
			javaObj.CallStatic("cancelNotification", id);
		}
	}
	
	//キーが変わったら送る
	public static void sendStateCookie()
	{
		//クッキー送信
		Gui.LayoutManager.GetInstance().PutCookie("sr-localpush=" + (AppNotificationConfigs.isLocalReject != 0 ? "0" : "1"));
		//サウンド種類
		Gui.LayoutManager.GetInstance().PutCookie("sr-push-sound=" + AppNotificationConfigs.soundNumber); 
	}
}
