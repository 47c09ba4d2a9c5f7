using UnityEngine;
using System;

/// <summary>
/// ローカルプッシュ通知登録クラス
/// </summary>
public static class LocalPushRegister {
	/// <summary>
	/// These keys identify each reminder, so scheduling under the same key replaces the earlier
	/// reminder.
	/// </summary>
	private const string KEY_LOCAL_PUSH_ATTACK_RECOVER	= "SEPHI001_ATK_RECOV";
	private const string KEY_LOCAL_PUSH_HP_RECOVER		= "SEPHI001_HP_RECOV";
	private const string KEY_LOCAL_PUSH_GATHER_RECOVER	= "SEPHI001_GATHER_RECOV";
	
	private const string MESSAGE_ATK_RECOVER		= "攻Pが全回復しております。";
	private const string MESSAGE_HP_RECOVER			= "体力が全回復しております。探索へ向かいましょう!";
	private const string MESSAGE_GATHER_RECOVER		= "世界樹で収穫できますよ。";

	private static DateTime CurrentAtkRecoverTime;
	private static DateTime CurrentHpRecoverTime;
	private static DateTime CurrentGatherRecoverTime;
	
	/// <summary>
	/// プッシュ通知登録
	/// </summary>
	/// <param name="mAtkRecoverTime">攻撃力回復時間</param>
	/// <param name="mHpRecoverTime">回復時間</param>
	/// <param name="mGatherRecoverTime">採取回復時間</param>
	public static void Register(DateTime mAtkRecoverTime, DateTime mHpRecoverTime, DateTime mGatherRecoverTime) {
		
		RegisterRecoverAtk(mAtkRecoverTime); // 攻撃力回復
		RegisterRecoverHp(mHpRecoverTime); // 回復
		RegisterRecoverGather(mGatherRecoverTime); // 採取回復
	}
	
	/// <summary>
	/// 攻撃力回復プッシュ通知の登録
	/// </summary>
	/// <param name="mAtkRecoverTime"></param>
	public static void RegisterRecoverAtk(DateTime mAtkRecoverTime) {
		// MinValue means there is no time to notify, and an unchanged time skips rescheduling. An
		// old reminder is always cancelled before the new one is set.
		if (mAtkRecoverTime != DateTime.MinValue && CurrentAtkRecoverTime != mAtkRecoverTime) {
			cancelLocalNotification(KEY_LOCAL_PUSH_ATTACK_RECOVER);
			setLocalNotification(KEY_LOCAL_PUSH_ATTACK_RECOVER, mAtkRecoverTime, MESSAGE_ATK_RECOVER);
			CurrentAtkRecoverTime = mAtkRecoverTime;
		}
	}
	
	/// <summary>
	/// 攻撃力通知解除
	/// </summary>
	public static void CancelRecoverAtk() {
		cancelLocalNotification(KEY_LOCAL_PUSH_ATTACK_RECOVER);
		// Forgotten, so the same time can be registered again.
		CurrentAtkRecoverTime = DateTime.MinValue;
	}
	
	/// <summary>
	/// 体力回復プッシュ通知の登録
	/// </summary>
	/// <param name="mHpRecoverTime">体力回復完了時間</param>
	public static void RegisterRecoverHp(DateTime mHpRecoverTime) {
		
		// The Current* values are held in memory only, so after a restart the first call always
		// reschedules.
		if (mHpRecoverTime != DateTime.MinValue && CurrentHpRecoverTime != mHpRecoverTime) {
			cancelLocalNotification(KEY_LOCAL_PUSH_HP_RECOVER);
			setLocalNotification(KEY_LOCAL_PUSH_HP_RECOVER, mHpRecoverTime, MESSAGE_HP_RECOVER);
			CurrentHpRecoverTime = mHpRecoverTime;
		}
	}
	
	/// <summary>
	/// 体力回復プッシュ通知の解除
	/// </summary>
	public static void CancelRecoverHp(){
			cancelLocalNotification(KEY_LOCAL_PUSH_HP_RECOVER);
			// Forgotten, so the same time can be registered again.
			CurrentHpRecoverTime = DateTime.MinValue;
	}
	
	/// <summary>
	/// 採取回復プッシュ通知の登録
	/// </summary>
	/// <param name="time">採取回復完了時間</param>
	public static void RegisterRecoverGather(DateTime time) {
		
		if (time != DateTime.MinValue && CurrentGatherRecoverTime != time) {
			cancelLocalNotification(KEY_LOCAL_PUSH_GATHER_RECOVER);
			setLocalNotification(KEY_LOCAL_PUSH_GATHER_RECOVER, time, MESSAGE_GATHER_RECOVER);
			CurrentGatherRecoverTime = time;
		}
	}
	
	/// <summary>
	/// 採取回復プッシュ通知の解除
	/// </summary>
	public static void CancelRecoverGather(){
			cancelLocalNotification(KEY_LOCAL_PUSH_GATHER_RECOVER);
			// Forgotten, so the same time can be registered again.
			CurrentGatherRecoverTime = DateTime.MinValue;
	}
	
	/// <summary>
	/// ローカルプッシュ登録用メソッド
	/// </summary>
	/// <param name="id">通知キー</param>
	/// <param name="time">通知希望時刻</param>
	/// <param name="mes">メッセージ</param>
	private static void setLocalNotification(string id, DateTime time, string mes){

		AppLocalNotification.Notify(id, time, mes);
	}
	
	/// <summary>
	/// 通知解除用キー
	/// </summary>
	/// <param name="id">通知キー</param>
	private static void cancelLocalNotification(string id){
		AppLocalNotification.Cancel(id);
	}

	//アイコンを解除するときに明示的に呼ぶ
	//NativeMessageReceiverでのonResume以外では主にアプリ内通知画面の状態を適用するのに使う
	public static void deleteBadge()
	{
	}
}
