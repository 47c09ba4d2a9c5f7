/*
 * Holds game-wide static state: the main step and sub step, and the recovery times for attack, HP
 * and gathering. Recovery info is fetched through one shared ApiConnect. startRecoveryInfo starts
 * a request, or remembers the latest URL while one is still running. processRecoveryInfo must be
 * called repeatedly to advance the request, apply the times and local notifications, and re-issue
 * any remembered request. The download callbacks refresh the sound caches, and
 * OnUpdatedApplication resets the volume after an upgrade from an older build.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Torteza;
using Torteza.Net;
using Web;
using System.Diagnostics;
using Torteza.Resource;
using System.IO;

/// <summary>
/// ゲーム管理クラス
/// </summary>
public static class GameManager {
	//--------------------------------------------------------------------------------
	//  定数
	//--------------------------------------------------------------------------------
	/// <summary>
	/// 次に進むべきメインステップ
	/// </summary>
	public enum MAINSTEP {
		TOP						= 0,
		TITLE					= 1,
		START_GAME				= 2,
		SELECTHAL				= 3,
		LOGIN					= 4,
		REQUEST_BRIDGEKEY		= 5,
		NEWGAME					= 6,
		REQUEST_RECOVERY_INFO	= 7,
		BOOT_API				= 8,
		GAMEUPDATE              = 9,
		RELOGIN             	= 10,
		DEBUG_MENU				= -1,
	}

	/// <summary>
	/// nextSubStep increments this value, so the declared order START, PROCESS, END is the step
	/// sequence. Nothing stops it from going past END.
	/// </summary>
	public enum SUBSTEP {
		START,
		PROCESS,
		END,
	}

	public const string KEY_TUTORIAL_VOICE = "tutorial_voice";
	//--------------------------------------------------------------------------------
	//  静的変数
	//--------------------------------------------------------------------------------
	public static bool newAccount = false;			//新規ダウンロード時のフラグ
	public static string bridgeKey = string.Empty;	//ブリッジキー
	public static bool isTutorialFinished = false;
	public static bool isFinishedVoiceDownload = true;
	public static MAINSTEP MainStep { get; private set; }
	public static SUBSTEP SubStep { get; private set; }
	/// <summary>
	/// アタック回復時間（リアルタイム時間）
	/// </summary>
	public static System.DateTime recovatktime = System.DateTime.MinValue;
	/// <summary>
	/// 体力回復時間（リアルタイム時間）
	/// </summary>
	public static System.DateTime recovhptime = System.DateTime.MinValue;
	/// <summary>
	/// 採集行動力回復時間
	/// </summary>
	public static System.DateTime recovGatherTime = System.DateTime.MinValue;

	//回復API用
	public static ApiConnect con = new ApiConnect();
	public static bool IsPlayingRecoveryApi = false;
	/// <summary>
	/// 再生時に通信が来たら予約して再度回復情報取得APIを呼ぶ
	/// </summary>
	private static string reservedRecoveryUrl = string.Empty;
	/// <summary>
	/// 直前の回復情報取得API
	/// </summary>
	private static string beforeRecoveryUrl = string.Empty;
	/// <summary>
	/// Because this starts at MinValue, the first CanRecoveryApi check passes the time test.
	/// </summary>
	private static System.DateTime nextRecoverApiTime = System.DateTime.MinValue;
	/// <summary>
	/// 回復情報取得APIの最さの呼び出し可能時間
	/// APIの不備で回復処理が成功しているのにデータが0時間で返却されるため、
	/// 回復が発効したあと最低10秒は待つ。
	/// </summary>
	const double RECOVERY_API_SPAN_SECONDS = 10;

	/// <summary>
	/// メインステップ切り替え
	/// </summary>
	public static void changeMainStep(MAINSTEP mainstep) {
		MainStep = mainstep;
		SubStep = SUBSTEP.START;
	}

	/// <summary>
	/// サブステップ切り替え
	/// </summary>
	public static void nextSubStep() {
		SubStep++;
	}

	/// <summary>
	/// 回復情報取得APIの呼び出し
	/// </summary>
	/// <param name="targetUrl">その時開いて画面のURL</param>
	public static void startRecoveryInfo (string targetUrl, bool alertDisplay) {
		//通信がされ通信中であれば回復情報取得APIを呼ばず、
		//予約系でAPIを呼び直す
		if (IsPlayingRecoveryApi) {
			// Only the most recent URL is kept, so an earlier reservation is overwritten.
			reservedRecoveryUrl = targetUrl;
		} else {
			con.Init(ApiUrl.API_ID.SEPHI_RECOVERY_INFO, true);
			con.SetAlertDisplay(alertDisplay);
			con.AddGetParam("connectId", RalviVo.Controller.LoginID);
			con.SetOverrideSession(false);
			con.Start();
			IsPlayingRecoveryApi = true;
			reservedRecoveryUrl = string.Empty;
			// The URL is stored without its query part so that later comparisons look only at the
			// path.
			beforeRecoveryUrl = RemoveGetParams(targetUrl);
			nextRecoverApiTime = System.DateTime.Now.AddSeconds(RECOVERY_API_SPAN_SECONDS);
		}
	}

	/// <summary>
	/// 画面開始時に回復取得APIを呼び出しても大丈夫かを判定する
	/// </summary>
	/// <returns>呼び出してよい場合はtrue</returns>
	public static bool CanRecoveryApi (string url) {
		// Calls within ten seconds of the last request are refused, whatever the URL.
		if (System.DateTime.Now < nextRecoverApiTime) {
			return false;
		}
		if (beforeRecoveryUrl == string.Empty) {
			return true;
		}
		string nowUrl = RemoveGetParams(url);
		// For example, after "/home?x=1" was stored as "/home", a check for "/home?x=2" gives the
		// same path and returns false.
		return !beforeRecoveryUrl.Equals(nowUrl);
	}

	/// <summary>
	/// アイテム、スキルなどを連打したときなど、
	/// 画面遷移を伴う通信が呼ばれないときは引数のURLを回復情報取得APIを直す必要は無いが、
	/// 通信途中に再度回復情報取得APIを呼び出しうるので判定
	/// </summary>
	/// <returns>直前の回復情報取得APIと同じURLならtrue</returns>
	public static bool IsSameBeforeRecoveryUrl (string url) {
		// With no earlier request, no URL counts as the same.
		if (beforeRecoveryUrl == string.Empty) {
			return false;
		}
		string nowUrl = RemoveGetParams(url);
		return beforeRecoveryUrl.Equals(nowUrl);
	}

	/// <summary>
	/// offlineの状態で予約をしたときに、予約をexrecoverForProcessに入れるのに使う
	/// </summary>
	/// <param name="targetUrl"></param>
	public static void ReserveRecoveryApi (string targetUrl) {
		reservedRecoveryUrl = targetUrl;
	}

	/// <summary>
	/// 回復情報取得
	/// </summary>
	/// <returns>権限を戻す場合はtrue</returns>
	public static bool processRecoveryInfo() {
		//API処理
		con.Process();

		//APIの結果処理
		if( con.IsDone ){
			//APIの結果がOKだったら
			if( con.State == ApiConnect.STATE_SUCCESS ){
				//引数のjsonからとりだす処理
				string jsonString = con.ResponseJson;
				System.Collections.IDictionary json = (System.Collections.IDictionary)MiniJSON.Json.Deserialize( jsonString );
				isTutorialFinished = JsonAccessor.TryGetValueJ(json, "istutorialfinished", false);
				// The default -1 leaves the current notification sound unchanged.
				int soundNumber = JsonAccessor.TryGetValueJ(json, "push-sound", -1);
				if (soundNumber >= 0) {
					AppNotificationConfigs.soundNumber = soundNumber;
				}
				int timeSeconds = JsonAccessor.TryGetValueJ(json, "recovatktime", 0);
				// A value of 0 or a missing key clears the time and cancels its local
				// notification. Any other value is counted from now, so 300 sets it five minutes
				// ahead and registers a notification for that moment.
				if (timeSeconds == 0) {
					recovatktime = System.DateTime.MinValue;
					LocalPushRegister.CancelRecoverAtk();
				} else {
					recovatktime = System.DateTime.Now.AddSeconds(timeSeconds);
					LocalPushRegister.RegisterRecoverAtk(recovatktime);
				}
				timeSeconds = JsonAccessor.TryGetValueJ(json, "recovhptime", 0);
				if (timeSeconds == 0) {
					recovhptime = System.DateTime.MinValue;
					LocalPushRegister.CancelRecoverHp();
				} else {
					recovhptime = System.DateTime.Now.AddSeconds(timeSeconds);
					LocalPushRegister.RegisterRecoverHp(recovhptime);
				}
				timeSeconds = JsonAccessor.TryGetValueJ(json, "recov-gather-time", 0);
				if (timeSeconds == 0) {
					recovGatherTime = System.DateTime.MinValue;
					LocalPushRegister.CancelRecoverGather();
				} else {
					recovGatherTime = System.DateTime.Now.AddSeconds(timeSeconds);
					LocalPushRegister.RegisterRecoverGather(recovGatherTime);
				}
			}
			//どっちにせよ通信は終わっているので
			IsPlayingRecoveryApi = false;
			//時間に更新があった場合には
			if (!string.IsNullOrEmpty(reservedRecoveryUrl)) {
				//予約済みになっていたらもう一度回復情報を呼びなおす
				startRecoveryInfo(reservedRecoveryUrl, con.GetAlertDisplay());
				return false;
			}
			// The caller gets true only when a request has finished and nothing was waiting behind
			// it.
			return true;
		}
		return false;
	}
		/// <summary>
		/// GETパラメーター付きのURLから取得パラメーターを無くして、パスのみのURL（文字列）を返します。
		/// </summary>
		/// <param name="url"></param>
		/// <returns></returns>
	private static string RemoveGetParams (string url) {
		// string.Copy throws on null, so url must not be null.
		string result = string.Copy(url);
		int delimiterIndex = result.IndexOf('?');
		// Only a '?' after the first character is cut, so "/a?b=1" becomes "/a" while "?b=1" is
		// returned unchanged.
		if (delimiterIndex > 0) {
			result = result.Substring(0, delimiterIndex);
		}
		return result;
	}

	/// <summary>
	/// BGMダウンロード終了時の処理
	/// </summary>
	public static void OnEndBgmDownload(bool success, string fileName) {
		if (success) {
			Sound.GetInstance().ReloadBgmCache();
		}
	}
	public static void OnEndSeDownload(bool success, string fileName) {
		if (success) {
			Sound.GetInstance().ReloadSeCache();
		}
	}
	public static void OnEndVoiceDownload(bool success, string fileName) {
		if (success) {
			isFinishedVoiceDownload = true;
			Sound.GetInstance().ClearVoiceCache();
			FileDownLoadInfoList.DeleteTemp();
			// While the tutorial is unfinished, a successful download also saves 1 under
			// KEY_TUTORIAL_VOICE.
			if (!isTutorialFinished) {
				SyterelPlayerPrefs.SetInt(GameManager.KEY_TUTORIAL_VOICE, 1);
				SyterelPlayerPrefs.Save();
			}
		}
	}
	public static void OnEndVoiceSingleDownloadWithPlay(bool success, string fileName) {
		if (success) {
			Sound.GetInstance().ClearVoiceCache();
            // The voice is played by file name without extension, so "abc.ogg" plays "abc".
            string name = System.IO.Path.GetFileNameWithoutExtension(fileName);
            Sound.GetInstance().PlayVoice(name, 0.0f, 1.0f, Sound.VOICE_BGM_STATE_NONE, true);
		}
	}

	/// <summary>
	/// アプリケーションが更新された時の処理
	/// </summary>
	/// <param name="oldVersion">更新前</param>
	public static void OnUpdatedApplication(System.Version oldVersion) {
		System.Version checkVersion = new System.Version("1.9.0");
		// A result of zero or less includes 1.9.0 itself, so an upgrade from 1.8.2 or 1.9.0 resets
		// the volume and one from 1.9.1 does not.
		if (oldVersion.CompareTo(checkVersion) <= 0) {
			// 1.9.0以下から更新した際は音量設定をリセットする。
			Sound.GetInstance().ResetVolume();
		}
	}
}
