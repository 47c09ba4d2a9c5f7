/*
 * Queues server API requests and advances them all from one shared per-frame update. Each Request
 * method builds an ApiConnect, adds its parameters, and passes it with a callback to Start. Start
 * wraps the request in an ApiProcess, adds it to processList, and registers Update with Main if
 * nothing is running. Update advances every process and removes the finished ones. When the list
 * empties, it clears isPlaying and returns true. ApiProcess adds the saved bridge key as the bk
 * GET parameter when one exists, then starts the request. It calls its callback once, with a
 * success flag and the response text.
 */
using System.Collections;
using System.Collections.Generic;
using System;

using Web;
using Torteza.Net;

public class SephiGameApi
{
	/// <summary>
	/// 処理中かどうか.
	/// </summary>
	private static bool isPlaying		= false;
	/// <summary>
	/// APIリスト.
	/// </summary>
	private static List<ApiProcess> processList = new List<ApiProcess>();
	/// <summary>
	/// 削除リスト.
	/// </summary>
	private static List<ApiProcess> removeList = new List<ApiProcess>();

	/// <summary>
	/// 通信中のAPIがあるか
	/// </summary>
	public static bool IsPlaying
	{
		get { return isPlaying; }
	}

	/// <summary>
	/// ブリッジキー要求
	/// </summary>
	public static void RequestBridgeKey()
	{
		var api = new ApiConnect();
		api.Init(ApiUrl.API_ID.SEPHI_SESSION_INFO);
		api.AddGetParam("ci" , RalviVo.Controller.LoginID);
		api.AddGetParam("si" , RalviVo.Controller.ConnectSessionID);

		api.SetAlertDisplay( false );
		// ApiProcess calls Start on this request again, but Start sends only from the start
		// state, so the request goes once, without the "bk" that ApiProcess adds.
		api.Start();
		Start(api, OnFinishBridgeKey);
	}

	/// <summary>
	/// ブリッジキー処理完了.
	/// </summary>
	/// <param name="jsonStr">Json string.</param>
	static void OnFinishBridgeKey(bool result, string jsonStr)
	{
		if( result == true ) {
			var dic = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;
			if(dic != null)
			{
				// The key is replaced only when the response parses as a dictionary with a
				// non-empty bk value; otherwise the previous key stays.
				string bridgekey = Torteza.JsonAccessor.TryGetValueJ(dic, "bk", string.Empty);
				if(!string.IsNullOrEmpty(bridgekey))
				{
					GameManager.bridgeKey = bridgekey;
				}
			}
		}
	}

	/// <summary>
	/// お知らせ数取得要求
	/// </summary>
	public static void RequestNotice()
	{
		var api = new ApiConnect();
		api.Init(ApiUrl.API_ID.NOTICE_INFO_GET);
		api.SetAlertDisplay( false );
		
		Start(api, OnFinishNotice);
	}
	
	/// <summary>
	/// お知らせ処理完了.
	/// </summary>
	/// <param name="jsonStr">Json string.</param>
	static void OnFinishNotice(bool result, string jsonStr)
	{
		if( result == true ) {
			var dic = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;
			if(dic != null)
			{
				// A missing noticeCount reads as -1.
				int noticeCount = Torteza.JsonAccessor.TryGetValueJ(dic, "noticeCount", -1);
				if(noticeCount > 0)
				{
				}
			}
		}
		else
		{
			// エラーダイアログを出すと他画面が固まる可能性アリ
		}
	}

	/// <summary>
	/// カタログデータの取得.
	/// </summary>
	/// <param name="userId">ユーザーID</param>
	public static void RequestCatalog(System.Action<bool, string> callbackFinish, string userId = null, string appCardList = null)
	{
		var api = new ApiConnect();
		api.Init(ApiUrl.API_ID.CATALOG_LIST);

		// A null or empty userId or card list is left out of the POST body.
		if(!string.IsNullOrEmpty(userId)) { api.AddPostParam("u", userId); }
		if(!string.IsNullOrEmpty(appCardList)) { api.AddPostParam("appCardVersionList", appCardList); }

		api.SetAlertDisplay(false);
		Start(api, callbackFinish);
	}

	/// <summary>
	/// カード画像セットの取得.
	/// </summary>
	public static void RequestCardImage(System.Action<bool, string> callbackFinish)
	{
		var api = new ApiConnect();
		api.Init(ApiUrl.API_ID.CATALOG_CARD_IMAGE);
		api.SetAlertDisplay(false);
		Start(api, callbackFinish);
	}

	/// <summary>
	/// カード詳細情報の取得.
	/// </summary>
	/// <param name="cardId">カードID.</param>
	public static void RequestCardDetail(System.Action<bool, string> callbackFinish, string cardId)
	{
		var api = new ApiConnect();
		api.Init(ApiUrl.API_ID.CATALOG_CARD_DETAIL);

		api.AddPostParam("cardId", cardId);

		api.SetAlertDisplay(false);
		Start(api, callbackFinish);
	}

	/// <summary>
	/// フッターバッジ情報の取得.
	/// </summary>
	/// <param name="url">遷移先URL.</param>
	public static void RequestFooterBadge(System.Action<bool, string> callbackFinish, string url, Dictionary<string, string> postParams = null)
	{
		var api = new ApiConnect();
		api.Init(ApiUrl.API_ID.FOOTER_BADGE);
		// The app version is sent as text.
		api.AddPostParam("sr-version", Torteza.AppConfig.bundleVersion);
		api.AddPostParam("nextUrl", url);

		// Extra POST parameters are added after sr-version and nextUrl.
		if(postParams != null)
		{
			foreach(KeyValuePair<string, string> pair in postParams)
			{
				api.AddPostParam(pair.Key, pair.Value);
			}
		}

		api.SetAlertDisplay(false);
		Start(api, callbackFinish);
	}

	/// <summary>
	///ボックスリストの取得.
	/// </summary>
	/// <param name="userId">ユーザーID.</param>
	public static void RequestBoxChargedAnimation(System.Action<bool, string> callbackFinish, string userId = null)
	{
		var api = new ApiConnect();
		api.Init(ApiUrl.API_ID.BOX_GACHA);

		if(!string.IsNullOrEmpty(userId)) { api.AddPostParam("u", userId); }

		api.SetAlertDisplay(false);
		Start(api, callbackFinish);
	}

	/// <summary>
	/// 各APIの実行遷移.
	/// </summary>
	static bool Update()
	{
		// Finished processes are collected first and removed after the loop, since removing from
		// processList while enumerating it would throw.
		removeList.Clear();

		foreach(ApiProcess process in processList)
		{
			bool isDone = process.Execute();
			if(isDone == true)
			{
				removeList.Add(process);
			}
		}

		foreach(ApiProcess removeProcess in removeList)
		{
			processList.Remove(removeProcess);
		}

		// Clearing isPlaying lets the next Start register Update again. For example, two requests
		// started while one is running share that one registration.
		if(processList.Count == 0)
		{
			isPlaying = false;
			return true;
		}
		return false;
	}

	/// <summary>
	/// プロセスの実行開始.
	/// </summary>
	/// <param name="con">Con.</param>
	static void Start(ApiConnect con, System.Action<bool, string> callbackFinish = null)
	{
		var process = new ApiProcess(con, callbackFinish);
		processList.Add(process);

		// Update is registered only once per run, no matter how many requests join the list.
		if(!isPlaying)
		{
			Main.RegistProceses( Update );
			isPlaying = true;
		}
	}

	/// <summary>
	/// API処理用.
	/// NOTE:ApiConnectの機能だけではプロセス増減対応しきれない為、ApiProcessクラスを作成.
	/// </summary>
	class ApiProcess
	{
		private ApiConnect api;
		private System.Action<bool, string> callbackFinish;

		public ApiProcess(ApiConnect _api, System.Action<bool, string> callback)
		{
			api	= _api;
			callbackFinish = callback;
			// The bridge key is read when the process is built, so a request made before the key
			// arrives is sent without bk.
			if( string.IsNullOrEmpty(GameManager.bridgeKey) == false ) {
				api.AddGetParam("bk", GameManager.bridgeKey);
			}


			api.Start();
		}

		public bool Execute()
		{
			api.Process();
			if(api.IsDone)
			{
				// Any state other than STATE_SUCCESS reports false, but a non-empty response is
				// still passed to the callback.
				bool isSucc = false;
				string resJson = string.Empty;

				if(api.State == ApiConnect.STATE_SUCCESS)
				{
					isSucc = true;
				}

				// A null or empty response reaches the callback as string.Empty.
				if(!string.IsNullOrEmpty(api.ResponseJson))
				{
					resJson = api.ResponseJson;
				}

				if(callbackFinish != null)
				{
					callbackFinish(isSucc, resJson);
					// Clearing the callback ensures it runs at most once.
					callbackFinish = null;
				}

				// Returning true tells Update to drop this process.
				return true;
			}
			return false;
		}
	}
}
