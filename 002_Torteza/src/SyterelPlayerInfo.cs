/*
 * Keeps player statistics in one JSON dictionary stored under a single SyterelPlayerPrefs key.
 * These are boot time, total play days and minutes, boot counts, and first payment and payment
 * total. A single instance sits behind static methods. Initialize loads the data or builds
 * defaults, and then counts a boot. Pause and Active bracket each play session. Pause adds the
 * session's minutes, and Active decides whether a new day or a new play has begun. Every change is
 * saved at once. Dates are stored as invariant second-precision strings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using RalviVo;

public class SyterelPlayerInfo
{
	//-------------------------------
	// 定数.
	//-------------------------------
	private const string SAVE_KEY = "player_info_save";
	
	private const string KEY_BOOT_TIME = "player_info_boot";
	private const string KEY_PLAY_DAYS_TOTAL = "player_play_days";
	private const string KEY_PLAY_MINUTES_TOTAL = "player_play_minutes";
	private const string KEY_PAUSE_BEFORE_TIME = "player_pause_before_time";
	private const string KEY_BOOT_COUNT_ONE_DAY = "player_boot_count_one_day";
	private const string KEY_BOOT_COUNT_TOTAL = "player_boot_count_total";
	private const string KEY_PAYMENT_FIRST_TIME = "player_payment_first_time";
	private const string KEY_PAYMENT_TOTAL = "player_payment_total";
	
	//-------------------------------
	// メンバ変数.
	//-------------------------------
	private Dictionary<string, object> saveInfo = null;
	/// <summary>
	/// Starts at the default year-one DateTime, so the first _Active always counts as a new play.
	/// </summary>
	private DateTime playStartTime = new DateTime();

	
	public static bool isMonthly
	{
		get;
		set;
	}
	
	//-------------------------------
	// カウンタ初期化(マネージャ起動時).
	//-------------------------------
	private static SyterelPlayerInfo instance = null;
	/// <summary>
	/// Only the first call creates and loads the instance. Until then, every static method does
	/// nothing or returns false.
	/// </summary>
	public static void Initialize()
	{
		if (instance == null)
		{
			instance = new SyterelPlayerInfo();
			instance._Initialize();
		}
	}
	
	/// <summary>
	/// Replaces all statistics with fresh defaults and saves them.
	/// </summary>
	public static void Clear()
	{
		if(instance != null)
		{
			instance.SetupInitializeData();
		}
	}

	//-------------------------------
	// カウントポーズ.
	//-------------------------------
	public static void Pause()
	{
		if(instance != null)
		{
			instance._Pause();
		}
	}

	//-------------------------------
	// カウント再開(起動時含む).
	//-------------------------------
	public static bool Active()
	{
		if(instance != null)
		{
			return instance._Active();
		}

		return false;
	}

	//-------------------------------
	// 支払総額加算.
	//-------------------------------
	public static void AddPayment(double paymentJp)
	{
		if(instance != null)
		{
			instance._AddPayment(paymentJp);
		}
	}


	//-------------------------------
	// カウンタ初期化(マネージャ起動時).
	//-------------------------------
	private void _Initialize()
	{
		string str = SyterelPlayerPrefs.GetString(SAVE_KEY, string.Empty);
		if(!string.IsNullOrEmpty(str))
		{
			saveInfo = new Dictionary<string, object>();
			// Unreadable JSON leaves the empty dictionary in place, so counters read as defaults
			// without the values SetupInitializeData writes.
			Parse(str);
		}
		else
		{
			SetupInitializeData();
		}
		
		// Initialization itself counts as a boot.
		_Active(true);
	}
	
	//-------------------------------
	// カウントポーズ.
	//-------------------------------
	private void _Pause()
	{
		// プレイ時間記録.
		double playMinutes =  DateTime.Now.Subtract(playStartTime).TotalMinutes; 
		// Minutes keep their fraction. For example, 90 seconds of play adds 1.5 to the total.
		double totalMinutes = GetParamDouble(SyterelPlayerInfo.KEY_PLAY_MINUTES_TOTAL);
		
		// 記録.
		SetParam(SyterelPlayerInfo.KEY_PLAY_MINUTES_TOTAL, totalMinutes + playMinutes);
		SetParam(SyterelPlayerInfo.KEY_PAUSE_BEFORE_TIME, DateTime.Now);
		Save();
	}
	
	//-------------------------------
	// カウント再開(起動時含む).
	//-------------------------------
	private bool _Active(bool isBoot = false)
	{
		// 前回のプレイ記録から30分経過していたら新たなプレイと認定.
		bool isNewPlay = false;
		TimeSpan t = DateTime.Now - playStartTime;
		// A gap of over 30 minutes since the previous resume or boot counts as a new play.
		if(t.TotalMinutes > 30.0)
		{
			isNewPlay = true;
		}
		playStartTime = DateTime.Now;
		
		// 前回の時間と今回の時間の差が一日以上の場合プレイ日数を加算する.
		DateTime pausedDate = GetParamDateTime(SyterelPlayerInfo.KEY_PAUSE_BEFORE_TIME);
		// The test measures 24 hours, not a calendar day. A pause at 10:00 and a resume at 09:59
		// the next day adds nothing, while a resume at 10:00 adds one day. A missing pause time
		// reads as MinValue and always adds one.
		if(playStartTime.Subtract(pausedDate).TotalDays >= 1.0)
		{
			int plyDay = GetParamInt(SyterelPlayerInfo.KEY_PLAY_DAYS_TOTAL) + 1;
			SetParam(SyterelPlayerInfo.KEY_PLAY_DAYS_TOTAL, plyDay);
			if(isBoot)
			{
				// ブート回数はリセットすると総ブート回数を更新し、1を設定する
				int cntOne = GetParamInt(SyterelPlayerInfo.KEY_BOOT_COUNT_ONE_DAY);
				int cntTotal = GetParamInt(SyterelPlayerInfo.KEY_BOOT_COUNT_TOTAL);
				// On a new day the old one-day boot count is folded into the total, and the
				// current boot starts the new day's count at 1.
				cntTotal += cntOne;

				SetParam(SyterelPlayerInfo.KEY_BOOT_COUNT_ONE_DAY, 1);
				SetParam(SyterelPlayerInfo.KEY_BOOT_COUNT_TOTAL, cntTotal);
			}
		}
		else if(isBoot)
		{
			// ブートカウントを増やす
			int cnt = GetParamInt(SyterelPlayerInfo.KEY_BOOT_COUNT_ONE_DAY);
			SetParam(SyterelPlayerInfo.KEY_BOOT_COUNT_ONE_DAY, cnt + 1);
		}

		// 今回プレイ時間記録.
		SetParam (SyterelPlayerInfo.KEY_PAUSE_BEFORE_TIME, playStartTime);
		// The pause time is rewritten with this resume time, so the next day test measures from
		// here.
		Save ();

		return isNewPlay;
		
	}

	//-------------------------------
	// 支払総額加算.
	//-------------------------------
	public void _AddPayment(double paymentJp)
	{
		// 初回支払日記録.
		if(!HasParam(KEY_PAYMENT_FIRST_TIME))
		{
			// Recorded only once. The defaults never create this key, so the first payment sets
			// it.
			SetParam(KEY_PAYMENT_FIRST_TIME, DateTime.Now);
		}
		
		// 課金総額セット.
		double payment = GetParamDouble(SyterelPlayerInfo.KEY_PAYMENT_TOTAL);
		payment += paymentJp;
		SetParam(SyterelPlayerInfo.KEY_PAYMENT_TOTAL, payment);

		Save ();
	}


	//-------------------------------
	/// データ保存
	//-------------------------------
	public  void Save()
	{
		if(saveInfo != null)
		{
			string str = MiniJSON.Json.Serialize(saveInfo);
			SyterelPlayerPrefs.SetString(SAVE_KEY, str);
			
			SyterelPlayerPrefs.Save();
		}
	}
	
	//-------------------------------
	/// セーブデータからjsonをパース
	//-------------------------------
	private	void Parse(string saveStr)
	{
		IDictionary jsonObj = MiniJSON.Json.Deserialize(saveStr) as IDictionary;
		if(jsonObj != null)
		{
			saveInfo = jsonObj as Dictionary<string, object>;
		}
	}


	//-------------------------------
	/// 起動時データ作成
	//-------------------------------
	private	void SetupInitializeData()
	{
		saveInfo = new Dictionary<string, object>();

		// あたらいい設定値を作る
		{
			DateTime now = DateTime.Now;			
			string account_create_string = RalviVo.Controller.GetAccountFileCreateDateTime();
			DateTime accountCreateDate;
			if(!string.IsNullOrEmpty(account_create_string))
			{
				// Parsed with the current culture, matching the text GetAccountFileCreateDateTime
				// produces.
				accountCreateDate = DateTime.Parse (account_create_string);
			}
			else
			{
				accountCreateDate = now;
			}
			
			SetParam(KEY_BOOT_TIME, accountCreateDate);
			// Play days start at 1, and the boot counts start at 0 because _Active adds the first
			// boot.
			SetParam(KEY_PLAY_DAYS_TOTAL, 1);
			SetParam(KEY_PLAY_MINUTES_TOTAL, 0.0);
			SetParam(KEY_PAUSE_BEFORE_TIME, now);
			SetParam(KEY_BOOT_COUNT_ONE_DAY, 0);
			SetParam(KEY_BOOT_COUNT_TOTAL, 0);
			SetParam(KEY_PAYMENT_TOTAL, 0.0);
			
			Save();
		}

	}
	
	//-------------------------------
	/// 値設定
	//-------------------------------
	private void	SetParam(string key, object value)
	{
		if(saveInfo != null)
		{
			if(saveInfo.ContainsKey(key))
			{
				// An existing key is removed before adding, so a set always overwrites. When
				// saveInfo is null, nothing is stored.
				saveInfo.Remove(key);
			}
			
			if(value is DateTime)
			{
				DateTime dt = (DateTime)value;
				value = ToSaveDateString(dt);
			}
			
			saveInfo.Add(key, value);
		}
	}
	
	//--------------------------------------------
	// 値の存在チェック
	//--------------------------------------------
	private bool HasParam(string key)
	{
		if(saveInfo != null && saveInfo.ContainsKey(key))
		{
			return true;
		}

		return false;
	}


	//--------------------------------------------
	// 値取得
	//--------------------------------------------
	private int GetParamInt(string key, int defValue = 0)
	{
		if(saveInfo != null && saveInfo.ContainsKey(key))
		{
			// Values are read back through their text, so numbers that come back from JSON as
			// another numeric type still parse. A value that does not parse yields the default.
			string str = saveInfo[key].ToString();
			int val = 0;
			if(int.TryParse(str, out val))
			{
				return val;
			}
		}
		
		return defValue;
	}
	private double GetParamDouble(string key, double defValue = 0)
	{
		if(saveInfo != null && saveInfo.ContainsKey(key))
		{
			string str = saveInfo[key].ToString();
			double val = 0.0;
			if(double.TryParse(str, out val))
			{
				return val;
			}
		}
		
		return defValue;
	}
	private DateTime GetParamDateTime(string key)
	{
		if(saveInfo != null && saveInfo.ContainsKey(key))
		{
			string str = saveInfo[key].ToString();
			return ToSaveDateTime(str);
		}
		
		// A missing date reads as DateTime.MinValue.
		return DateTime.MinValue;
	}
	

	//-------------------------------
	// 日時文字列化＆リードバック
	//-------------------------------
	private string ToSaveDateString(DateTime date)
	{
		// Second precision in 24-hour form, in the invariant culture so that the text does not
		// change with the device's language. Sub-second parts are dropped.
		return date.ToString("yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
	}
	private DateTime ToSaveDateTime(string str)
	{
		// ParseExact throws on any string that is not in exactly this format. The invariant
		// culture reads what ToSaveDateString wrote, whatever the device's language.
		return DateTime.ParseExact(str, "yyyy-MM-dd HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
	}
	

}
