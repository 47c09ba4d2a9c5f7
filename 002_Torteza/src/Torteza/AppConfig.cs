/*
 * Holds static app settings: domain tables indexed by BuildTarget, URLs built from them, cache and
 * frame-rate defaults, and a one-time server-settings fetch. The static constructor runs Init, so
 * defaults are filled before any member is read. An optional debug domain replaces the table entry
 * in GetDomain and in the resource URLs. LoadServerSetting starts a download of app_config.json
 * and registers ProcessServerSetting with Main, which reads the bgm flag and then runs and clears
 * the queued callbacks. isLowSpec checks the device once and caches the answer.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Torteza
{
	public static class AppConfig
	{
		#region Enm
		#endregion

		#region Const Property
		/// <summary>
		/// Each table has three entries, so BuildTarget must stay in 0..2 or indexing throws
		/// IndexOutOfRangeException.
		/// </summary>
		static readonly string[] DomainList = new string[]{
			"test-app.maker.example",
			"stg.service.example",
			"www.service.example"
		};

		static readonly string[] ShareDomainList = new string[]{
			"maker.example",
			"service.example",
			"service.example"
		};
		#endregion
		#region ReadWrite Property
		static string _debugDomain = null;
		#endregion

		#region ReadOnly Property
		#region OTOKORE
		public static string GetDomain(){
			// Any non-null override wins here, even an empty string, while ResourceImageURL
			// ignores an empty override.
			if(_debugDomain != null){
				return _debugDomain;
			}
			return DomainList[BuildTarget];
		}
		public static string GetShareDomain(){
			return ShareDomainList[BuildTarget];
		}
		public static void SetDebugDomain(string domain){
			_debugDomain = domain;
		}
		public static string GetDebugDomain(){
			return _debugDomain;
		}
		public static string WebResourceLastModified { get; set; }
		public static string UnityResourceLastModified { get; set; }
		public static int FrameRate { get; private set; }
		public static bool EnableStorageCache { get; private set; }
		public static int StorageCacheSize { get; private set; }
		public static bool EnableMemoryCache { get; private set; }
		public static int MemoryCacheSize { get; private set; }
		public static string ResourceWebContentsURL { get; private set; }
		#endregion

		#region URL
		public static bool IsHttps = true;
		public static readonly string[] ResourceDomainList = new string[]	{
			"test-app.maker.example",
			"stg.service.example",
			"www.service.example"
		};
		public static readonly int[] ConnectDomainList = new int[]	{
			0, 1, 2
		};
		public static string GetHttp()
		{
			if( IsHttps ) {
				return "https://";
			}
			return "http://";
		}	
		#region OTOKORE
		public static string ResourceImageURL {
			get {
				string ResourceDomain = ResourceDomainList[BuildTarget];
				if( !string.IsNullOrEmpty( _debugDomain ) ) {
					ResourceDomain = _debugDomain;
				}
				return GetHttp()+"i."+ResourceDomain;
			}
		}
		#endregion
		public static string AssetBundleExtension { get; private set; }
		// アプリ起動時に一度だけチェックする
		static bool isLoadedServerSetting = false;
		static UnityEngine.WWW wwwSetting = null;
		static DateTime settingEndTime = DateTime.MinValue;
		static List<Action> settingCallbackList = new List<Action>();

		public static string ResourceNativeDataURL {
			get {
				return ResourceImageURL + "/native";
			}
		}
		#endregion

		/// <summary>
		/// ビルドチャネル.
		/// 0: AppStore
		/// 1: Google Play
		/// 2: Dev
		/// </summary>
		/// <value>The build target.</value>
		public static int BuildTarget { get; private set; }
		public const string ResourceVersion = "1.0"; //Native data version

		/// <summary>
		/// 音楽リソースもサーバーから配信するかどうか
		/// </summary>
		/// <value><c>true</c> if this instance is enabled setting music server; otherwise, <c>false</c>.</value>
		public static bool IsEnabledSettingBgmServer { get; private set; }
		#endregion

		#region Static Method
		static AppConfig()
		{
			Init();
		}

		static void Init()
		{
			FrameRate = 30;

			EnableStorageCache = true;
			StorageCacheSize = 500 * 1024 * 1024; // 500MB
			EnableMemoryCache = false;
			MemoryCacheSize = 1024; // 1GB

			AssetBundleExtension = ".unity3d";

			WebResourceLastModified = string.Empty;
			UnityResourceLastModified = string.Empty;

			IsEnabledSettingBgmServer = false;

			BuildTarget = (int)BuildChannelNo.Dev;

			// Built once during Init, so later changes to IsHttps or the debug domain do not reach
			// it; version "1.0" becomes "1_0", giving ".../appli/1_0/Web/".
			ResourceWebContentsURL = GetHttp() + ResourceDomainList[BuildTarget] + "/appli/";
			ResourceWebContentsURL += ResourceVersion.Replace(".", "_") + "/Web/";
		}

		public static string GetPlatformFolderName()
		{
			return "android";
		}
		#endregion

		public const string bundleVersion = "1.9.25";
		public const int BundleVersionCode = 59;

		#region サーバから取得する設定
		/// <summary>
		/// サーバから取得する設定を取得する。
		/// </summary>
		public static void LoadServerSetting()
		{
			if( isLoadedServerSetting ) {
				return;
			}
			// Because this goes through ResourceImageURL, a debug domain set before this call also
			// redirects the settings download.
			string url = ResourceNativeDataURL + "/json/app_config.json";
			wwwSetting = new UnityEngine.WWW( url );
			
			Main.RegistProceses( ProcessServerSetting );
			
			// Sets the deadline that ProcessServerSetting checks; after 15 seconds the request is
			// dropped and the defaults stay.
			settingEndTime = DateTime.Now.AddSeconds( 15.0 );
			isLoadedServerSetting = true;
		}

		public static void AddCallbackServerSetting( Action callback ) {
			settingCallbackList.Add( callback );
		}

		/// <summary>
		/// Returns true once work is over: no request, a finished request (success or error), or a
		/// passed deadline; false means still waiting.
		/// </summary>
		static bool ProcessServerSetting() {
			
			bool isFinished = false;
			if( wwwSetting == null ) {
				isFinished = true;
			} else if( wwwSetting.isDone ) {
				if( string.IsNullOrEmpty( wwwSetting.error ) ) {
					var json = MiniJSON.Json.Deserialize( wwwSetting.text ) as IDictionary;
					if( json != null ) {
						// Only a bgm value above zero enables server music; on a download error or
						// unparsable JSON the value from Init stays.
						IsEnabledSettingBgmServer = JsonAccessor.TryGetValueJ( json, "bgm", 0 ) > 0;
					}
				} else {
					// 失敗したら従来の設定
				}
				// Disposing and nulling the request makes any later call take the first branch and
				// finish at once.
				wwwSetting.Dispose();
				wwwSetting = null;
				isFinished = true;
            } else if( DateTime.Now > settingEndTime ) {
				wwwSetting.Dispose();
				wwwSetting = null;
				isFinished = true;
			}
			if( isFinished ) {
				// 終わっていたらコールバックしてクリアする
				foreach( Action callback in settingCallbackList ) {
					callback();
				}
				// Clearing keeps callbacks from running twice when this method finishes again.
				settingCallbackList.Clear();
			}
			return isFinished;
		}
		#endregion
		#region World端末のスペック判定
		static bool _isFirstSpec = true;
		static bool _isLowSpec = false;

		/// <summary>
		/// 低スペック端末なら真
		/// 演算ですが初回のみ
		/// </summary>
		/// <value><c>true</c> if is low spec; otherwise, <c>false</c>.</value>
		public static bool isLowSpec {
			get {
				if( _isFirstSpec ) {
					// Either condition marks the device low spec; for example, 2048 MB of memory
					// with OS value 4.2 gives true.
					if ( SystemInfo.systemMemorySize < 1536 || NativeSystemInfo.DeviceOsValue < 4.4 ) {
                        _isLowSpec = true;
					} else {
						_isLowSpec = false;
					}
					_isFirstSpec = false;
					return _isLowSpec;
				} else {
					return _isLowSpec;
				}
			}
		}
		#endregion
	}
}
