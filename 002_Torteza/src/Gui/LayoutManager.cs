/*
 * Holds one component that owns three WebViewObjects and keeps their per-view state in parallel
 * arrays indexed by GUI_KIND. OnReceive turns each plugin callback into that state: load start and
 * finish flags, the last requested URL, the back target, BGM changes, and a layout refresh when
 * the main page crosses into or out of the mypage. Several fields carry one request over to a
 * later callback: isDecideBackUrl covers the next main load, alertUrl lasts until WebViewInput
 * closes the alert, and paymentUrl and paymentJs last until CloseConnectPayment. Main's step
 * machine drives the manager through GetInstance, which creates it on first use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Torteza;
using Torteza.Utility;
using Web;

namespace Gui
{
	/// <summary>
	/// WebViewレイアウト管理 (シングルトン).
	/// WebViewObjectの各ビューを作り、ページ読み込み・戻るボタン・ネイティブシーン・フッター/マイページの配置をまとめる.
	/// WebViewからのコールバックはAppCommandに渡す.
	/// </summary>
	public class LayoutManager : MonoBehaviour
	{
		/// <summary>
		/// ビューの種類 (WebViewObjectの添字).
		/// </summary>
		public enum GUI_KIND
		{
			/// <summary>
			/// MAIN takes WebView.WEBVIEW_MAIN (0), so PASSING is 1 and ALERT is 2. This order must
			/// match viewNames, because every per-view array is indexed by these values.
			/// </summary>
			MAIN = WebView.WEBVIEW_MAIN,
			PASSING,
			ALERT,
		}

		/// <summary>
		/// 表示モード (layout_mode_N の N).
		/// </summary>
		public enum DrawMode
		{
			/// <summary>
			/// Only 0 has a name. ChangeViewMode casts whatever int it is given, so GetMode can
			/// also return 1 when UpdateViewModeDefaultDelay picks it.
			/// </summary>
			PORTRAIT = 0,
		}

		/// <summary>
		/// Awake sets this, not GetInstance, so it refers to whichever LayoutManager woke last.
		/// </summary>
		private static LayoutManager instance = null;

		/// <summary>
		/// The length of this array (3) sets the size of views, loading, loadFinish and
		/// lastRequestedUrl.
		/// </summary>
		private static readonly string[] viewNames = new string[] { "WebViewMain", "WebViewPassing", "WebViewAlert" };
		private WebViewObject[] views;
		private bool[] loading;
		private bool[] loadFinish;
		/// <summary>
		/// Holds the URL of each view's last RECEIVE_WEB_LOAD_START. It starts empty, and Reload
		/// treats empty as nothing to reload.
		/// </summary>
		private string[] lastRequestedUrl;

		private BackButton backButton;
		private DrawMode mode = DrawMode.PORTRAIT;
		/// <summary>
		/// One-shot flag. OpenMainView stores its isDecideBack here, the next main LOAD_START reads
		/// it, and then it is set back to true.
		/// </summary>
		private bool isDecideBackUrl = true;
		/// <summary>
		/// Records whether the last finished main URL contained "/mypage". OnMainPageFinish shows
		/// or hides the header only when this changes.
		/// </summary>
		private bool isMypage = false;
		/// <summary>
		/// Holds the URL of the alert on screen, or null when there is none.
		/// ChangeSceneNetworkError compares against it and the WebViewInput setter clears it.
		/// </summary>
		private string alertUrl = null;
		private string paymentUrl = string.Empty;
		private string paymentJs = string.Empty;

		/// <summary>
		/// アラート画面からの入力 ("retry" / "end"). 入力があるとアラートを閉じる.
		/// </summary>
		private string webViewInput = null;
		public string WebViewInput
		{
			get { return webViewInput; }
			set
			{
				webViewInput = value;
				// The alert is hidden only when there is both an input and an open alert. Example:
				// setting "retry" while the network error alert is up hides the ALERT view and
				// nulls alertUrl, so the next ChangeSceneNetworkError opens it again; setting null
				// only stores the value.
				if (value != null && alertUrl != null)
				{
					views[(int)GUI_KIND.ALERT].SetVisibility(false, false);
					alertUrl = null;
				}
			}
		}

		public static LayoutManager GetInstance()
		{
			// AddComponent on the new active object runs Awake at once, and Awake sets instance,
			// so the first call already returns the new component. DontDestroyOnLoad keeps it
			// across scene loads.
			if (instance == null)
			{
				GameObject obj = new GameObject("LayoutManager");
				DontDestroyOnLoad(obj);
				obj.AddComponent<LayoutManager>();
			}
			return instance;
		}

		void Awake()
		{
			instance = this;
			int count = viewNames.Length;
			views = new WebViewObject[count];
			loading = new bool[count];
			loadFinish = new bool[count];
			lastRequestedUrl = new string[count];
			for (int i = 0; i < count; i++)
			{
				GameObject obj = new GameObject(viewNames[i]);
				obj.transform.parent = transform;
				// The loop copies i for the lambda. A for loop's variable is shared by all
				// iterations, so capturing i directly would give every callback the final value 3.
				int kind = i;
				views[i] = obj.AddComponent<WebViewObject>();
				views[i].Init(kind, kind, (type, message) => OnReceive(kind, type, message));
				lastRequestedUrl[i] = string.Empty;
			}
			// ネイティブダイアログはメインビューのプラグインで出す
			NativeDialogBox.SetAndroidJavaObject(views[(int)GUI_KIND.MAIN].GetAndroidJavaObject());
			// BackButton gets this manager, and Update forwards every frame to it.
			backButton = new BackButton(this);
		}

		void Update()
		{
			backButton.Update();
		}

		/// <summary>
		/// WebViewからのコールバック.
		/// </summary>
		private void OnReceive(int kind, int type, string message)
		{
			// Callback types that are not listed here are ignored.
			switch (type)
			{
				case WebViewObject.RECEIVE_JS:
				case WebViewObject.RECEIVE_COOKIE:
				case WebViewObject.RECEIVE_URL:
					new AppCommand(message).Execute();
					break;
				case WebViewObject.RECEIVE_BUTTON:
					new AppCommand(message).ExecuteForButton();
					break;
				case WebViewObject.RECEIVE_WEB_LOAD_START:
					// Between start and finish, IsLoading(kind) is true and IsLoadFinish(kind) is
					// false for that view; the finish callback flips both.
					loading[kind] = true;
					loadFinish[kind] = false;
					lastRequestedUrl[kind] = message;
					if (kind == (int)GUI_KIND.MAIN)
					{
						// Example: Reload calls OpenMainView(url, false), so the reloaded page
						// does not replace the back target. The flag returns to true right after,
						// so later loads decide the back target again.
						if (isDecideBackUrl)
						{
							backButton.decideBackURL(message);
						}
						isDecideBackUrl = true;
						Sound sound = Sound.GetInstance();
						if (sound != null)
						{
							sound.ChangeBGMOnPageStart(message);
						}
					}
					break;
				case WebViewObject.RECEIVE_WEB_LOAD_FINISH:
					loading[kind] = false;
					loadFinish[kind] = true;
					if (kind == (int)GUI_KIND.MAIN)
					{
						OnMainPageFinish(message);
					}
					break;
				case WebViewObject.RECEIVE_PAYMENT_PROCESS:
					OpenMainView(message);
					break;
				case WebViewObject.RECEIVE_PAYMENT_CLOSE:
					CloseConnectPayment();
					break;
				case WebViewObject.RECEIVE_CAPTURE_SUCCESS:
					OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.CAPTURE_ANDROID_OK));
					break;
				case WebViewObject.RECEIVE_CAPTURE_FAILED:
					OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.CAPTURE_ANDROID_ERROR));
					break;
				case WebViewObject.RECEIVE_CLIPBOARD:
					// 貼り付けた文字列をページに返す
					CallWebPartsJavaScript(kind, "receiveClipboardText(\"" + WWW.EscapeURL(message) + "\")", -0.1f);
					break;
			}
		}

		/// <summary>
		/// メインビューのページ読み込み完了: BGM、マイページヘッダー、フッター.
		/// </summary>
		private void OnMainPageFinish(string url)
		{
			Sound sound = Sound.GetInstance();
			if (sound != null)
			{
				sound.ChangeBGMOnPageFinish(url);
			}
			// A null URL counts as not on the mypage.
			bool mypage = url != null && url.Contains("/mypage");
			if (mypage != isMypage)
			{
				isMypage = mypage;
				if (mypage)
				{
					SephiNguiMypage.Show();
				}
				else
				{
					SephiNguiMypage.Hide();
				}
				// ReSetLayout runs after Show or Hide so the top margin uses the new header state.
				ReSetLayout();
			}
			// This runs on every main page finish, not only when the mypage state changes.
			SephiNguiFooter.SetEnabled(true);
			SephiNguiFooter.StartFooterBadgeApi(url);
		}

		/// <summary>
		/// メインビューでページを開く. ネイティブシーンは閉じる.
		/// </summary>
		/// <param name="isDecideBack">読み込み開始時に戻り先を決め直すか</param>
		/// <param name="postData">POSTで送る場合のデータ</param>
		public void OpenMainView(string url, bool isDecideBack = true, byte[] postData = null)
		{
			// The native scene is destroyed before the main view is shown; OpenNativeScene does
			// the reverse.
			SephiNguiRoot.DestroyScene();
			WebViewObject view = views[(int)GUI_KIND.MAIN];
			view.SetVisibility(true, false);
			isDecideBackUrl = isDecideBack;
			if (postData != null)
			{
				// A POST passes null where LoadURL passes the login id, session id and bridge key.
				view.PostURL(url, null, postData);
			}
			else
			{
				view.LoadURL(url, RalviVo.Controller.LoginID, RalviVo.Controller.ConnectSessionID, GameManager.bridgeKey);
			}
		}

		/// <summary>
		/// ネイティブシーンを開く. メインビューは隠す.
		/// </summary>
		public void OpenNativeScene(string sceneName, Dictionary<string, string> getParams)
		{
			views[(int)GUI_KIND.MAIN].SetVisibility(false, false);
			SephiNguiRoot.LoadScene(sceneName, getParams);
		}

		/// <summary>
		/// アラートビューを開く.
		/// </summary>
		public void OpenAlert(string url)
		{
			// 入力は表示中のアラートへの答え
			webViewInput = null;
			// alertUrl is set before loading, so ChangeSceneNetworkError already sees the alert
			// while its page is still loading.
			alertUrl = url;
			WebViewObject view = views[(int)GUI_KIND.ALERT];
			view.LoadURL(url, RalviVo.Controller.LoginID, RalviVo.Controller.ConnectSessionID, GameManager.bridgeKey);
			view.SetVisibility(true, true);
		}

		/// <summary>
		/// ネットワークエラー画面へ. 既に表示中ならfalse.
		/// </summary>
		public bool ChangeSceneNetworkError()
		{
			string url = LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.NETWORK_ERROR);
			// Example: while the network error alert is open, a second call returns false without
			// reloading it. Once WebViewInput has cleared alertUrl, the call opens the alert again
			// and returns true.
			if (url == alertUrl)
			{
				return false;
			}
			OpenAlert(url);
			return true;
		}

		public void Reload()
		{
			// This is the URL of the last main load start, which may be a page that did not
			// finish.
			string url = lastRequestedUrl[(int)GUI_KIND.MAIN];
			if (!string.IsNullOrEmpty(url))
			{
				OpenMainView(url, false);
			}
		}

		public void GoBack()
		{
			backButton.GoBack();
		}

		public void HideBackButton()
		{
			views[(int)GUI_KIND.MAIN].HideBackButton();
		}

		public bool IsLoading()
		{
			return IsLoading((int)GUI_KIND.MAIN);
		}

		public bool IsLoading(int kind)
		{
			// kind must be a GUI_KIND value from 0 to 2; anything else makes the array access
			// throw IndexOutOfRangeException.
			return loading[kind];
		}

		public bool IsLoadFinish(int kind)
		{
			return loadFinish[kind];
		}

		public string GetLastRequestedUrl(int kind)
		{
			return lastRequestedUrl[kind];
		}

		public void CallWebPartsJavaScript(int kind, string js, float delay)
		{
			views[kind].EvaluateJS(js, delay);
		}

		public void OpenIndicator()
		{
			views[(int)GUI_KIND.MAIN].OpenIndicator();
		}

		public void OpenIndicatorByTypeAndUrl(Indicator.IndicateType type, string url)
		{
			views[(int)GUI_KIND.MAIN].OpenIndicatorByTypeAndUrl((int)type, url);
		}

		public void CloseIndicator()
		{
			views[(int)GUI_KIND.MAIN].CloseIndicator();
		}

		/// <summary>
		/// クッキー設定 ("key=value").
		/// </summary>
		public void PutCookie(string cookie)
		{
			// The cookie splits at the first '=': "a=b=c" gives the key "a" and the value "b=c".
			int index = cookie.IndexOf('=');
			views[(int)GUI_KIND.MAIN].PutCookie(cookie.Substring(0, index), cookie.Substring(index + 1), 0);
		}

		public void ClearCookie(string key)
		{
			views[(int)GUI_KIND.MAIN].ClearCookie(AppConfig.GetHttp() + AppConfig.GetDomain(), key, 0);
		}

		public void ClearWebCache()
		{
			foreach (WebViewObject view in views)
			{
				view.ClearWebCache();
			}
		}

		public string GetWebViewVersion()
		{
			// A null version from the plugin becomes an empty string.
			return views[(int)GUI_KIND.MAIN].GetWebViewVersion() ?? string.Empty;
		}

		public DrawMode GetMode()
		{
			return mode;
		}

		public float GetViewAspect()
		{
			// The cast to float comes before the division, so a 1080x1920 screen gives 0.5625
			// rather than the integer result 0.
			return (float)Screen.width / Screen.height;
		}

		/// <summary>
		/// マイページヘッダーとフッターの高さでメインビューの余白を決める.
		/// </summary>
		public void ReSetLayout()
		{
			// The header and footer heights are cast to int, which truncates any fraction.
			int top = isMypage ? (int)SephiNguiMypage.GetHeight() : 0;
			int bottom = SephiNguiFooter.IsVisible() ? (int)SephiNguiFooter.GetHeight() : 0;
			views[(int)GUI_KIND.MAIN].SetMargins(0, top, 0, bottom);
		}

		public void ToggleSubMenu()
		{
			views[(int)GUI_KIND.MAIN].ToggleSubMenu();
		}

		public void CloseSubMenu()
		{
			views[(int)GUI_KIND.MAIN].CloseSubMenu();
			if (SephiNguiFooter.IsVisible())
			{
				SephiNguiFooter.CloseSubMenu();
			}
		}

		public void ChangeViewModeDelay(int _mode, float delay, string url = null)
		{
			StartCoroutine(ChangeViewMode(_mode, delay, url));
		}

		/// <summary>
		/// 保存されたフルスクリーン設定の表示モードにする (フル:0、それ以外:1).
		/// </summary>
		public void UpdateViewModeDefaultDelay(string url)
		{
			// The stored Screen_Full value defaults to 1. A positive value selects mode 0, and 0
			// or below selects mode 1, applied after 0.2 seconds.
			ChangeViewModeDelay(SyterelPlayerPrefs.GetInt("Screen_Full", 1) > 0 ? 0 : 1, 0.2f, url);
		}

		private IEnumerator ChangeViewMode(int _mode, float delay, string url)
		{
			yield return new WaitForSeconds(delay);
			// After the wait, every view gets the same mode, then the aspect and margins are
			// recomputed, and only then is the optional URL opened.
			mode = (DrawMode)_mode;
			foreach (WebViewObject view in views)
			{
				view.SetLayoutMode(_mode);
			}
			SephiNguiRoot.UpdateAspect();
			ReSetLayout();
			if (url != null)
			{
				OpenMainView(url);
			}
		}

		public void ShowPlayingVoice()
		{
			views[(int)GUI_KIND.MAIN].ShowPlayingVoice();
		}

		public void HidePlayingVoice()
		{
			views[(int)GUI_KIND.MAIN].HidePlayingVoice();
		}

		public void CopyTextToClipboard(string text)
		{
			views[(int)GUI_KIND.MAIN].CopyTextToClipboard(text);
		}

		public void RequestTextFromClipboard(int clipType)
		{
			views[(int)GUI_KIND.MAIN].RequestTextFromClipboard(clipType);
		}

		/// <summary>
		/// 課金. ストアの結果が出たらコールバックURLを開き、JSを実行する.
		/// </summary>
		public void OpenConnectPayment(string productId, int type, string typeId, string url, string js)
		{
			// These are stored before Purchase so that CloseConnectPayment, whether called at the
			// end of this method or from RECEIVE_PAYMENT_CLOSE, can open the URL and run the JS.
			paymentUrl = url;
			paymentJs = js;
			OpenIndicatorByTypeAndUrl(Indicator.IndicateType.API, LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.CONNECT_PAYMENT));
			double price;
			// The price is tracked only when Purchase returns true; CloseConnectPayment runs
			// either way.
			if (Billing.Purchase(productId, type, typeId, out price))
			{
				AdvertiseCall.TrackPurchase(productId, price);
			}
			CloseConnectPayment();
		}

		public void CloseConnectPayment()
		{
			CloseIndicator();
			if (!string.IsNullOrEmpty(paymentUrl))
			{
				// The stored URL goes through LayoutUrl.GetUrl, and the JS runs 0.5 seconds after
				// the main view has started loading.
				OpenMainView(LayoutUrl.GetUrl(paymentUrl));
			}
			if (!string.IsNullOrEmpty(paymentJs))
			{
				CallWebPartsJavaScript((int)GUI_KIND.MAIN, paymentJs, 0.5f);
			}
			// Clearing the fields means a second close only closes the indicator and opens
			// nothing.
			paymentUrl = string.Empty;
			paymentJs = string.Empty;
		}

		/// <summary>
		/// スクリーンショットを撮る.
		/// </summary>
		public static void ReceiveCapture()
		{
			// This entry point is static; GetInstance creates the manager if it does not exist
			// yet.
			LayoutManager lm = GetInstance();
			CaptureScreen.CaptureScreenStart(lm);
			lm.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.CAPTURE_ANDROID_OK));
		}
	}
}
