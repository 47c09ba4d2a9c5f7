/*
 * Wraps a single API request and keeps its progress and result for a caller that polls it. The
 * caller calls Init, which picks the URL and resets state and parameters, then may add parameters,
 * switch to connect-API mode or extend the URL, and then calls Start. Start adds default
 * parameters and issues Http.Request with one of two callback sets. Those callbacks parse the JSON
 * reply into State, ResponseCode and ResponseJson. Process is then called repeatedly: while the
 * request is in error it opens alert pages, reports failure details to the main web view, and
 * reads the user's "retry" or "end" answer, setting IsDone when finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using RalviVo;          // ブリッジシステム用Account
using Torteza.Net;          // ネット系
using Gui; 
using Web; 

using Ionic.Zip;

namespace Torteza.Net {
	public class ApiConnect {
		
		/** ステート定義 */
		public const int STATE_NONE = 0;		/** HTTP無し */
		/// <summary>
		/// State moves from NONE to START in Init or Restart, to CONNECTING in Start, then to
		/// SUCCESS or ERROR in the HTTP callbacks; Cancel also forces ERROR.
		/// </summary>
		public const int STATE_START = 1;		/** HTTP開始 */
		public const int STATE_CONNECTING = 2;	/** HTTP通信中 */
		public const int STATE_SUCCESS = 3;		/** HTTP通信完了　成功 */
		public const int STATE_ERROR = 4;		/** HTTP通信完了　失敗 */
		
		/** ResponseCode用定義 */
		public const int RESPONSE_CODE_SERVERERROR     = 500; // サーバーエラー
		public const int RESPONSE_CODE_VERSIONUP       = 426; // バージョンアップ
		public const int RESPONSE_CODE_MAINTENANCE     = 503; // メンテナンス
		public const int RESPONSE_CODE_UNLAWFULACCESS  = 400; // 不正アクセス
		public const int RESPONSE_CODE_SESSIONERROR    = 401; // セッションエラー
		public const int RESPONSE_CODE_SERVICEEND      = 410; // サービスの終了
		public const int RESPONSE_CODE_SUCCESS         = 200; //
		/// <summary>
		/// NONE and NETWORKERROR are local values that no server sends; the others are HTTP
		/// statuses, except that error bodies can also supply an errorCode of their own.
		/// </summary>
		public const int RESPONSE_CODE_NONE			   = 0;
		public const int RESPONSE_CODE_NETWORKERROR    = -1; // ネットワークエラー
		
		/** 通信管理用 */
		private IHttpData		HttpObj;
		
		/** コネクタ共通 */
		private Dictionary<string, object> postParam = new Dictionary<string, object>();
		private Dictionary<string, object> getParam = new Dictionary<string, object>();
		public bool IsDone { get; private set; }				// 実行終了フラグ
		public int State { get; private set; }					// ステート(進行状態)
		private string SendUrl; 								// 送信先のアドレス
		private ApiUrl.API_ID apiID;							// API種類
		
		public bool resultCode { get; private set; }			// 送信結果
		public string ResponseJson { get; private set; }			// サーバーからのリスポンス
		public int ResponseCode { get; private set; }			// サーバーからのレスポンスコード
		public HttpStatus ResponseStatus { get; private set; }		// 送信結果詳細
		private bool dispError;									// エラー処理管理
		private bool alertDisplay;								// アラート表示するかどうか
	
		/// <summary>
		/// Rebuilt by CreateNonce on each Init and sent as the "nonce" post parameter.
		/// </summary>
		private string nonce;									// ランダム文字列
		
		private bool connectAPI;           // IsConnect APIかどうか判定フラグ true : IsConnnect
		
		/// <summary>
		/// When nonzero, a successful connect-API reply is still treated as an error with this
		/// value as ResponseCode.
		/// </summary>
		private int connectDebugErrorCode;
		
		private bool isAutoRetry;//通信を自動リトライするかどうか
		
		/// <summary>
		/// Copied onto the request handle in Start.
		/// </summary>
		private bool isOverrideSession = true;//セッショントークンを上書きするかどうか
		
		/// <summary>
		/// Invoked by Process just before Restart when the user chooses retry.
		/// </summary>
		private System.Action<ApiConnect> callbackRetry;//コールバックリトライ関数（自動リトライしない場合に使う）
		
		/// <summary>
		/// Set when the generic connection-error alert opens; it makes Process send the failure
		/// details to the main web view once that view has loaded.
		/// </summary>
		private bool hasAlertInfo = false;                // 通信エラーAPI情報を保持しているかどうかのフラグ
		
		public ApiConnect () {
			IsDone = false;
			State = STATE_NONE;
			dispError = false;
			SendUrl = string.Empty;
			alertDisplay = true;
			
			ResponseCode = RESPONSE_CODE_NONE;  // 0 none
			ResponseStatus = HttpStatus.NONE;
			connectAPI = false;
			connectDebugErrorCode = 0;	
			resultCode = false;
			isAutoRetry = true;
			callbackRetry = null;
			hasAlertInfo = false;
		}

		/// <summary>
		/// Must precede the other setup calls, because it clears connectAPI, the parameters and
		/// SendUrl. Calling SetConnectApiMode or AddUrl before it would be undone.
		/// </summary>
		public bool Init(ApiUrl.API_ID _apiID, bool _isAutoRetry = true) {
			bool    bRet = false;
			bool    IsConnecting = false;
			
			apiID = _apiID;
			isAutoRetry = _isAutoRetry;
			
			resultCode = false;
			
			callbackRetry = null;
			hasAlertInfo = false;

			if (State == STATE_CONNECTING) {
				IsConnecting = true;
			}
			else {
				IsConnecting = true;
			}
			
			if (IsConnecting) {
				SendUrl 		= ApiUrl.GetUrl(apiID);
				bRet 			= true;
				State 			= STATE_START;
				
				IsDone 			= false;

				dispError 		= false;
				ResponseCode 	= RESPONSE_CODE_NONE;
				ResponseStatus 	= HttpStatus.NONE;
				
				connectAPI 			= false;
				connectDebugErrorCode = 0;
				
				ClearGetParam();
				ClearPostParam();
			}
			// A new nonce is made on every Init, so two requests on one instance send different
			// values.
			CreateNonce();
			return bRet;
		}

		public bool Start() {
			bool   bRet = false;
			
			if (State == STATE_START) {
				string apiUrl = this.SendUrl;
				// Defaults are added only when "format" is absent. A Restart reuses the stored
				// postParam, so the retried request resends the same nonce and session values.
				if (postParam.ContainsKey("format") == false) {
					postParam.Add("format", "json");
					postParam.Add("nonce", nonce);
					// Account にログインユーザー ID を登録してから、通信できるように変更
					postParam.Add("opensocial_viewer_id", Controller.LoginID);
					
					//connect_session_token
					if (postParam.ContainsKey("connect_session_token") == false) {
					postParam.Add("connect_session_token", Controller.ConnectSessionID);
					}
					
					// Device and version fields and the "bk" query value are added only for normal
					// API calls, not in connect-API mode.
					if (!connectAPI) {
						if (postParam.ContainsKey("uuid") == false) {
							postParam.Add("uuid", NativeSystemInfo.GetInstance().GetUUID());
						}
						if (postParam.ContainsKey("device-model") == false) {
							postParam.Add("device-model", SystemInfo.deviceModel);
						}
						if (postParam.ContainsKey("sr-version") == false) {
							postParam.Add("sr-version", AppConfig.bundleVersion);
						}
						if (postParam.ContainsKey("webview-version") == false){
							postParam.Add("webview-version", LayoutManager.GetInstance().GetWebViewVersion());

						}				

						// マルチログイン対応でブリッジキー@キー毎に環境作成
						if (getParam.ContainsKey("bk") == false && GameManager.bridgeKey != null && GameManager.bridgeKey != "") {
							getParam.Add("bk", GameManager.bridgeKey);
						}
					}
				}
				
				// Post parameters go into dicUrl and get parameters into dicData, each a new
				// dictionary. Later Add calls therefore do not alter the dictionaries already
				// handed to Http.Request.
				Dictionary<string, object> dicUrl  = new Dictionary<string, object>();
				Dictionary<string, object> dicData = new Dictionary<string, object>();	

				foreach (string key in postParam.Keys) {
					dicUrl.Add(key, postParam[key]);
				}
				foreach (string key in getParam.Keys) {
					dicData.Add(key, getParam[key]);
				}
				
				IHttpData httpData;
				// In connect-API mode the request passes true for auto retry, whatever isAutoRetry
				// holds.
				if (connectAPI) {
					httpData = Http.Request(apiUrl, dicData, dicUrl, callbackConnectApiHttpConnectSuccess, 
						callbackConnectApiHttpConnectProcess, callbackConnectApiHttpConnectError, true);
				}
				else {
					httpData = Http.Request(apiUrl, dicData, dicUrl, callbackHttpConnectSuccess,
						callbackHttpConnectProcess, callbackHttpConnectError, this.isAutoRetry);
				}
				
				// The handle is kept in HttpObj, so Cancel can abort a request started here.
				HttpObj = httpData;
				httpData.IsOverrideSession = this.isOverrideSession;

				// dispError is cleared so that a failure of this request can show its alert again.
				IsDone = false;
				dispError = false;
				State = STATE_CONNECTING;
				
				bRet = true;
			}
			return bRet;
		}

		/// <summary>
		/// Keeps the URL and both parameter sets from the first Start and resends them. It is used
		/// by Process on a "retry" answer.
		/// </summary>
		public bool Restart() {
			HttpObj = null;
			State = STATE_START;
			ResponseJson = null;
			ResponseCode = RESPONSE_CODE_NONE;
			
			ResponseStatus = HttpStatus.NONE;
			
			Resources.UnloadUnusedAssets(); // メモリ確保を防ぐためClose時に　Unload 実施 20130411
			
			return Start();
		}

		/// <summary>
		/// Leaves the request in ERROR with code 400 and IsDone false. A later Process call with
		/// alerts enabled therefore opens the unlawful-access page.
		/// </summary>
		public void Cancel() {
			
			if (HttpObj != null) {
				Http.CancelRequest(HttpObj);
			}			
			HttpObj = null;
			
			State = STATE_ERROR;
			ResponseJson = null;
			ResponseCode = RESPONSE_CODE_UNLAWFULACCESS;
			
			ResponseStatus = HttpStatus.ERROR_APP;
			
			Resources.UnloadUnusedAssets(); // メモリ確保を防ぐためClose時に　Unload 実施 20130411
		}
		
		/// <summary>
		/// Overwrites SendUrl from apiID, so it belongs after Init and before any AddUrl.
		/// </summary>
		public void SetConnectApiMode(bool isUrlConnectApi = false) {
				connectAPI = true;
			
			if (isUrlConnectApi) {
				SendUrl = ApiUrl.GetApiConnectUrl(apiID);
			}
			else {
				SendUrl = ApiUrl.GetConnectUrl(apiID);
			}
		}
		
		/*デバグ用*/
		public void SetConnectApiErrorCode(int errCode){
			connectDebugErrorCode = errCode;	
		}
		
		/** ネット接続エラー時のアラートを表示させるかどうか **/
		public void SetAlertDisplay(bool flg) {
			alertDisplay = flg;		
		}
			
		/** アラートを表示するかどうかの取得 **/
		public bool GetAlertDisplay() {
			return alertDisplay;
		}
		
		/** セッショントークンを上書きするかどうか **/
		public void SetOverrideSession( bool flg ) {
			this.isOverrideSession = flg;
		}
		
		/** コールバックリトライ関数をセットする　**/
		public void SetCallbackRetry(System.Action<ApiConnect> action) {
			callbackRetry = action;
		}

		// 乱数作成
		private void CreateNonce() {
			
			int time = (int)(Time.time * 1000.0f);
			int rand = new System.Random().Next(65536);
			
			nonce = System.DateTime.Now.ToString("yyyyMMddHHmmss");
			nonce += time.ToString();
			nonce += rand.ToString();
		}
		
		/**
		* ここからグローバルに動作する
		*/
		public void Process() {
			
			LayoutManager web = LayoutManager.GetInstance();

			// Does nothing unless the request failed and is not finished. After a retry, State
			// becomes CONNECTING and these checks stop until the next failure.
			if (IsDone == false
				&& State == STATE_ERROR) {
				
				if (alertDisplay) { 
					// Each of these specific codes opens its page only once, guarded by dispError.
					// These branches read no WebViewInput, so IsDone stays false after the alert.
					if(ResponseCode == RESPONSE_CODE_VERSIONUP){
						if (dispError == false) {
							web.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.CONNECT_VERSIONUP));
							dispError = true;
						}
					}else if(ResponseCode == RESPONSE_CODE_MAINTENANCE){
						if (dispError == false) {
							web.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.CONNECT_MAINTENANCE));
							dispError = true;
						}
					}else if(ResponseCode == RESPONSE_CODE_UNLAWFULACCESS){
						if (dispError == false) {
							web.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.CONNECT_UNLAWFULACCESS));
							dispError = true;
						}
					}else if(ResponseCode == RESPONSE_CODE_SESSIONERROR){
						if (dispError == false) {
							web.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.CONNECT_SESSIONERROR));
							dispError = true;
						}
					}else if(ResponseCode == RESPONSE_CODE_SERVICEEND){
						// Like the other codes, the service end page is opened only once.
						// ResponseJson can be null here if the error reply had no body.
						Dictionary<string, object> dict = MiniJSON.Json.Deserialize(ResponseJson) as Dictionary<string, object>;
						// The page is opened only if the reply holds a "location" entry, whose
						// URL-escaped value is decoded first.
						if (dict != null && dispError == false) {
							dispError = true;
							// 画面遷移情報があるか
							if (dict.ContainsKey("location")) {
							    string url = WWW.UnEscapeURL(dict["location"].ToString());
								web.OpenAlert(url);
							}
						}
					}else{
						// 通信エラーAPI情報を送信
						if (hasAlertInfo) {
							// Sending waits until the main web view has loaded; until then Process
							// keeps checking on each call.
							if (web.IsLoadFinish(WebView.WEBVIEW_MAIN)) {
								
								// Sends the enum values as integers. For example, apiID 5, code -1
								// and status 3 give "setAlertInfo(5, -1, 3)".
								string script = "setAlertInfo(" + (int)apiID + ", " 
										+ ResponseCode + ", "
										+ (int)ResponseStatus + ")";
								
								web.CallWebPartsJavaScript(WebView.WEBVIEW_MAIN, script, -0.1f);
					
								hasAlertInfo = false;
							}
						}
						
						if (dispError == false) {
							dispError = true;
							
							// A timeout opens its own page and leaves hasAlertInfo unset, so only
							// connection-error failures are reported through setAlertInfo.
							if (IsTimeOut()) {
								web.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.API_TIMEOUT));
							}
							else {
								web.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.CONNECT_ERROR));
								hasAlertInfo = true;
							}
						}
						else if (web.WebViewInput != null) {
							
							// Any answer from the web view clears dispError. If the answer is
							// neither "retry" nor "end", the alert is opened again on the next
							// call.
							dispError = false;
							
							if (string.Compare( web.WebViewInput, "retry") == 0) {
								
								if (callbackRetry != null) {
									callbackRetry(this);
								}
								
								// Clears the main view and shows the indicator around Restart, and
								// disables the footer while the request runs again.
								web.OpenMainView(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.EMPTY));
								
								Restart();
								web.OpenIndicator();
								
								//ngui系もロック
								SephiNguiFooter.SetEnabled(false);
								
								web.WebViewInput = null;
								
							}
							else if (string.Compare(web.WebViewInput, "end") == 0) {
								IsDone = true;
								web.WebViewInput = null;
							}
						}
					}
				} else {
					// With alerts off, an error finishes the request at once; the caller must
					// check State and ResponseCode itself.
					dispError = false;	// デバグ用
					IsDone = true;
				}
			}
		}

		/**
		* Http通信で Dictionary<string, string> での送信が必要な場合が存在するので
		* そのための処理データ作り
		*/
		public void AddPostParam(string key, object value) {
			// Replaces an existing key; null values are stored as given.
			postParam[key] = value;
		}
		public void ClearPostParam() {
			postParam.Clear();
		}

		/**
		* Http通信で Dictionary<string, string> での送信が必要な場合が存在するので
		* そのための処理データ作り
		*/
		public void AddGetParam(string key, object value) {
			// Null values are skipped, so an existing entry under that key is left unchanged.
			if (value == null) {
				return;
			}
			getParam[key] = value;
		}
		public void ClearGetParam() {
			getParam.Clear();
		}

		/**
		* url 追加
		*/
		public void AddUrl(string url) {
			// Appends a path segment with a slash, for example base "/api" plus "user" gives
			// "/api/user".
			SendUrl += "/" + url;
		}

		/**
		* レスポンスコード解析
		* ※主としてIsConnect向け
		* jsonResponseをパースして、成功　ならば、true
		*/
		private bool CheckConnectApiResultCode(string jsonResponce) {
			// Success is a "result" of true or 1, an "errCode" of 0, or a dictionary with neither
			// key. A reply that is not a dictionary, or that throws while parsing, counts as
			// failure.
			bool    bRet = false;
			
			try {
				IDictionary dict = MiniJSON.Json.Deserialize(jsonResponce) as IDictionary;
				if (dict != null) {	
					// SR2のスコアランキング表示のAPIでは　"result" ではなく　"errCode"  で成功失敗を返している
					if (dict.Contains("result")) {
						bRet = JsonAccessor.TryGetValueJ(dict, "result", false);
						if (!bRet) {
							bRet = JsonAccessor.TryGetValueJ(dict, "result", 0) == 1;
						}
						
					}
					else if (dict.Contains("errCode")) {
						int errCode = JsonAccessor.TryGetValueJ(dict, "errCode", 1);
						if (errCode == 0) {
							bRet = true;
						}
						else {
							// IsConnect への接続が失敗した。
							bRet = false;
						}
					}
					else {
						bRet = true;
					}
				}
			}
			catch (System.Exception) {
				// 失敗してるので何もしない
				return bRet;
			}
			return bRet;
		}
		
		/***
		*  errCodeを取得して返す
		*/
		private int GetConnectApiErrorCode(string jsonResponce) {
			
			int errCode = 0;
			
			// Returns 0 when the key is missing, so a failed connect-API call can leave
			// ResponseCode at 0 and reach the generic error branch of Process.
			IDictionary dict = MiniJSON.Json.Deserialize(jsonResponce) as IDictionary;
			if (dict != null) {	
				// SR2のスコアランキング表示のAPIでは　"result" ではなく　"errCode"  で成功失敗を返している
				if (dict.Contains("errCode")) {
					errCode = JsonAccessor.TryGetValueJ(dict, "errCode", 0);
				}
			}

			return errCode;
		}

		/**
		* レスポンスコード解析
		* jsonResponseをパースして、成功　ならば、true を返す
		*/
		private bool CheckResultCode(string jsonResponce) {
			// Also sets resultCode and ResponseCode. A "result" of true gives 200 and success. A
			// false result with errorCode 1005 returns true while resultCode stays false. A false
			// result with errorCode 401 returns false with code 401, which leads to the session
			// alert. A missing errorCode, a missing "result", or a parse exception gives 500.
			bool    bRet = false;
			
			try {
				
				IDictionary dict = MiniJSON.Json.Deserialize(jsonResponce) as IDictionary;
				if (dict != null && dict.Contains("result")) {	
					resultCode = JsonAccessor.TryGetValueJ(dict, "result", false);
					
					if (resultCode == false) {
						if (dict.Contains("errorCode")) {
							ResponseCode = JsonAccessor.TryGetValueJ(dict, "errorCode", 0);
							if ( 1000 <= ResponseCode ) {
								bRet = true;
							}
						} else {
							ResponseCode = RESPONSE_CODE_SERVERERROR;
						}
					}else {
						bRet = true;
						ResponseCode = RESPONSE_CODE_SUCCESS;
					}
				}else {
					ResponseCode = RESPONSE_CODE_SERVERERROR;
				}
	
			} catch (System.Exception) {
				ResponseCode = RESPONSE_CODE_SERVERERROR;
				// 失敗してるので何もしない
				return bRet;
			}
			
			return bRet;
		}
		#region 通信終了を返す
		
		/* 通信成功　コネクトAPI */
		private void callbackConnectApiHttpConnectSuccess(IHttpData data) {
			// An empty body leaves ResponseJson as it was; the trimmed text is what gets parsed.
			if (!string.IsNullOrEmpty(data.Text)) {
				ResponseJson = string.Copy(data.Text);
			}

			if (ResponseJson != null) {
				ResponseJson = ResponseJson.Trim();
			}
			
			ResponseStatus = data.Status;
			if (connectDebugErrorCode != 0) {
				State = STATE_ERROR;
				ResponseCode = connectDebugErrorCode;
			}
			else {
				if (CheckConnectApiResultCode(ResponseJson)) {
					State = STATE_SUCCESS;
					IsDone = true;
				} else {
					State = STATE_ERROR;
					ResponseCode = GetConnectApiErrorCode(ResponseJson);
				}
			}
				
		}
		/*  通信失敗　コネクトAPI */
		private void callbackConnectApiHttpConnectError(IHttpData data) {
			State = STATE_ERROR;
			// When a body is present, CheckResultCode replaces -1 with a body-derived code or 500.
			// IsTimeOut can therefore report a timeout only for an error with an empty body.
			ResponseCode = RESPONSE_CODE_NETWORKERROR;
			ResponseStatus = data.Status;
			if (!string.IsNullOrEmpty(data.Text)) {
				ResponseJson = string.Copy(data.Text);
				CheckResultCode(ResponseJson);
			}
		}
		private void callbackConnectApiHttpConnectProcess(IHttpData data) {
		}
		/*  通信成功　*/
		private void callbackHttpConnectSuccess(IHttpData data) {
			if (!string.IsNullOrEmpty(data.Text)) {
				ResponseJson = string.Copy(data.Text);
			}
			// A true return, including an errorCode of 1000 or more, marks the request done with
			// STATE_SUCCESS. Any other result sets ERROR for Process to handle.
			if (CheckResultCode(ResponseJson)) {
				State = STATE_SUCCESS;
				IsDone = true;
			} else {
				State = STATE_ERROR;
			}
		}
		/*  通信失敗  */
		private void callbackHttpConnectError(IHttpData data) {
			State = STATE_ERROR;
			// Same handling as the connect-API error path: -1 is kept only when the error body is
			// empty.
			ResponseCode = RESPONSE_CODE_NETWORKERROR;
			ResponseStatus = data.Status;
			if (!string.IsNullOrEmpty(data.Text)) {
				ResponseJson = string.Copy(data.Text);
				CheckResultCode(ResponseJson);
			}
		}
		
		private void callbackHttpConnectProcess(IHttpData data) {
		}
		
		/*  タイムアウトチェク  */
		private bool IsTimeOut() {
			// True only for the -1 code together with the time-out status.
			if (ResponseCode == RESPONSE_CODE_NETWORKERROR) {
				if (ResponseStatus == HttpStatus.ERROR_TIME_OUT) {
					return true;
				}
			}
			return false;
		}
		#endregion
		
		/**
		* とりあえずツールから呼ぶのも込みで作れや
		*/

		public void setUrl(string url) {
			// Replaces the whole URL, including any segments added by AddUrl.
			SendUrl = url;
		}
	}
}
