using UnityEngine;
using System.Collections.Generic;

#if UNITY_IPHONE
using System;
using System.Collections;
#endif
#if UNITY_2017_2_OR_NEWER
using UnityEngine.Networking;
#endif
public class WebViewObject : MonoBehaviour
{
    public const int RECEIVE_JS = 0;                                    //JSから送られてきた
    public const int RECEIVE_COOKIE = 1;                                //クッキー経由で送られてきた
    public const int RECEIVE_URL = 2;                                    //URL経由で送られてきた(非推奨)
    public const int RECEIVE_BUTTON = 3;                                //ボタン押下通知
    public const int RECEIVE_WEB_LOAD_FINISH = 4;
    public const int RECEIVE_WEB_LOAD_START = 5;
    public const int RECEIVE_PAYMENT_PROCESS = 6;
    public const int RECEIVE_PAYMENT_CLOSE = 7;
    public const int RECEIVE_SNS = 8;
    public const int RECEIVE_CAPTURE_SUCCESS = 9;                       // キャプチャ成功
    public const int RECEIVE_CAPTURE_FAILED = 10;                       // キャプチャ失敗
    public const int RECEIVE_IOS_URL = 40;                              //iosでtransitionするときのurl
    public const int RECEIVE_FOOTER_BANNER = 41;                        //広告
    public const int RECEIVE_PAYMENT_FINISH_STORE = 50;                 //決済処理（apple/googleストア処理）完了
    public const int RECEIVE_CLIPBOARD = 60;                            //クリップボードから文字列返却
    public const int RECEIVE_FADE_IN_END = 70;                          //かけら画面　フェードイン終了
    public const int RECEIVE_FADE_OUT_END = 71;                         //かけら画面　フェードアウト終了
    private System.Action<int,string> callback;
    private int m_type;

    private AndroidJavaObject webView = null;
    static System.Object lockObject = new System.Object();

    //引数はmessageで内容を直接behaviour経由で返すタイプと返さないタイプ。
    public void Init(
        int type,
        int target,
        System.Action<int, string> cb = null)
    {
        callback = cb;
        m_type = type;

#if UNITY_ANDROID
        lock (lockObject)
        {
            webView = new AndroidJavaObject("net.gree.unitywebview.WebViewPlugin");
            webView.Call("Init", gameObject.name, type);
        }
#endif
    }

    void OnDestroy()
    {
#if UNITY_ANDROID
        if (webView == null)
            return;

        lock (lockObject)
        {
            webView.Call("Destroy");
        }
#endif
    }

    public AndroidJavaObject GetAndroidJavaObject()
    {
        return webView;
    }

    public void SetMargins(int left, int top, int right, int bottom)
    {
#if UNITY_ANDROID
        if (webView == null)
            return;

        lock (lockObject)
        {
            webView.Call("SetMargins", left, top, right, bottom);
        }
#endif
    }

    public void SetVisibility(bool v, bool touchLock)
    {
#if UNITY_ANDROID
        if (webView == null)
            return;

        lock (lockObject)
        {
            webView.Call("SetVisibility", v, touchLock);
        }
#endif
    }

    public void SetVisibilityDelay(bool v, bool touchLock, float delaySec, System.Action<bool> callback = null)
    {
        StartCoroutine(_SetVisibilityDelay(v, touchLock, delaySec, callback));
    }

    private System.Collections.IEnumerator _SetVisibilityDelay(bool v, bool touchLock, float delaySec, System.Action<bool> callback = null)
    {
        yield return new WaitForSeconds(delaySec);

        if (callback != null)
        {
            callback(v);
        }

        SetVisibility(v, touchLock);
    }

    public void LoadURL(string url, string gid, string sid, string bk)
    {
#if UNITY_ANDROID
        if (webView == null)
            return;
        if (gid == null) gid = " ";
        if (sid == null) sid = " ";

        lock (lockObject)
        {
            webView.Call("LoadURL", url, gid, sid, bk);
        }
#endif
    }

    public void PostURL(string url, string postStr, byte[] postData)
    {
#if UNITY_ANDROID
        if (webView == null)
            return;

        lock (lockObject)
        {
            webView.Call("PostURL", url, postData);
        }
#endif
    }

    public void CancelLoad()
    {
#if UNITY_ANDROID
        if (webView == null)
            return;

        lock (lockObject)
        {
            webView.Call("CancelLoad");
        }
#endif
    }

    public void ReloadCurrentRequest()
    {
    }

    public void PutCookie(string key, string val, int target)
    {
#if UNITY_ANDROID
        lock (lockObject)
        {
            string cookie = key + "=" + val;
            webView.Call("PutCookie", cookie);
        }
#endif
    }

    public void PutCookieToConnect(string key, string val, int target)
    {
#if UNITY_ANDROID
        lock (lockObject)
        {
            string cookie = key + "=" + val;
            webView.Call("PutCookieToConnect", cookie);
        }
#endif
    }

    public void ClearCookie(string url, string key, int target)
    {
#if UNITY_ANDROID
        lock (lockObject)
        {
            webView.Call("ClearCookie", url, key);
        }
#endif
    }
    public void ClearWebCache()
    {
#if UNITY_ANDROID
        if (webView == null)
            return;

        lock (lockObject)
        {
            webView.Call("clearWebViewCache");
        }
#endif
    }
    public void StartPaymentObserver(string sid)
    {
    }

    public void EvaluateJS(string js, float delay)
    {
        if (delay > 0) {
            StartCoroutine(EvaluateJSDelay(js, delay));
            return;
        }

#if UNITY_ANDROID
        if (webView == null)
            return;

        lock (lockObject)
        {
            webView.Call("EvaluateJS", js);
        }
#endif
    }

    private System.Collections.IEnumerator EvaluateJSDelay(string js, float delay)
    {
        yield return new WaitForSeconds(delay);
        EvaluateJS(js, 0);
    }

    public void SetFinishedTutorialFlag(bool flag)
    {
#if UNITY_ANDROID
        if (webView == null)
            return;

        lock (lockObject)
        {
            webView.Call("setFinishedTutorialFlag", flag);
        }
#endif
    }

    public void Capture()
    {
#if UNITY_ANDROID
        lock (lockObject)
        {
            webView.Call("capture");
        }
#endif
    }

    public string GetWebViewVersion()
    {
#if UNITY_ANDROID
        if (webView == null)
            return string.Empty;

        lock (lockObject)
        {
            return webView.CallStatic<string>("GetWebViewVersion");
        }
#else
        return string.Empty;
#endif
    }

    public void OpenIndicator()
    {
#if UNITY_ANDROID
        lock (lockObject)
        {
            webView.Call("OpenIndicator");
        }
#endif
    }

    public void OpenIndicatorByTypeAndUrl(int type, string url)
    {
#if UNITY_ANDROID
        lock (lockObject)
        {
            webView.Call("OpenIndicatorByTypeAndUrl", type, url);
        }
#endif
    }
    public void CloseIndicator()
    {
#if UNITY_ANDROID
        lock (lockObject)
        {
            webView.Call("CloseIndicator");
        }
#endif
    }

    public void SetLayoutMode(int _mode)
    {
#if UNITY_ANDROID
        lock (lockObject)
        {
            webView.Call("setLayoutMode", _mode);
        }
#endif
    }
    public void CallFromJS(string message)
    {
        if (callback != null)
            callback(RECEIVE_JS, message);
    }

    public void CallFromCookie(string cookie)
    {
        if (callback != null)
            callback(RECEIVE_COOKIE, cookie);
    }

    public void CallFromUrl(string url)
    {
        if (callback != null)
            callback(RECEIVE_URL, url);
    }

    //Unityのボタン押下通知用コールバック
    public void CallFromButton(string url)
    {
        if (callback != null)
            callback(RECEIVE_BUTTON, url);
    }

    //web読み込み完了のコールバック
    public void CallFromWebViewLoadFinish(string partsId)
    {
        if (callback != null)
            callback(RECEIVE_WEB_LOAD_FINISH, partsId);
    }

    //web読み込み開始のコールバック
    public void CallFromWebViewLoadStart(string partsId)
    {
        if (callback != null)
            callback(RECEIVE_WEB_LOAD_START, partsId);
    }

    //決済イベント完了系コールバック
    public void CallFromPayment(string url)
    {
        if (callback != null)
            callback(RECEIVE_PAYMENT_PROCESS, url);
    }
    public void CallFromPaymentClose(string param)
    {
        if (callback != null)
            callback(RECEIVE_PAYMENT_CLOSE, param);
    }

    //SNS経由でのアクセス
    public void CallFromSNS(string param)
    {
        if (callback != null)
            callback(RECEIVE_SNS, param);
    }

    //iOSキャプチャ成功
    public void CallFromCaptureSucceeded(string param)
    {
        if (callback != null)
            callback(RECEIVE_CAPTURE_SUCCESS, param);
    }

    //iOSキャプチャ失敗
    public void CallFromCaptureFailed(string param)
    {
        if (callback != null)
            callback(RECEIVE_CAPTURE_FAILED, param);
    }

    public void CallFromIosUrl(string param)
    {
        if (callback != null)
            callback(RECEIVE_IOS_URL, param);
    }

    //フッターバナー
    public void CallFromFooterBanner(string param)
    {
        if (callback != null)
            callback(RECEIVE_FOOTER_BANNER, param);
    }

    // apple/googleストア処理完了
    public void CallFromPaymentFinishByStore(string param)
    {
        if (callback != null)
            callback(RECEIVE_PAYMENT_FINISH_STORE, param);
    }

    //クリップボードから文字列返却
    public void CallFromClipboard(string param)
    {
        if (callback != null)
            callback(RECEIVE_CLIPBOARD, param);
    }

    //かけら画面　フェードイン終了
    public void CallFromFadeInEnd(string param)
    {
        if (callback != null)
            callback(RECEIVE_FADE_IN_END, param);
    }

    //かけら画面　フェードアウト終了
    public void CallFromFadeOutEnd(string param)
    {
        if (callback != null)
            callback(RECEIVE_FADE_OUT_END, param);
    }

    public void ToggleSubMenu()
    {
    }

    public void CloseSubMenu()
    {
#if UNITY_ANDROID
        if (webView == null)
            return;

        lock (lockObject)
        {
            webView.Call("CloseSubMenu");
        }
#endif
    }

    public void ShowBackButton()
    {
#if UNITY_ANDROID
        if (webView == null)
            return;

        lock (lockObject)
        {
            webView.Call("ShowBackButton");
        }
#endif
    }

    public void HideBackButton()
    {
#if UNITY_ANDROID
        if (webView == null)
            return;

        lock (lockObject)
        {
            webView.Call("HideBackButton");
        }
#endif
    }

    public void ShowPlayingVoice()
    {
#if UNITY_ANDROID
        if (webView == null)
            return;

        lock (lockObject)
        {
            webView.Call("showPlayingVoice");
        }
#endif
    }

    public void HidePlayingVoice()
    {
#if UNITY_ANDROID
        if (webView == null)
            return;

        lock (lockObject)
        {
            webView.Call("hidePlayingVoice");
        }
#endif
    }

    //クリップボードに文字列をコピー
    public void CopyTextToClipboard(string text)
    {
#if UNITY_ANDROID
        if (webView == null)
            return;

        lock (lockObject)
        {
            webView.Call("CopyTextToClipboard", text);
        }
#endif
    }

    //クリップボード内の文字列を取得
    public void RequestTextFromClipboard(int clipType)
    {
#if UNITY_ANDROID
        if (webView == null)
            return;

        lock (lockObject)
        {
            webView.Call("RequestTextFromClipboard", clipType);
        }
#endif
    }
}
