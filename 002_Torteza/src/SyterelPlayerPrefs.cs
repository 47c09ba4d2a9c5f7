using System.Collections.Generic;
using System.Security;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// PlayerPrefs拡張クラス
/// </summary>
public class SyterelPlayerPrefs
{
	//-----------------------------
	// メンバ変数.
	//-----------------------------
	// データキーリスト。
	private static List<string> keys = new List<string>();
	
	//-----------------------------
	// 初期化フラグ.
	//-----------------------------
	public static bool isInitialized = false;

	//=============================
	// 初期化.
	//=============================
	//-----------------------------
	/// 初期化
	//-----------------------------
	private static void Initialize()
	{
		isInitialized = true;
	}
	
	
	//=============================
	// データ取得、格納メソッド.
	//=============================
	//-----------------------------
	/// データ格納
	//-----------------------------
	/**
	 * @param key ストア先キー
	 * @param val 格納データ
	 * */
	public static void SetInt(string key, int val)
	{
		// キーの変更.
		key = ConvertKey(key);
		
		PlayerPrefs.SetInt(key, val);
	}

	//-----------------------------
	/// データ格納
	//-----------------------------
	/**
	 * @param key ストア先キー
	 * @param val 格納データ
	 * */
	public static void SetFloat(string key, float val)
	{
		// キーの変更.
		key = ConvertKey(key);
		
		PlayerPrefs.SetFloat(key, val);
	}

	//-----------------------------
	/// データ格納
	//-----------------------------
	/**
	 * @param key ストア先キー
	 * @param val 格納データ
	 * @param isUsedDebug デバッグ用にキーを変更するかどうか
	 * */
	public static void SetString(string key, string val, bool isUsedDebug = true)
	{
		// キーの変更.
		if(isUsedDebug)
		{
			// With isUsedDebug false the raw key is used. This gives the same result today,
			// because ConvertKey returns the key unchanged.
			key = ConvertKey(key);
		}
		
		PlayerPrefs.SetString(key, val);
	}
	
	//-----------------------------
	/// データ取得
	//-----------------------------
	/**
	 * @param key テータキー
	 * @param val キーが見つからない場合のデフォルト値
	 * */
	public static int GetInt(string key, int val = 0)
	{
		// キーの変更.
		key = ConvertKey(key);
		
		return PlayerPrefs.GetInt(key, val);
	}

	//-----------------------------
	/// データ取得
	//-----------------------------
	/**
	 * @param key テータキー
	 * @param val キーが見つからない場合のデフォルト値
	 * */
	public static float GetFloat(string key, float val = 0)
	{
		// キーの変更.
		key = ConvertKey(key);
		
		return PlayerPrefs.GetFloat(key, val);
	}

	//-----------------------------
	/// データ取得
	//-----------------------------
	/**
	 * @param key テータキー
	 * @param def キーが見つからない場合のデフォルト値
	 * @param isUsedDebug デバッグ用にキーを変更するかどうか
	 * */
	public static string GetString(string key, string def = null, bool isUsedDebug = true)
	{
		// キーの変更.
		if(isUsedDebug)
		{
			key = ConvertKey(key);
		}
		
		return PlayerPrefs.GetString(key, def);
	}

	//-------------------------------
	/// キーの存在チェック
	//-------------------------------
	public static bool HasKey(string key)
	{
		// キーの変更.
		key = ConvertKey(key);
		
		return PlayerPrefs.HasKey(key);
	}

	//-----------------------------
	/// データ保存
	//-----------------------------
	public static void Save()
	{
		// Writes preferences to disk. Values set without Save may be lost if the process is
		// killed.
		PlayerPrefs.Save();
	}

	//-------------------------------
	// すべてのキーを削除.
	//-------------------------------
	public static void DeleteAll()
	{
		// Removes every PlayerPrefs entry of the app, not only keys written through this class.
		PlayerPrefs.DeleteAll();
	}
	
	//-------------------------------
	// キーを変更する.発表版ではそのまま.
	//-------------------------------
	private static string ConvertKey(string baseKey)
	{
		// Returns the key as is. Changing this would orphan every value already stored under the
		// old keys.
		return baseKey;
	}
}
