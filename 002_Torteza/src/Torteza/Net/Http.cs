/*
 * Queues HTTP requests and runs them through Unity WWW, one step per frame, from Process once it
 * is registered with Main. Request adds GET parameters to the URL, turns POST parameters into a
 * WWWForm and wraps both in an HttpThread that waits in a queue. Process moves up to ParallelNum
 * requests into an active list, staggers their first starts, steps each through Run and drops
 * finished ones. Run adds the shared RalviVo.Controller.cookies string as a Cookie header and
 * takes a new session cookie from responses. It retries server, empty-body and timeout failures up
 * to a limit, then fills HttpData and calls the done or error callback. No thread is started; all
 * of this runs on the caller's frame loop.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Torteza.Net;


namespace Torteza.Net
{
	public class Http
	{

		/// <summary>
		/// The value is cast to int and used as an index into retryInfos by GetTimeOutSeconds and
		/// GetRetryMax.
		/// </summary>
		public enum RetryMode
		{
			Normal,
			Max,
		}
		/// <summary>
		/// 通信リトライモード
		/// </summary>
		/// <remarks>
		/// [0]NormalMode：通常速度で通信
		/// [1]MaxMode   ：最大速度で通信
		/// </remarks>
		private static RetryMode currentRetryMode = RetryMode.Normal;


		/// <summary>
		/// TimeOutSecond is how long a try may go without progress, and RetryMax is how many extra
		/// tries follow the first. The entry 10 and 2 allows up to three tries, each cut off after
		/// 10 s without progress.
		/// </summary>
		private class RetryInfo
		{
			public int TimeOutSecond;
			public int RetryMax;

			public RetryInfo(int _timeOutSecond, int _retryMax)
			{
				TimeOutSecond = _timeOutSecond;
				RetryMax = _retryMax;
			}
		}
		//リトライ可能な回数
		private static RetryInfo[] retryInfos = new RetryInfo[]
		{
			new RetryInfo(10,  2),
		};


		/// <summary>
		/// 通信待ち時間
		/// </summary>
		private static float WAIT_START_SECONDS = 0.3f;

		/// <summary>
		/// 通信スレッドリスト
		/// </summary>
		private static List<HttpThread> HttpThreadList = new List<HttpThread>();

		///待機待ち用ロックオブジェクト
		private static System.Object QueueLockObj = new System.Object();
		/// <summary>
		/// 通信スレッドキュー
		/// </summary>
		private static Queue<HttpThread> HttpThreadQueue = new Queue<HttpThread>();

		/// <summary>
		/// 並列通信数
		/// </summary>
		private static int ParallelNum = 1;

		/// <summary>
		/// Http Request通信結果確認の待ち時間（秒）
		/// </summary>
		public static float WaitSeconds = 0f;

		/// <summary>
		/// 全キャンセル中フラグ
		/// </summary>
		private static bool isPlayingAllCancel = false;

		/// <summary>
		/// 現在の設定に応じた通信リトライモードを取得
		/// しない場合はデフォルトが毎回取得される
		/// </summary>
		public static RetryMode GetCurrentRetryMode()
		{
			return currentRetryMode;
		}

		/// <summary>
		/// Http 通信初期化
		/// </summary>
		public static void Init()
		{
			// Dispose removes the same delegate, so Init and Dispose must be paired.
			Main.RegistProceses(Process);
		}

		/// <summary>
		/// 後始末
		/// </summary>
		public static void Dispose()
		{
			Main.DeleteProceses(Process);
		}

		/// <summary>
		/// 並列取得数を設定
		/// <param name="count">並列通信数</param>
		/// </summary>
		public static void SetParallelCount(int count)
		{
			// Values below 1 leave queued requests waiting forever, because Process moves none of
			// them.
			ParallelNum = count;
		}

		//!< 通信スレッド追加
		private static void AddThread(HttpThread _Thread)
		{
			// Nothing is sent while a request sits here; Process moves it to the active list.
			HttpThreadQueue.Enqueue(_Thread);
		}

		/// <summary>
		/// 毎フレーム処理
		/// </summary>
		public static bool Process()
		{
			// 並列通信可能で、まだ通信作成されていない場合、作成
			if (HttpThreadList.Count < ParallelNum && HttpThreadQueue.Count > 0)
			{
				lock (QueueLockObj)
				{
					// Example: ParallelNum 3, 1 active and 5 queued moves min(2, 5) = 2 requests.
					for (int i = 0, threadNum = (Math.Min(ParallelNum - HttpThreadList.Count, HttpThreadQueue.Count)); i < threadNum; i++)
					{
						HttpThreadList.Add(HttpThreadQueue.Dequeue());
					}
				}
			}


			// 空きスレッドで実行を試みる
			float delaySeconds = 0.0f;
			foreach (var itr in HttpThreadList)
			{
				// Only threads that have not run yet get a delay. Three new threads start 0 s, 0.3
				// s and 0.6 s from now; threads already running add nothing.
				if (itr.IsFirstProcess)
				{
					itr.DelaySeconds = delaySeconds;
					delaySeconds += WAIT_START_SECONDS;
				}
				itr.Process();
			}

			// 処理終了したスレッド破棄
			HttpThreadList.RemoveAll(_Thread => _Thread.IsExit);
			// Finished threads are removed after the loop, because removing them during the
			// foreach would throw.
			return false;
		}

		public static void CancelRequest(IHttpData data)
		{
			// A cancelled queued thread stays in the queue with IsExit set. Process later moves it
			// to the list, skips its Run and removes it in the same frame.
			foreach (HttpThread _Thread in HttpThreadQueue)
			{
				if (_Thread.Data.Equals(data))
				{
					_Thread.Cancel();
					break;
				}
			}

			foreach (HttpThread _Thread in HttpThreadList)
			{
				if (_Thread.Data.Equals(data))
				{
					_Thread.Cancel();
					break;
				}
			}
		}

		public static void CancelAllRequest()
		{
			// The flag stops an error callback that calls CancelAllRequest again from starting a
			// nested pass.
			if (isPlayingAllCancel)
			{
				return;
			}
			isPlayingAllCancel = true;

			// Copies are walked, since an error callback may start a new request and so add to
			// the queue or the list.
			foreach (HttpThread _Thread in HttpThreadQueue.ToArray())
			{
				_Thread.Cancel();
			}

			foreach (HttpThread _Thread in HttpThreadList.ToArray())
			{
				_Thread.Cancel();
			}

			isPlayingAllCancel = false;
		}

		/// <summary>
		/// 指定したURLからファイルに出力
		/// </summary>
		/// <remarks>
		/// GetパラメータはURL文字に付与
		/// </remarks>
		public static IHttpData Request(string url)
		{
			// Five arguments resolve to the GET overload, with no parameters and no callbacks.
			return Request(url, null, null, null, null);
		}
		public static IHttpData Request(string url, Dictionary<string, object> getParams)
		{
			// Seven arguments resolve to the POST overload with null post parameters. With no
			// form, Run sends the request with no body.
			return Request(url, getParams, null, null, null, null, true);
		}
		public static IHttpData Request(string url, System.Action<IHttpData> done, System.Action<IHttpData> progress, System.Action<IHttpData> error)
		{
			return Request(url, null, null, done, progress, error, true);
		}
		public static IHttpData Request(string url, Dictionary<string, object> getParams, System.Action<IHttpData> done, System.Action<IHttpData> progress, System.Action<IHttpData> error)
		{
			return Request(url, Methods.GET, getParams, null, done, progress, error, true);
		}

		public static IHttpData Request(string url, Dictionary<string, object> getParams, Dictionary<string, object> postParams)
		{
			// Any non-null postParams, even an empty one, makes a form, so Run sends a body.
			return Request(url, Methods.POST, getParams, postParams, null, null, null, true);
		}
		public static IHttpData Request(string url, Dictionary<string, object> getParams, Dictionary<string, object> postParams, System.Action<IHttpData> done, System.Action<IHttpData> progress, System.Action<IHttpData> error, bool isAutoRetry = true)
		{
			return Request(url, Methods.POST, getParams, postParams, done, progress, error, isAutoRetry);
		}

		public enum Methods
		{
			GET,
			POST,
		}

		/// <summary>
		/// The method argument is passed on but stored by no field. Whether a body is sent depends
		/// only on whether postParams is null.
		/// </summary>
		private static IHttpData Request(string url, Methods method, Dictionary<string, object> getParams, Dictionary<string, object> postParams, System.Action<IHttpData> done, System.Action<IHttpData> progress, System.Action<IHttpData> error, bool isAutoRetry)
		{
			//GET パラメータ解析
			string paramString = DictionaryToStringParam(getParams);

			// Appends to an existing query string with '&', otherwise starts one with '?'. Values
			// are URL-escaped; keys are not.
			if (paramString.Length > 0)
			{
				// Example: "a?x=1" with {id: 5} becomes "a?x=1&id=5", and "a" becomes "a?id=5".
				if (url.IndexOf('?') >= 0)
				{
					url += '&' + paramString;
				}
				else
				{
					url += '?' + paramString;
				}
			}

			//POST パラメータ解析
			Http.RetryMode mode = GetCurrentRetryMode();

			WWWForm form = DictionaryToWWWForm(postParams);
			// The retry mode is fixed when the request is created and sets its timeout and retry
			// limit for its whole life.
			HttpThread _http = new HttpThread(url, method, form, mode, isAutoRetry);
			_http.SetCallbacks(done, progress, error);
			_http.Start();

			// The handle is returned before anything is sent, and IsDone stays false until the
			// request finishes or is cancelled.
			return _http.Data;
		}

		private static WWWForm DictionaryToWWWForm(Dictionary<string, object> postParams)
		{
			WWWForm form = null;

			if (postParams != null)
			{
				form = new WWWForm();
				foreach (var itr in postParams)
				{
					string key = itr.Key;
					// Only int, string and byte[] values are sent. Values of other types, and null
					// values, are skipped.
					if (itr.Value is int)
					{
						int intvalue = (int)itr.Value;
						form.AddField(key, intvalue);
					}
					else if (itr.Value is string)
					{
						string strvalue = (string)itr.Value;
						form.AddField(key, strvalue);
					}
					else if (itr.Value is byte[])
					{
						byte[] bvalue = (byte[])itr.Value;
						form.AddBinaryData(key, bvalue, null, null);
					}
					else
					{
						continue;
					}
				}
			}
			return form;
		}

		private static string DictionaryToStringParam(Dictionary<string, object> getParams)
		{
			string paramString = string.Empty;

			if (getParams != null)
			{
				foreach (var itr in getParams)
				{
					string key = itr.Key;
					string value = string.Empty;

					// Values other than int and string are skipped here too. {"id": 5, "q": "a&b"}
					// gives "id=5&q=a%26b", joined in the dictionary's enumeration order.
					if (itr.Value is int)
					{
                        value = ((int)itr.Value).ToString();
					}
					else if (itr.Value is string)
					{
                        value = itr.Value as string;
					}
					else
					{
						continue;
					}

                    if (paramString.Length > 0)
                    {
                        paramString += "&";
                    }
                    paramString += key + "=" + WWW.EscapeURL(value);
				}
			}

			return paramString;
		}

		/// <summary>
		/// HTTP 結果データ
		/// </summary>
		private class HttpData : IHttpData
		{
			/// <summary>
			/// Only the owning HttpThread writes these fields; callers read them through IHttpData.
			/// errorString stays null until an attempt fails or ends.
			/// </summary>
			internal bool done;               // 通信が終わったか
			internal int progress;            // 進捗値
			internal HttpStatus status;       // 取得結果
			internal byte[] bytes;           // 取得データ
			internal string errorString;      // 取得できなかった場合のエラー文字
			internal string url;              // アクセス先URL
			internal string text;             // ウェブページから取得できたテキスト
			internal Texture2D image;            // ウェブページから取得できた画像ファイル

			internal bool isOverrideSession;

			public HttpData()
			{
				done = false;
				progress = 0;
				status = HttpStatus.NONE;
				bytes = null;
				text = string.Empty;
				url = string.Empty;
				image = null;

				// When this is true, a SET-COOKIE header in this response replaces the shared
				// cookie string in Run.
				isOverrideSession = true;
			}

			public bool IsDone { get { return done; } }
			public int Progress { get { return progress; } }
			public HttpStatus Status { get { return status; } }
			public string ErrorString { get { return errorString; } }
			public byte[] Bytes { get { return bytes; } }
			public string Url { get { return url; } }
			public string Text { get { return text; } }
			public Texture2D Image { get { return image; } set { this.image = value; } }

			public bool IsOverrideSession { get { return this.isOverrideSession; } set{ this.isOverrideSession = value;} }
		}

		/// <summary>
		/// 通信スレッド
		/// </summary>
		private class HttpThread
		{
			/// <summary>
			/// One request's state, kept across frames. www holds the current try while it is in
			/// flight and is null before the first try, between retries and after the end.
			/// </summary>
			internal HttpData Data;       // レスポンスデータ.
			internal WWW www;             // WWWインスタンス.
			internal string Url;          // URL.
			internal WWWForm Form;        // WWWFormインスタンス.
			internal Hashtable header;    // HTTPヘッダーのハッシュ.
			internal System.Threading.Thread Thread;	// スレッド.

			/// <summary>
			/// 再試行回数
			/// </summary>
			private int MaxRetryCount;
			/// <summary>
			/// NowRetryCount counts retries already started. MaxRetryCount is 0 when auto retry is
			/// off, so any failure is reported at once.
			/// </summary>
			private int NowRetryCount;

			/// <summary>
			/// コールバック
			/// </summary>
			private System.Action<IHttpData> DoneCallback;

			private System.Action<IHttpData> ProgressCallback;

			private System.Action<IHttpData> ErrorCallback;

			/// <summary>
			/// 通信タイムアウト時間
			/// </summary>
			private DateTime timeOutTime = DateTime.MaxValue;

			/// <summary>
			/// リトライ用通信開始時間
			/// </summary>
			private DateTime retryStartTime = DateTime.MinValue;

			/// <summary>
			/// 通信開始時間
			/// </summary>
			private DateTime wwwStartTime = DateTime.MaxValue;

			/// <summary>
			/// 初回処理中かを示す
			/// </summary>
			public bool IsFirstProcess = true;

			/// <summary>
			/// This is the highest progress seen in the current try; each rise moves timeOutTime
			/// forward.
			/// </summary>
			private int beforeProgress = 0;

			/// <summary>
			/// 通信モード
			/// </summary>
			private RetryMode ThreadRetryMode;

			public float DelaySeconds
			{
				get {
					return _DelaySeconds;
				}
				set {
					_DelaySeconds = value;

					// Setting the delay also sets startTime from the current clock. Until it is
					// set, startTime is MinValue, so the thread does not wait.
					startTime = DateTime.Now.AddSeconds(_DelaySeconds);
				}
			}

			private float _DelaySeconds = 0;

			private DateTime startTime = System.DateTime.MinValue;


			/// <summary>
			/// 終了しているかを示す
			/// </summary>
			public bool IsExit { get; set; }

			/// <summary>
			/// リクエスト
			/// </summary>
			/// <param name="url"></param>
			public HttpThread(string url, Methods method, RetryMode mode) : this(url, method, null, mode, true)
			{
			}
			private string mLastHttpProgressString = string.Empty;

			/// <summary>
			/// Counts consecutive in-flight frames for the same URL. It restarts at 1 when the URL
			/// changes or after reaching 20.
			/// </summary>
			private int mLastHttpProgressStringCount;

			/// <summary>
			/// ポストリクエスト
			/// </summary>
			/// <param name="url">URL.</param>
			/// <param name="form">Form.</param>
			public HttpThread(string url, Methods method, WWWForm form, RetryMode mode, bool isAutoRetry)
			{

				IsExit = false;
				Data = new HttpData();
				Url = url;
				Form = form;
				ThreadRetryMode = mode;
				NowRetryCount = 0;
				if (isAutoRetry)
				{
					// GetRetryMax reads ThreadRetryMode, so the mode must be set before this line.
					MaxRetryCount = GetRetryMax();
				}
				else
				{
					MaxRetryCount = 0;
				}
			}

			/// <summary>
			/// コールバック設定
			/// </summary>
			/// <param name="done"></param>
			/// <param name="progress"></param>
			/// <param name="error"></param>
			public void SetCallbacks(System.Action<IHttpData> done, System.Action<IHttpData> progress, System.Action<IHttpData> error)
			{
				DoneCallback = done;
				ProgressCallback = progress;
				ErrorCallback = error;
			}

			/// <summary>
			/// 通信スレッド作成
			/// </summary>
			/// <returns></returns>
			internal void Start()
			{
				// This only queues the request; Http.Process starts it on a later frame.
				AddThread(this);
			}

			/// <summary>
			/// 通信処理
			/// </summary>
			/// <returns></returns>
			internal void Process()
			{
				if (IsFirstProcess)
				{
					IsFirstProcess = false;
				}
				// IsFirstProcess has already been cleared by the time the delay is checked.
				// Http.Process therefore assigns the delay only on the first frame it sees this
				// thread.
				if (DateTime.Now < startTime)
				{
					return;
				}

				// A cancelled or finished thread keeps IsExit set, so Run is never called for it
				// again.
				if (!IsExit)
				{
					if (Run())
					{
						IsExit = true;
						www = null;
					}
				}
			}

			/// <summary>
			/// キャンセル処理
			/// </summary>
			/// <returns></returns>
			internal void Cancel()
			{
				// Only the first call has any effect. It marks the data done with ERROR_ROUTE
				// before calling the error callback. Exceptions from callbacks are dropped here
				// and in Run, so they never reach Http.Process's loop over the other threads.
				if (!IsExit)
				{
					IsExit = true;
					if (www != null)
					{
						www.Dispose();
					}
					www = null;
					Data.status = HttpStatus.ERROR_ROUTE;
					Data.done = true;
					if (ErrorCallback != null)
					{
						try
						{
							ErrorCallback(Data);
						}
						catch (System.Exception)
						{
							// コールバックに起因する場合はシカトする
						}
					}
				}
			}

			/// <summary>
			/// アセットバンドルかどうかを判定する
			/// </summary>
			private bool IsFileDataUrl()
			{
				if (!string.IsNullOrEmpty(Url))
				{
					// For URLs with these extensions, the response text is not copied into
					// Data.text.
					if (Url.EndsWith(AppConfig.AssetBundleExtension) || Url.EndsWith(".zip"))
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// 実行
			/// </summary>
			internal bool Run()
			{
				bool isStop = false;
				DateTime now = DateTime.Now;

				if (www == null)
				{
					//一定時間過ぎるまで待つ
					if (NowRetryCount >= 1 && now < retryStartTime)
					{
						return false;
					}
					try
					{
						// note: localization
						// move system information from header to cookie
						WWWForm form = Form;
						bool isPostForm = true;
						// Without a form the request has no body, but an empty form still supplies
						// the header dictionary.
						if (form == null)
						{
							form = new WWWForm();
							isPostForm = false;
						}

						Dictionary<string, string> dic;
						dic = new Dictionary<string, string>();
						foreach(KeyValuePair<string, string> kvp in form.headers) {
							dic.Add(Convert.ToString(kvp.Key), Convert.ToString(kvp.Value));
						}
						

						if(RalviVo.Controller.cookies == null)
						{
							RalviVo.Controller.cookies = string.Empty;
						}

						// Each missing key is appended once to the shared string, so it carries
						// over to later requests. A key counts as present if its name appears
						// anywhere in the string.
						if(RalviVo.Controller.cookies.IndexOf("device-os") < 0)
						{
							RalviVo.Controller.cookies += " device-os=android;";
						}

						if(RalviVo.Controller.cookies.IndexOf("device-model") < 0)
						{
							RalviVo.Controller.cookies += " device-model=" + SystemInfo.deviceModel + ";";
						}

						if(RalviVo.Controller.cookies.IndexOf("connect_app_id") < 0)
						{
							RalviVo.Controller.cookies += " connect_app_id=" + RalviVo.ConnectPlatform.GetConnectAppId() + ";";
						}

						if(RalviVo.Controller.cookies.IndexOf("uuid") < 0)
						{
							RalviVo.Controller.cookies += " uuid=" + NativeSystemInfo.GetInstance().GetUUID() + ";";
						}

						if(RalviVo.Controller.cookies.IndexOf("sr-version") < 0)
						{
							RalviVo.Controller.cookies += " sr-version=1.9.25;";
						}

						if(RalviVo.Controller.cookies.IndexOf("PHPSESSID") < 0 && !string.IsNullOrEmpty(RalviVo.Controller.cookiePhpSesIdAndroid))
						{
							// Ends in ';' like the others, so the next entry does not run on into it.
							RalviVo.Controller.cookies += " PHPSESSID=" + RalviVo.Controller.cookiePhpSesIdAndroid + ";";
						}

						if(RalviVo.Controller.cookies.IndexOf("webview-version") < 0)
						{
							RalviVo.Controller.cookies += " webview-version=" + Gui.LayoutManager.GetInstance().GetWebViewVersion() + ";";
						}

						// device-os was added above if missing, so the string is never empty here
						// and the header is always set. TrimStart removes the space before the
						// first appended entry.
						if(!string.IsNullOrEmpty(RalviVo.Controller.cookies))
						{
							RalviVo.Controller.cookies = RalviVo.Controller.cookies.TrimStart();

							// " path=/" is added only to this header; the stored string does not
							// get it.
							string sessionInfo = RalviVo.Controller.cookies + " path=/";
							dic.Add("Cookie", sessionInfo);
						}

						if(isPostForm)
						{
							// Passing form data makes WWW send a POST.
							www = new WWW(Url, form.data, dic);
						}
						else
						{
							// A GET has no body, but it carries the cookies and headers built
							// above too.
							www = new WWW(Url, null, dic);
						}

						Data.url = Url;
						//通信開始時間記録
						wwwStartTime = now;
						int _timeOutSecond = GetTimeOutSeconds();
						//タイムアウト時間記録
						timeOutTime = now.AddSeconds(_timeOutSecond);

						beforeProgress = 0;
						Data.progress = 0;
						Data.status = HttpStatus.COMMUNICATING;

					}
					catch (System.Exception e)
					{
						// アプリ側のエラーです
						Data.status = HttpStatus.ERROR_APP;
						Data.errorString = e.ToString();
						Data.done = true;
						isStop = true;

						// コールバックで呼び出し
						if (ErrorCallback != null)
						{
							try
							{
								ErrorCallback(Data);
							}
							catch (System.Exception)
							{
							}
						}
					}
				}
				else
				{
					if (www.isDone)
					{
						// HttpStatus
						string strErrorString = string.Empty;
						HttpStatus status;
						bool isServerNgRetry = false;
						foreach (string key in www.responseHeaders.Keys)
						{
							// Only a header key written exactly as SET-COOKIE is handled, and only
							// when the request allows it to replace the session.
							if (key == "SET-COOKIE" && Data.IsOverrideSession)
							{
								// Keeps only up to and including the first "; ". A cookie with no
								// attributes is kept whole, with a ';' added.
								int attributes = www.responseHeaders[key].IndexOf("; ");
								// Example: "PHPSESSID=abc; path=/" has "; " at index 13 and keeps
								// "PHPSESSID=abc;". This replaces the whole shared string, so the
								// device entries are appended again on the next request.
								RalviVo.Controller.cookies = attributes < 0 ? www.responseHeaders[key] + ";" : www.responseHeaders[key].Substring(0, attributes + 1);

								int nSesIdPos = RalviVo.Controller.cookies.IndexOf("PHPSESSID=");
								if (-1 != nSesIdPos)
								{
									//パスが入っている場合は削除する
									string strPhpsId = RalviVo.Controller.cookies.Substring("PHPSESSID=".Length + nSesIdPos);
									int nIndex = strPhpsId.IndexOf(";");
									if (-1 != nIndex)
									{
										strPhpsId = strPhpsId.Substring(0, nIndex);
									}

									Gui.LayoutManager.GetInstance().PutCookie("PHPSESSID=" + strPhpsId);
									RalviVo.Controller.cookiePhpSesIdAndroid = strPhpsId;
								}
							}
						}

						if (!string.IsNullOrEmpty(www.error))
						{
							status = HttpStatus.ERROR_SERVER;
							strErrorString = www.error;
							// An error whose text contains 404 or FileNotFoundException is
							// reported without a retry; any other error text is retried.
							if (www.error.IndexOf("404") != -1 || www.error.IndexOf("FileNotFoundException") != -1)//URLが見つからなかった(リトライ不要
							{
								isServerNgRetry = false;
							}
							else
							{
								isServerNgRetry = true;
							}
						}
						else if (www.bytes.Length == 0)
						{
							// A response with no error and no bytes counts as ERROR_ROUTE and is
							// retried.
							status = HttpStatus.ERROR_ROUTE;
							strErrorString = www.error;
							isServerNgRetry = true;

						}
						else
						{
							status = HttpStatus.OK;

						}

						// With RetryMax 2, a request that keeps failing makes three tries. After
						// the third, 2 > 2 is false, so the failure is reported.
						if (isServerNgRetry && (MaxRetryCount > NowRetryCount))
						{
							NullObject._(www, (o) => { o.Dispose(); });
							www = null;
							int wait_sec = GetWaitSeconds();
							retryStartTime = now.AddSeconds(wait_sec);
							NowRetryCount++;
						}
						else
						{
							if (www != null)
							{
								Data.progress = 100;
								Data.status = status;

								Data.errorString = strErrorString;

								if (Data.status == HttpStatus.OK)
								{
									if (!IsFileDataUrl() && !string.IsNullOrEmpty(www.text) && 0 < www.text.Length)
									{
										// The text is copied only for an OK response whose URL is
										// not a file or zip download.
										Data.text = string.Copy(www.text);
									}
									if (www.bytes != null && www.bytes.Length > 0)
									{
										Data.bytes = new byte[www.bytes.Length];
										Array.Copy(www.bytes, Data.bytes, www.bytes.Length);
									}
									// The texture is read for every OK response, including
									// non-image ones; each read makes a new one, so it is read once.
									Texture2D texture = www.texture;
									if (texture)
									{
										Data.image = texture;
									}

								}
								// done is set before the callbacks run, so a callback already sees
								// a finished request.
								Data.done = true;
								isStop = true;
								if (status == HttpStatus.OK)
								{
									// コールバックで呼び出し
									if (DoneCallback != null)
									{
										try
										{
											DoneCallback(Data);
										}
										catch (System.Exception)
										{
											// コールバックに起因する場合はシカトする
										}
									}
								}
								else
								{
									if (ErrorCallback != null)
									{
										try
										{
											ErrorCallback(Data);
										}
										catch (System.Exception)
										{
											// コールバックに起因する場合はシカトする
										}
									}
								}
								NullObject._(www, (o) => { o.Dispose(); });
								www = null;
							}
						}
					}
					else
					{
						//進捗率を記録
						Data.progress = (int)(www.progress * 100);
						//進捗値があがっていたら通信時間を延長
						if (beforeProgress < Data.progress)
						{
							int timeoutsec = GetTimeOutSeconds();
							// Each rise gives another full timeout window. A transfer that stalls
							// is cut off 10 s after its last rise.
							timeOutTime = System.DateTime.Now.AddSeconds(timeoutsec);
							beforeProgress = Data.Progress;
						}

						string backupUrl = Url;
						if (!mLastHttpProgressString.Equals(backupUrl) || mLastHttpProgressStringCount >= 20)
						{
							mLastHttpProgressString = backupUrl;
							mLastHttpProgressStringCount = 1;
						}
						else
						{
							mLastHttpProgressStringCount++;
						}

						// ProgressBarなどへの進捗コールバック
						if (ProgressCallback != null)
						{
							try
							{
								ProgressCallback(Data);
							}
							catch (System.Exception)
							{
								// コールバックに起因する場合はシカトする
							}
						}

						// A timed-out try is retried like a server error while retries remain.
						// After that the request ends with ERROR_TIME_OUT.
						if (now > timeOutTime)
						{
							// タイムアウト時にリトライ可能なら再度通信を開始
							//失敗しない限り時間ずっとサーバへ接続をする
							//サーバに負荷がかかって遅いのか、Wifiが強豪で弱すぎるのか、たまにわからない時があるので
							if (MaxRetryCount > NowRetryCount)
							{
								NullObject._(www, (o) => { o.Dispose(); });
								www = null;
								int wait_sec = GetWaitSeconds();
								retryStartTime = now.AddSeconds(wait_sec);
								NowRetryCount++;
								// Unused assets are unloaded each time a timed-out try is dropped
								// for a retry.
								Resources.UnloadUnusedAssets();
							}
							else
							{
								//リトライが無い場合はタイムアウト通信を明示的に通信を終了させる
								Data.status = HttpStatus.ERROR_TIME_OUT;
								Data.done = true;
								isStop = true;
								if (ErrorCallback != null)
								{
									try
									{
										ErrorCallback(Data);
									}
									catch (System.Exception)
									{
										// コールバックに起因する場合はシカトする
									}
								}
							}
						}
					}
				}

				// 通信終了したかを返す
				return isStop;
			}

			/// <summary>
			/// 通信時間取得
			/// </summary>
			/// <returns></returns>
			private int GetTimeOutSeconds()
			{
				// The mode's int value indexes retryInfos.
				return Http.retryInfos[(int)ThreadRetryMode].TimeOutSecond;
			}

			/// <summary>
			/// 通信待ち時間
			/// 通信中が停滞する場合に再度通信を行うため
			/// </summary>
			/// <returns></returns>
			private int GetWaitSeconds()
			{
				// With no wait, a retry starts on the next Run after a failure.
				return 0;
			}

			/// <summary>
			/// リトライ回数を取得
			/// </summary>
			/// <returns></returns>
			private int GetRetryMax()
			{
				return Http.retryInfos[(int)ThreadRetryMode].RetryMax;

			}

		}
	}
}
