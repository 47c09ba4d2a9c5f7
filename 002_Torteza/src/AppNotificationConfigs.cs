/*
 * Keeps two static notification preferences, a receive-reject flag and a sound index, and writes
 * each to SyterelPlayerPrefs whenever it is set. Initialize loads both once, with 0 as the
 * default, and GetSoundName maps the index onto a fixed table.
 */
using UnityEngine;

/// <summary>
/// Notification preferences persisted through SyterelPlayerPrefs.
/// </summary>
public class AppNotificationConfigs
{
	private const string KEY_LOCAL_REJECT = "IsRejectLocalNotification";
	private const string KEY_SOUND_NUMBER = "NotificationSoundNumber";
	
	private static bool isInitialized = false;
	
	//受信を許可する場合は0
	private static int _isLocalReject = 0;
	/// <summary>
	/// 0 allows notifications and any other value rejects them. The setter writes through to prefs,
	/// so the load in Initialize also stores the values again.
	/// </summary>
	public static int isLocalReject
	{
		set
		{
			_isLocalReject = value;
			SyterelPlayerPrefs.SetInt(KEY_LOCAL_REJECT,isLocalReject);
		}
		get{
			return _isLocalReject;
		}
	}
	
	private static int _soundNumber = 0;
	//文字列ではなく数値で格納
	public static int soundNumber
	{
		set
		{
			_soundNumber = value;
			SyterelPlayerPrefs.SetInt(KEY_SOUND_NUMBER, _soundNumber);
		}
		get{
			return _soundNumber;
		}
	}
	
	private static string[] soundNames = new string[]
	{
		null,
		"notification_notice.wav",
	};
	
	public static void Initialize()
	{
		if (!isInitialized)
		{
			isLocalReject = SyterelPlayerPrefs.GetInt(KEY_LOCAL_REJECT, 0);
			soundNumber = SyterelPlayerPrefs.GetInt(KEY_SOUND_NUMBER, 0);
			isInitialized = true;
		}
	}
	
	public static string GetSoundName()
	{
		// An index outside the table returns null, the same as index 0, whose entry is null. Index
		// 1 gives the .wav name.
		if (soundNumber >= 0 && soundNumber < soundNames.Length)
		{
			return soundNames[soundNumber];
		}
		return null;
	}
}
