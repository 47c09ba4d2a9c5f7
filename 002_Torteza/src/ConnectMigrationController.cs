/*
 * Runs the account-migration and profile requests to the Connect service and reports their results
 * through public flags. Each Request method sets up the shared ApiConnect and registers a
 * completion callback. Update then advances a state machine once per frame. It pumps the request
 * until it finishes or fails, runs the callback, and the callback may move to another wait: the
 * opened view for migration-key creation, or the re-login for migration data. Callers poll isDone,
 * isError or IsEndRequet and read GetMailAddr or GetMigrationKey. These flags are only ever set to
 * true in this class.
 */
using System;
using System.Collections;
using UnityEngine;
using Torteza.Utility;
using Torteza.Net;
using RalviVo;
using Gui;
using Web;

public class ConnectMigrationController : MonoBehaviour
{

	/// <summary> 状態 </summary>
	private enum	State
	{
		None			= 0,
		WaitRequest,
		EndRequest,
		WaitOpenView,
		EndOpenView,
		WaitLogin,
		EndLogin,
	}
	
	//-----------------------------
	// フィールド
	//-----------------------------
	/// <summary> 通信用 </summary>
	private ApiConnect						connectApi;

	/// <summary> 状態 </summary>
	private State							state;
	
	/// <summary> 通信終了コールバック </summary>
	private System.Action					callbackEndRequest;
	/// <summary> 画面表示終了コールバック </summary>
	private System.Action					callbackEndOpenView;
	/// <summary> ログイン終了コールバック </summary>
	private System.Action					callbackEndLogin;
	
	/// <summary> 移行キー </summary>
	private string							migrationKey;
	/// <summary> 次に遷移するURL </summary>
	private string							nextUrl;
	/// <summary>
	/// When true, nextUrl goes to OpenMainView unchanged; when false, it is first resolved through
	/// LayoutUrl.GetUrl.
	/// </summary>
	private bool							isNextUrlLocal;
	/// <summary> ログイン用ID </summary>
	private string							encId;
	/// <summary> ログイン用パスワード </summary>
	private string							encPw;
	/// <summary> メールアドレス </summary>
	private string							mailaddr;

	//-----------------------------
	// プロパティ
	//-----------------------------
	/// <summary> WebView表示かどうか </summary>
	public bool								isWebFlag		{	get;	set;	}
	/// <summary> エラー発生かどうか </summary>
	public bool								isError			{	get;	set;	}
	/// <summary> 完了したかどうか </summary>
	public bool								isDone			{	get;	set;	}
	/// <summary> 送信したメールアドレス </summary>
	public string							sendMail		{	get;	set;	}

	/// <summary>
	/// インスタンスの取得.
	/// </summary>
	private static ConnectMigrationController instance		= null;
	/// <summary>
	/// Returns null until some instance's Start has run; if several instances start, the last one
	/// wins.
	/// </summary>
	public static ConnectMigrationController GetInstance()
	{
		return	instance;
	}

	//-----------------------------
	// MonoBehaviourの継承メソッド
	//-----------------------------
	/// <sumamry> 初期化 </sumamry>
	public void Start()
	{
		instance		= this;
		connectApi		= new ApiConnect();
	}
	/// <sumamry> 更新 </sumamry>
	public void Update()
	{
		// Only one wait state is active at a time, and each Set method overwrites it. The End
		// states do nothing, so the controller stays idle there until another request is made.
		switch(state)
		{
		case State.None:
			// なし
			break;
		
		case State.WaitRequest:
			
			// 通信完了を待つ
			connectApi.Process();
			
			// The wait also ends when the connection state is STATE_ERROR, not only when IsDone is set.
			if(connectApi.IsDone || connectApi.State == ApiConnect.STATE_ERROR)
			{
				// State is moved off WaitRequest before the callback runs. If the callback chains
				// a new request through SetCallbackEndRequest, state is back at WaitRequest when
				// the check below runs.
				state   = State.EndRequest;
				
				if(callbackEndRequest != null)
				{
					callbackEndRequest();
					
					// コールバック処理の中でコールバックメソッドが指定されたかどうか
					if(state != State.WaitRequest)
					{
						// Cleared only when no further request was chained. A chained request must
						// keep its newly stored callback for the next pass.
						callbackEndRequest		= null;
					}
				}
			}
			break;
		case State.EndRequest:
			// なし
			break;
			
		case State.WaitOpenView:
			// 通信完了を待つ
			
			if(!LayoutManager.GetInstance().IsLoading((int)LayoutManager.GUI_KIND.PASSING))
			{
				// Waits until the PASSING layout has finished loading.
				state			= State.EndOpenView;
				
				if(callbackEndOpenView != null)
				{
					callbackEndOpenView();
					callbackEndOpenView		= null;
				}
			}
			break;
		
		case State.WaitLogin:
			
			// 通信完了を待つ
			if(Controller.CheckLogin(true))
			{
				// CheckLogin(true) returns true at once if a session ID exists, and otherwise when
				// the login request finishes, successful or not.
				state			= State.EndLogin;
				
				if(callbackEndLogin != null)
				{
					callbackEndLogin();
					callbackEndLogin		= null;
				}
			}
			break;
		
		case State.EndLogin:
			// なし
			break;
			
		default:
			break;
	
		}

	}
	
	/// <summary> ConnectプロフィールAPI呼び出し </summary>
	public void RequestGetConnectProfile(bool isweb = true)
	{
		// Without a session the method returns at once. State and flags are left unchanged, so no
		// callback ever sets isDone or isError for this call.
		if(!Controller.CheckLogin())
		{
			return;
		}

		// 通信実行
		connectApi.Init(ApiUrl.API_ID.CONNECT_GET_PROFILE, true);
		connectApi.SetConnectApiMode(true);
		connectApi.SetAlertDisplay(false);
		connectApi.AddPostParam	("connectId",			Controller.LoginID);
		connectApi.AddPostParam	("connect_session_id",			Controller.ConnectSessionID);
		connectApi.Start		();
		
		// 通信終了コールバック
		SetCallbackEndRequest(CallbackEndGetProfile);
		
		isWebFlag			= isweb;
	}

	/// <summary> Connectアドレスの編集 </summary>
	public void RequestEditProfile(string mail, bool isweb = true)
	{
		if(!Controller.CheckLogin())
		{
			return;
		}

		// 通信実行
		connectApi.Init(ApiUrl.API_ID.CONNECT_EDIT_PROFILE, true);
		connectApi.SetConnectApiMode(true);
		connectApi.SetAlertDisplay(false);
		connectApi.AddPostParam	("connect_session_id",			Controller.ConnectSessionID);
		connectApi.AddPostParam	("mail_address",			mail);
		connectApi.Start		();
		
		// 通信終了コールバック
		SetCallbackEndRequest(CallbackEndEditProfile);
		
		isWebFlag			= isweb;
		// Kept so that CallbackEndEditProfile can copy the sent address into mailaddr when the
		// server accepts it.
		sendMail			= mail;
	}



	/// <summary> 移行キー作成の要求 </summary>
	public void RequestCreateMigrationKey(string _nextUrl = null, bool _isNextUrlLocal = false, bool isweb = false)
	{
		if(!Controller.CheckLogin())
		{
			return;
		}

		// 通信実行
		connectApi.Init(ApiUrl.API_ID.CONNECT_CREATE_MIGRATION_KEY, true);
		connectApi.SetConnectApiMode(true);
		connectApi.SetAlertDisplay(false);
		connectApi.AddPostParam	("connectAppId",			ConnectPlatform.GetConnectAppId().ToString());
		connectApi.AddPostParam	("connectSessionId",			Controller.ConnectSessionID);
		connectApi.Start		();
		
		// A null nextUrl means the callback opens no view.
		nextUrl				= _nextUrl;
		isNextUrlLocal		= _isNextUrlLocal;

		// 通信終了コールバック
		SetCallbackEndRequest(CallbackEndCreateMigrationKey);
		
		isWebFlag			= isweb;
	}
	
	/// <summary> 通信終了チェック </summary>
	public bool IsEndRequet()
	{
		// True only between request completion and any state change a callback makes. After the
		// key-creation callback chains a view wait, for example, this returns false.
		if(state == State.EndRequest)	return	true;
		return	false;
	}

	/// <summary> プロフィール取得のコールバックメソッド</summary>
	private void CallbackEndGetProfile()
	{
		// A failed request has no profile to read: it is reported as an error.
		if(connectApi.State != ApiConnect.STATE_SUCCESS)
		{
			// On this path isDone stays false, so callers must check isError as well.
			isError			= true;
			return;
		}

		// メールアドレスの取得
		mailaddr = GetMailAddressFromResponse();
		// mailaddr can be null here even though isDone is set, for example when the response has
		// an errCode.
		isDone			= true;		
	}
	public string GetMailAddr()
	{
		return	mailaddr;
	}
	/// <summary> プロフィール編集のコールバックメソッド</summary>
	private void CallbackEndEditProfile()
	{
		IDictionary responseDict = (IDictionary)MiniJSON.Json.Deserialize(connectApi.ResponseJson);
		
		// ログイン情報のチェック
		if(responseDict.Contains("result"))
		{
			// Success is judged only by the presence of a "result" key in the response.
			mailaddr = sendMail;
		}
		else
		{
			isError			= true;
		}
		
		// Set on both outcomes, so isError is what tells them apart.
		isDone			= true;
	}



	/// <summary> 移行キー作成のコールバックメソッド</summary>
	private void CallbackEndCreateMigrationKey()
	{
		IDictionary responseDict = (IDictionary)MiniJSON.Json.Deserialize(connectApi.ResponseJson);
		
		// アカウント取得
		if(responseDict.Contains("migrationKey"))
		{
			// If the response has no migrationKey, the key from an earlier request is kept.
			migrationKey = responseDict["migrationKey"].ToString();
		}
		
		if(nextUrl != null)
		{
			if(isNextUrlLocal)
			{
				LayoutManager.GetInstance().OpenMainView(nextUrl, false, null);
			}
			else
			{
				LayoutManager.GetInstance().OpenMainView(LayoutUrl.GetUrl(nextUrl), true, null);
			}
		}

		// Webページの場合はコールバックを指定して、提示を続ける
		if(isWebFlag)
		{
			// In web mode isDone is never set on this path. The flow ends by passing the key to
			// the page's script once the view has loaded.
			SetCallbackOpenView(CallbackOpenedMigrationView);
		}
		else
		{
			isDone			= true;
		}
	}
	/// <summary> 移行キーの取得 </summary>
	public string GetMigrationKey()
	{
		return	migrationKey;
	}

	/// <summary> 移行畫面遷移後のコールバック </summary>
	private void CallbackOpenedMigrationView()
	{
		float						callTime		= 0.0f;
		// Android の HardwareAcceleration が有効の場合は、畫面表示からの遅延実行が必要
		if(NativeSystemInfo.GetInstance().IsEnabledHardwareAcceleration())
		{
			callTime					= 0.5f;
		}
		// Backslashes are escaped before quotes, so the backslashes added for quotes are not
		// doubled. For example, a key a"b becomes a\"b, giving setMigrationKey("a\"b"). A null key
		// is sent as an empty string.
		string						escapedKey		= (migrationKey ?? string.Empty).Replace("\\", "\\\\").Replace("\"", "\\\"");
		LayoutManager.GetInstance().CallWebPartsJavaScript((int)LayoutManager.GUI_KIND.PASSING, "setMigrationKey(\"" + escapedKey + "\")", callTime);
	}
	
	//=============================
	// 移行キーからの移行処理.
	//=============================
	public void RequestGetMigrationData(string key, bool isweb = false)
	{
		// Unlike the other requests, this one does not require a login, only a non-empty key.
		if(string.IsNullOrEmpty(key))		return;

		// 通信実行
		connectApi.Init(ApiUrl.API_ID.CONNECT_GET_MIGRATION_DATA, true);
		connectApi.SetConnectApiMode(true);
		connectApi.SetAlertDisplay(false);
		connectApi.AddPostParam	("migrationKey",			key);
		connectApi.AddPostParam	("connectAppId",			ConnectPlatform.GetConnectAppId().ToString());
		connectApi.Start();
		
		isWebFlag			= isweb;
		// 通信終了コールバック
		SetCallbackEndRequest(CallbackEndGetMigrationData);
	}
	/// <summary> 移行キー取得のコールバックメソッド</summary>
	private void CallbackEndGetMigrationData()
	{
		LayoutManager.GetInstance().CloseIndicator();
		// On success the steps run in this order: overwrite the saved file, clear the in-memory
		// login, put the migrated id and password into memory, then log in. The clearing nulls
		// both the account slots and the session ID. So SetLoginData must come after it, and
		// StartLogin then uses the migrated account.
		IDictionary responseDict = (IDictionary)MiniJSON.Json.Deserialize(connectApi.ResponseJson);
		
		// ログイン情報のチェック
		if(connectApi.State == ApiConnect.STATE_SUCCESS)
		{
			////アカウント取得
			encId			= responseDict["encId"].ToString();
			encPw			= responseDict["encPw"].ToString();
			////セッション取得
			string sessionId = responseDict["sessionId"].ToString();
			
			//アカウントデータ保存
			Controller.SaveLoginDataOverWrite(new string[]{encId, encPw});
			
			//現在の読み込みアカウントクリア
			Controller.ClearCurrentLoginData();
			
			//保存したデータを再度読み込み
			Controller.SetLoginData(new string[]{encId, encPw});
			
			//ログインAPI呼び出し
			Controller.StartLogin();
			
			//ログイン完了に達したかを、判定する状態を設定する
			SetCallbackEndLogin(CallbackEndMigrationLogin);
		}
		else if(isWebFlag)
		{
			LayoutManager.GetInstance().CloseIndicator();
			// In web mode a failure is shown as an alert and isError is not set.
			LayoutManager.GetInstance().OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.MIGRATION_ERROR));
		}
		else 
		{
			isError			= true;
		}
	}
	
	/// <summary> ここで移行の完了が保証されている </summary>
	private void CallbackEndMigrationLogin()
	{
		// Runs whenever the login request finishes, whether it succeeded or failed. The outcome
		// can be read from Controller.GetLoginErrorState.
		if(isWebFlag)
		{
			LayoutManager.GetInstance().CloseIndicator();
			LayoutManager.GetInstance().OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.MIGRATION_OK));
		}
		else
		{
			isDone			= true;
		}
	}

	/// <summary>
	/// The profile is expected under the current LoginID as a key. It returns null on an errCode, a
	/// missing profile or a mailAddress that is not a string.
	/// </summary>
	private string GetMailAddressFromResponse()
	{
		IDictionary responseDict = (IDictionary)MiniJSON.Json.Deserialize(connectApi.ResponseJson);
		
		// エラーチェック
		if(responseDict.Contains("errCode"))
		{
			return		null;
		}
		
		// プロフィール情報
		if(responseDict.Contains(Controller.LoginID))
		{
			IDictionary profile = responseDict[Controller.LoginID] as IDictionary;
			if(profile != null)
			{
				return		profile["mailAddress"] as string;
			}
		}
		
		return		null;
	}

	//=============================
	//		汎用処理
	//=============================
	/// <summary>次の状態の登録</summary>
	public void SetCallbackEndRequest(System.Action callback)
	{
		// Puts the controller into WaitRequest. Update runs the callback once the request ends.
		state				= State.WaitRequest;
		callbackEndRequest	= callback;
	}
	/// <summary>次の状態の登録</summary>
	public void SetCallbackOpenView(System.Action callback)
	{
		state				= State.WaitOpenView;
		callbackEndOpenView = callback;
	}
	/// <summary>次の状態の登録</summary>
	public void SetCallbackEndLogin(System.Action callback)
	{
		state				= State.WaitLogin;
		callbackEndLogin	= callback;
	}
}
