/*
 * Keeps the Connect login state and the locally saved account id and password. StartLogin either
 * loads saved credentials and sends a login request, or, when asked, creates a generated account.
 * CheckLogin must then be polled, for example every frame. Each poll advances the request by one
 * step, and on success it stores the session ID and login ID and saves the returned credentials to
 * the account file. The account file is looked up in a current folder and an older folder chosen
 * per platform. Its name can be switched per debug domain by SetDebugDomain.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Torteza.Utility;
using Torteza.Net;
using Gui;
using Web;

namespace RalviVo
{
	public static class Controller
	{
		public	const	int		LOGIN_ERROR_STATE_NONE						= 0;
		public	const	int		LOGIN_ERROR_STATE_NOTLOGIN					= 1;
		
		// ファイルを使い分けているけれど、発表版リリース
		// でもファイル名が異なるとログインできなくなるので、
		// ファイル名を固定にしています。
		private	const	string	accountFileName		= "RalviVo.dat";
		
		/// <summary>
		/// Number of load attempts per account file. Each failed attempt blocks the calling thread
		/// for 800 ms, so one unreadable file can stall for up to 2.4 s.
		/// </summary>
		private	const	int		RETRYCOUNT									= 3;
		
		private static	int		ErrorLoginState							= LOGIN_ERROR_STATE_NONE;
		/// <summary>
		/// Defaults to the fixed name. SetDebugDomain may swap it, and every path helper appends
		/// it.
		/// </summary>
		private	static	string	currentFileName							= accountFileName;

		//-------------------------------
		// ログインAPI通信用.
		//-------------------------------
		private	static	string	NewAccount									= null;
		/// <summary>
		/// The one request shared by login and new-account creation. It only advances when
		/// CheckLogin calls Process.
		/// </summary>
		public	static	Torteza.Net.ApiConnect ConnectApiAccount			= new ApiConnect();

		//-------------------------------
		// ログイン情報保存変数.
		//-------------------------------
		/// <summary>
		/// ログインID取得用
		/// </summary>
		public static	string	LoginID		{	get; set;	}
		/// <summary>
		/// A non-null value means logged in, and CheckLogin then returns true without touching the
		/// request.
		/// </summary>
		public  static  string  ConnectSessionID							= null;
		/// <summary>
		/// Slot 0 is the id and slot 1 the password. LoadAccountData can set this field to null,
		/// and StartLogin replaces it with an empty array.
		/// </summary>
		private	static	string[]												AccountData					= new string[2];

		public static int GetLoginErrorState()
		{
			return ErrorLoginState;
		}


		//-------------------------------
		// セッションクッキーID.
		//-------------------------------
		public static	string	cookies					{	get;	set;	}
		public static	string	cookiePhpSesIdAndroid	{	get;	set;}

		
		//-------------------------------
		// プレイ中.
		//-------------------------------
		public static	bool	isPlayingLogin		{get; private set;}


		


		//-------------------------------
		// プレイ中ログイン用メソッド.
		//-------------------------------
		public static bool CheckLogin(bool isweb = true)
		{
			// ret is true only on the poll that sees the request finish, whether it succeeded or
			// failed. The session check above covers later calls.
			bool ret = false;
			
			
			if(ConnectSessionID != null)
			{
				return	true;
			}
			
			if(!isPlayingLogin)
			{
				return	false;
			}

			// Alerts follow isweb only for this one processing step and are turned back on
			// afterwards.
			ConnectApiAccount.SetAlertDisplay(isweb);
			ConnectApiAccount.Process();
			ConnectApiAccount.SetAlertDisplay(true);

			if(ConnectApiAccount.IsDone)
			{
				// ログインリクエスト完了
				if(ConnectApiAccount.State == ApiConnect.STATE_SUCCESS)
				{
					string responseJsonText	= ConnectApiAccount.ResponseJson;
					IDictionary	responseJsonDict		= (IDictionary)MiniJSON.Json.Deserialize(responseJsonText);

					//----------------------------
					// クライアントが記録する項目.
					//----------------------------
					// Connectからのレスポンス取得.
					ConnectSessionID				= responseJsonDict["sessionId"].ToString();
					LoginID						= responseJsonDict["connectId"].ToString();
					
					// Each credential is replaced only if the response carries it; otherwise the
					// value already held is saved again.
					if(responseJsonDict["encId"] != null)
					{
						AccountData[0]	= (string)responseJsonDict["encId"];
					}
					if(responseJsonDict["encPw"] != null)
					{
						AccountData[1]	= (string)responseJsonDict["encPw"];
					}
					
					
					//アカウントデータ保存
					SaveLoginData(AccountData);

					ErrorLoginState					= LOGIN_ERROR_STATE_NONE;
				}
				else
				{
					ErrorLoginState					= LOGIN_ERROR_STATE_NOTLOGIN;
				}

				ret			= true;
				// With this cleared, later polls return false until a new StartLogin, unless a
				// session ID was stored.
				isPlayingLogin	= false;
				
			}
			return	ret;
		}

		//-------------------------------
		// 署名付きリクエスト送信.
		// 未対応のため常に失敗を返す.
		//-------------------------------
		public static void SendSignRequest( string url, Dictionary<string, string> getParam, Dictionary<string, string> postParam
										  , System.Action<int, Hashtable, string> onSuccess
										  , System.Action<int, Hashtable, string> onFailure)
		{
			onFailure(0, null, "error");
		}
		


		//-------------------------------
		/// ログイン開始
		//-------------------------------
		public static void StartLogin()
		{
			// The session ID is cleared first so that CheckLogin inside StartLogin(false) does not
			// stop at the session check. If no login is in flight it then returns false, and a
			// fresh login goes out.
			ConnectSessionID				= null;
			StartLogin(false);
		}
		
		/// <summary>新規アカウント登録</summary>
		public static bool StartLoginNewAccount()
		{
			return StartLogin(true);
		}
		
		/// <summary>ログインのリクエスト</summary>
		private static bool StartLogin(bool newAccount)
		{
			// If CheckLogin reports logged in, or reports that a pending request just finished, no
			// new request is sent.
			if(CheckLogin())
			{
				return false;
			}
			
			// LoadAccountData returns this same array when both credentials are present, and null
			// otherwise.
			if(AccountData[0] == null)
			{
				// 未設定の場合は、アカウント情報を取得する
				AccountData		= LoadAccountData();
				if(AccountData == null)
				{
					// アカウント情報も取得できない場合は、通信させない
					AccountData	= new string[2];
					AccountData[0] = null;
				}
			}
			
			// The saved-account path also ends at the final return false. Only the new-account
			// path returns true.
			if(AccountData != null)
			{
				if(AccountData[0] != null)
				{
					// アカウント情報が存在する場合は、ログインを実施する
					ConnectApiAccount.Init(ApiUrl.API_ID.CONNECT_LOGIN, true);
					ConnectApiAccount.SetConnectApiMode(false);
					ConnectApiAccount.AddGetParam	("connect_app_id",			ConnectPlatform.GetConnectAppId().ToString());
					ConnectApiAccount.AddPostParam	("account_id",				AccountData[0]);
					ConnectApiAccount.AddPostParam	("account_pw",				AccountData[1]);
					ConnectApiAccount.Start			();
					
					isPlayingLogin = true;
				}
				else if(newAccount)
				{
					// アカウント情報が存在しない場合で、新規作成が必要なとき
					// 新規アカウントを作成する
					NewAccount						= ConnectPlatform.MakeAutoAccount();
					// The generated password is not stored here. It reaches the account file only
					// if the login response returns it as encPw.
					string NewPassword				= ConnectPlatform.MakeAutoPassword();
					ConnectApiAccount.Init(ApiUrl.API_ID.CONNECT_NEWLOGIN, true);
					ConnectApiAccount.SetConnectApiMode(false);
					ConnectApiAccount.AddGetParam	("connect_app_id",			ConnectPlatform.GetConnectAppId().ToString());
					ConnectApiAccount.AddPostParam	("account_id",				NewAccount);
					ConnectApiAccount.AddPostParam	("account_pw",				NewPassword);
					ConnectApiAccount.AddPostParam	("connect_app_id",			ConnectPlatform.GetConnectAppId().ToString());
					ConnectApiAccount.Start			();
					
					isPlayingLogin = true;
					
					return true;
				}
			}
			
			// アカウント情報が存在しないが、新規作成の指示もでていない
			return false;
		}
		
		//-------------------------------
		/// ログアウト開始
		//-------------------------------
		public static void StartLogout()
		{
		}



		//=============================================
		/// アカウント情報読み込み
		//=============================================
		public static string[] LoadAccountData()
		{
			////保存したアカウント情報を読み込み
			if(AccountData[0] == null)
			{
				// The file is read only when no id is held in memory. Otherwise the current array
				// is returned as it is.
				string saveFile		= GetAccountPath() + currentFileName;
				bool isLoaded		= false;
				Storage storage;
				
				//------------------------------
				// Connect のアカウントファイル読み込み
				//------------------------------
				if(System.IO.File.Exists(saveFile))
				{
					storage		= new Storage(512);
					storage.init(saveFile);
					// Up to RETRYCOUNT attempts, each on a freshly created Storage. A success pops
					// the id and then the password, in the order SaveLoginData pushes them.
					for(int i=0; i<Controller.RETRYCOUNT; i++)
					{
						// ロードが失敗した場合と再試行処理
						isLoaded	= storage.load();
						if(isLoaded)
						{
							AccountData[0]	= storage.popString();
							AccountData[1]	= storage.popString();
							break;
						}
						System.Threading.Thread.Sleep(800);
						storage		= new Storage(512);
						storage.init(GetAccountPath() + currentFileName);
					}
				}
				
				//------------------------------
				// ### 暫定処置 ### 旧アカウントファイル読み込み
				//------------------------------
				if(!isLoaded)
				{
					// Falls back to the old folder only if the current file was missing or never
					// loaded. On platforms where both folders are the same, the same file is tried
					// again.
					string oldSaveFile	= GetOldAccountPath() + currentFileName;
					if(System.IO.File.Exists(oldSaveFile))
					{
						storage		= new Storage(512);
						storage.init(oldSaveFile);
						for(int i=0; i<Controller.RETRYCOUNT; i++)
						{
							// ロードが失敗した場合と再試行処理
							if(storage.load())
							{
								AccountData[0]	= storage.popString();
								AccountData[1]	= storage.popString();
								break;
							}
							System.Threading.Thread.Sleep(800);
							storage		= new Storage(512);
							storage.init(GetOldAccountPath() + currentFileName);
						}
					}
				}
				
				// If either value is missing, or is empty after removing spaces, the static array
				// itself becomes null.
				if(AccountData[0]==null||AccountData[0].ToString().Replace(" ","")==string.Empty||AccountData[1]==null||AccountData[1].ToString().Replace(" ","")==string.Empty)
				{
					AccountData = null;
				}
			}
			
			////アカウント情報を返す
			return	AccountData;
		}

		//=============================================
		/// アカウント情報を取得
		//=============================================
		public static string GetAccountFileCreateDateTime()
		{
			// The current folder is preferred over the old one. Null means neither file exists.
			string saveFile		= GetAccountPath() + currentFileName;
			string oldSaveFile	= GetOldAccountPath() + currentFileName;
			if(System.IO.File.Exists(saveFile))
			{
				FileInfo info = new FileInfo(saveFile);
				// Current-culture text. SyterelPlayerInfo parses it back with DateTime.Parse.
				return info.CreationTime.ToString();
			}
			else if(System.IO.File.Exists(oldSaveFile))
			{
				FileInfo info = new FileInfo(oldSaveFile);
				return info.CreationTime.ToString();
			}

			
			return null;
		}
		


		//=============================================
		/// アカウント情報保存
		/// ログイン成功で呼ばます
		//=============================================
		public static bool SaveLoginData(string[] accountStr)
		{
			// Returns whether storage.save succeeded; callers of this method here ignore the
			// result.
			bool success = false;
			Storage storage = new Storage(512);
			storage.init( GetAccountPath() + currentFileName );

			storage.pushString( accountStr[0] );
			storage.pushString( accountStr[1] );

			if( storage.save() )
			{
				success = true;
			}

			return success;
		}

		//=============================================
		/// アカウント情報を上書きする
		/// 移行データからの情報で書き換える際利用
		//=============================================
		public static bool SaveLoginDataOverWrite(string[] accountStr)
		{
			bool success = false;
			Storage storage = new Storage(512);
			storage.init( GetAccountPath() + currentFileName );
			
			storage.pushString( accountStr[0] );
			storage.pushString( accountStr[1] );
			
			if( storage.saveoverwrite() )
			{
				success = true;
			}
			
			return success;
		}

		//=============================================
		/// アカウント情報をセットする
		/// 移行データからの情報で書き換える際利用
		//=============================================
		public static void SetLoginData(string[] accountStr)
		{
			// Copies only as many values as both arrays hold, so extra input values are dropped.
			for(int i=0; i<accountStr.Length; i++)
			{
				if(i < AccountData.Length)
				{
					AccountData[i] = accountStr[i];
				}
			}
		}


		
		
		/// <summary>
		/// ログイン情報全クリア
		/// 
		/// チュートリアルのやり直し時にのみ使う予定
		/// </summary>
		public static void DeleteLoginData()
		{
			// Clears memory first, then deletes the file in each candidate folder that has one.
			ClearCurrentLoginData();
			
			// 等検索フォルダを取得
			string[] saveFilePath = GetLoadAccountFileFullPath();
			foreach(string f in saveFilePath)
			{
				if(System.IO.File.Exists(f))
				{
					System.IO.File.Delete(f);
				}
			}
		}
		
		/// <summary>現在使用中のログイン情報をクリ</summary>
		public static void ClearCurrentLoginData()
		{
			LoginID			= null;
			ConnectSessionID				= null;
			// The array is cleared in place, so AccountData must not be null when this runs.
			for(int i=0; i<AccountData.Length; i++)
			{
				AccountData[i]		= null;
			}
			// Re-initialising the shared request drops any half-done login request state.
			ConnectApiAccount.Init(ApiUrl.API_ID.CONNECT_LOGIN, true);
			LayoutManager gui	= LayoutManager.GetInstance();
			// クッキー初期化
			gui.ClearCookie("opensocial_viewer_id");
			gui.ClearCookie("connect_session_token");
		}



		//=============================================
		/// フォルダ等：Dataの一つ上のフォルダを返す
		//=============================================
		private static string GetInternalStorageAccountPath()
		{
			//----------------------
			//	基本パスの取得
			//----------------------
			string path = null;
			// Only Android has a separate internal path. Elsewhere the result is null.
			if(Application.platform == RuntimePlatform.Android)
			{
				path	= NativeSystemInfo.GetInstance().GetAndroidDataPath();
				if(path != null)
				{
					path					= path + "/";
				}
			}
			
			return		path;
		}
		
		//=============================================
		/// ファイル等：基本パスの取得と、
		/// 現在利用しているフォルダから一つ上のフォルダを足したパスを返す
		//=============================================
		private static string[] GetLoadAccountFileFullPath()
		{
			string[] path		= null;
			{
				string addPath		= GetInternalStorageAccountPath();
				string addFileName	= addPath + currentFileName;
				
				// Slot 0 is the internal-storage file, and the last slot is the current account
				// file. Where the internal path is null, slot 0 is just the bare file name.
				path				= new string[2];
				path[0]				= addFileName;
				path[path.Length-1]	= GetAccountPath() + currentFileName;
			}
			
			string log	= string.Empty;
			foreach(string tmp in path)
			{
				log	+= tmp + "\n";
			}
			
			return	path;
		}

		//=============================================
		/// アカウント保存用のパスを取得
		//=============================================
		private static string GetAccountPath()
		{
			string path = "Connect";
			
			//----------------------
			//	基本パスの取得
			//----------------------
			//----------------------
			//	iOS、Androidの場合、ユーザ以下のAppバンドル内のドキュメントへアクセスする.
			//----------------------
			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				return	NativeSystemInfo.DocumentsPath + "/";
			}
			else if(Application.platform == RuntimePlatform.Android)
			{
				// Androidはパス解決を独自実装するので、Java、C#で同様の処理を実装
				// NativeSystemInfo（iOS、Android共通処理）内でパス取得の２重処理をしているので
				// 将来的には、NativeSystemInfoが単独でパスの作成を作成することが望ましい
				string		dataDir		= NativeSystemInfo.GetInstance().GetDataDirectory();
				return	dataDir + "/";
			}
			
			// Strips "Assets" from the data path and adds the Connect folder. For example,
			// /proj/Assets gives /proj/Connect/.
			return Application.dataPath.Substring( 0, Application.dataPath.Length - "Assets".Length ) + path + "/";
		}
		
		/// <summary>旧アカウント保存フォルダを取得</summary>
		/// ### 暫定処置 ###
		private static string GetOldAccountPath()
		{
			string path = "Connect";
			
			//----------------------
			//	基本パスの取得
			//----------------------
			//----------------------
			//	iOS、Androidの場合、ユーザ以下のAppバンドル内のドキュメントへアクセスする.
			//----------------------
			if(Application.platform == RuntimePlatform.IPhonePlayer)
			{
				// On iOS the old folder is the current one.
				return	GetAccountPath();
			}
			else if(Application.platform == RuntimePlatform.Android)
			{
				// Androidの場合は、単純に以下にアクセスする
				return	Application.persistentDataPath + "/";
			}
			
			// On platforms other than iOS and Android this matches GetAccountPath, so the
			// old-folder fallback reads the same file.
			return Application.dataPath.Substring( 0, Application.dataPath.Length - "Assets".Length ) + path + "/";
		}

		
		//=============================================
		/// インフォサーバーに合わせたセーブフォルダ選択
		//=============================================
		public static void SetDebugDomain(string domain)
		{
			if(string.IsNullOrEmpty(domain))
			{
				return;
			}
			
			// The last "-dev" in the domain decides the file name. A null or empty domain leaves
			// the current name unchanged.
			int lastBarPos		= domain.LastIndexOf("-dev");
			if(lastBarPos >= 0)
			{
				// Takes the four characters after the hyphen. For example "x-dev1" gives "dev1",
				// so the file is "RalviVo-dev1.dat". Fewer than four characters after the hyphen
				// throws.
				string postFix	= domain.Substring(lastBarPos+1, 4);
				currentFileName	= "RalviVo-" + postFix + ".dat";
			}
			else
			{
				// A domain without "-dev" restores the default file name.
				currentFileName	= string.Copy(accountFileName);
			}
		}
	}
}
