/*
 * Drives the my-page panel. Show fades the panel in and starts a notice-board request, which is
 * sent again only after 300 seconds have passed since the last success. Update polls the request;
 * on success, the text is split into messages that slide across infoLabel one after another in an
 * endless loop chained through iTween completion callbacks. Hide fades the panel out and stops the
 * slide. Fades come from the TweenAlpha components on baseSprite, chosen by tween group, and
 * isAlpha marks a fade in progress.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Torteza;

public class SephiNguiMypage : MonoBehaviour
{
    //定義
    private const double ACCESS_INTERVAL = 300;

    //インスタンス
    private static SephiNguiMypage instance = null;
    /// <summary>
    /// Example: "A      B" splits into "A" and "B". Empty pieces are dropped.
    /// </summary>
    private static readonly string[] stringSeparators = new string[] { "      " };

    //ユーザーデータ表示ベースパネル
    public UISprite baseSprite;
    //掲示板ラベル
    public UILabel infoLabel;
    //ミッションラベル
    public UILabel missionLabel;

    private TweenAlpha[] m_TweenAlphas;
    private SephiNguiAspect aspectCom;
    private int informationId;

    private bool isInRequest = false;
    /// <summary>
    /// Starts in the past so that the first Show sends a request at once.
    /// </summary>
    private DateTime nextAccess = DateTime.MinValue;
    private Torteza.Net.ApiConnect con = new Torteza.Net.ApiConnect();
    private string[] messageList = null;
    /// <summary>
    /// Starts at −1 so that the first increment in StartSlideIn selects message 0.
    /// </summary>
    private int msgIndex = -1;
    private bool isAlpha = false;

    /**
	 * マイページ表示
	 */
    public static void Show()
    {
        if (instance != null && instance.baseSprite != null)
        {
            if (!instance.baseSprite.gameObject.activeSelf || instance.isAlpha)
            {
                // The fade-in runs only when the panel was hidden or is fading out, so calling
                // Show again does not restart the tween.
                instance.StartTweenAlpha((int)NGUIHelper.PANEL_ALPHA_GRUPE.OPEN, new EventDelegate(instance.ShowAlphaEnd));
            }
            // Each Show also calls StartInfoRequest, which either sends a request or, if the
            // interval has not passed, replays the messages it already has.
            instance.baseSprite.gameObject.SetActive(true);
            instance.StartInfoRequest();
        }
    }

    /**
	 * マイページ非表示
	 */
    public static void Hide()
    {
        if (instance != null && instance.baseSprite != null)
        {
            // A visible panel fades out and is deactivated in HideAlphaEnd; an already inactive
            // one is simply kept inactive.
            if (instance.baseSprite.gameObject.activeSelf)
            {
                instance.StartTweenAlpha((int)NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE, new EventDelegate(instance.HideAlphaEnd));
            }
            else
            {
                instance.baseSprite.gameObject.SetActive(false);
            }
            // Stops any message slide in progress on the label.
            iTween.Stop(instance.infoLabel.gameObject);
        }
    }

    /**
	 * 動的なマイページの高さを返す
	 */
    public static float GetHeight()
    {
        float height = 0;
        if (instance != null && instance.baseSprite != null)
        {
            // Uses the atlas sprite's own pixel height, not the widget's size. Example: 200 × 1280
            // / 600 ≈ 426.7, and an aspect multiplier of 0.8 gives about 341.3.
            float spriteHeight = instance.baseSprite.GetAtlasSprite().height;
            float nguiScale = Screen.height / SephiNguiRoot.GetBaseHeight();
            height = spriteHeight * nguiScale;
            if (instance.aspectCom != null)
            {
                height *= instance.aspectCom.GetMultScale();
            }
        }
        return height;
    }

    /**
	 * Awake.
	 */
    private void Awake()
    {
        instance = this;
        // The tweens are gathered in Awake because Start calls Hide, which fades through them.
        m_TweenAlphas = baseSprite.GetComponents<TweenAlpha>();
    }

    /**
	 * Start.
	 */
    private void Start()
    {
        aspectCom = GetComponent<SephiNguiAspect>();
        // The panel begins hidden; if baseSprite starts active, this runs the fade-out path.
        Hide();
    }

    /**
	 * 宝石ボタン押下処理.
	 */
    public void OnClickJewel()
    {
        string url = Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.SHOP_POINT_ITEM_LIST);
        // The shop page gets "/mypage", URL-escaped, as its back parameter.
        url = url + "?back=" + WWW.EscapeURL("/mypage");
		Gui.LayoutManager.GetInstance().OpenMainView(url);
    }

    /**
	 * 掲示板ボタン押下処理.
	 */
    public void OnClickInfoLabel()
    {
        Gui.LayoutManager.GetInstance().OpenMainView(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.MYPAGE_PARTNER_ACTION_AND_GREETING));
    }

    /**
	 * ミッションボタン押下処理.
	 */
    public void OnClickMissionLabel()
    {
        // informationId comes from the last successful reply. When it is absent there, it reads as
        // 0, and the achievement page opens instead of the info page.
        if (informationId != 0)
        {
            Gui.LayoutManager.GetInstance().OpenMainView(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.INFO));
        }
        else
        {
            Gui.LayoutManager.GetInstance().OpenMainView(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.ACHIEVEMENT));
        }
    }

    /**
	 * Update
	 */
    private void Update()
    {
        UpdateInfo();
    }

    /**
	 * マイページ情報取得中の処理
	 */
    private void UpdateInfo()
    {
        if (isInRequest)
        {
            // レスポンス待ち時
            con.Process();
            if (con.IsDone)
            {
                // Only STATE_SUCCESS counts as success. On any other state the interval is not set, so
                // the next Show tries again at once.
                if (con.State == Torteza.Net.ApiConnect.STATE_SUCCESS)
                {
                    // 通信正常終了時
                    string resultJson = con.ResponseJson;
                    IDictionary dict = (IDictionary)MiniJSON.Json.Deserialize(resultJson);
                    // Missing keys fall back to an empty string. The text and mission values are
                    // URL-unescaped before use.
                    string message = JsonAccessor.TryGetValueJ(dict, "text", string.Empty);
                    SetMessage(Uri.UnescapeDataString(message));

                    string mission = JsonAccessor.TryGetValueJ(dict, "mission", string.Empty);
                    missionLabel.text = Uri.UnescapeDataString(mission);

                    informationId = JsonAccessor.TryGetValueJ(dict, "informationId", 0);
                    // nextAccess is moved forward only on success.
                    nextAccess = DateTime.Now.AddSeconds(ACCESS_INTERVAL);
                }

                // Cleared on any completion, so a later Show can send a new request.
                isInRequest = false;
            }
        }
    }

    /**
	 * マイページ更新開始処理
	 */
    private void StartInfoRequest()
    {
        // Sends only when the interval has passed and no request is pending. Otherwise it replays
        // the stored messages, continuing from the current index after a 2-second delay.
        if (nextAccess < DateTime.Now && !isInRequest)
        {
            // 前回取得からINTERVAL以上経っていたら送信する
            infoLabel.text = string.Empty;
            con.Init(Web.ApiUrl.API_ID.SEPHI_NOTICEBOARD_INFO, true);
            con.SetAlertDisplay(false);
            con.AddGetParam("connectId", RalviVo.Controller.LoginID);
            con.Start();
            isInRequest = true;
        }
        else if (messageList != null && 0 < messageList.Length)
        {
            // The label is blanked before the slide so the last message does not stay visible
            // during the delay.
            infoLabel.text = string.Empty;
            StartSlideIn(2f);
        }
    }

    /**
	 * お知らせ文章を設定する
	 */
    private void SetMessage(string str)
    {
        messageList = str.Split(stringSeparators, StringSplitOptions.RemoveEmptyEntries);
        if (0 < messageList.Length)
        {
            msgIndex = -1;
            StartSlideIn(2f);
        }
    }

    /**
	 * お知らせをスライドインさせます
	 */
    public void StartSlideIn(float delay = 0)
    {
        // The index wraps around, and SetMessage sets it to -1 before this increment, so the first
        // pass shows the first message. This throws if messageList is null.
        msgIndex = (msgIndex + 1) % messageList.Length;
        infoLabel.text = messageList[msgIndex];

        // Earlier moves are cancelled first so that an old completion callback does not start a
        // second loop.
        iTween.Stop(infoLabel.gameObject);
        // Example with a delay of 2: the label jumps to x 220, slides in to −210 between 2 and 3.5
        // seconds, rests until 5.5 seconds, then slides out to −650 by 6.5 seconds. OnEndSlideOut
        // then shows the next message with no delay.
        Vector3 pos = infoLabel.gameObject.transform.localPosition;
        pos.x = 220;
        pos.y = -55;
        infoLabel.gameObject.transform.localPosition = pos;
        iTween.MoveTo(infoLabel.gameObject, iTween.Hash(
            "x", -210f,
            "islocal", true,
            "time", 1.5f,
            "delay", delay));
        iTween.MoveTo(infoLabel.gameObject, iTween.Hash(
            "x", -650f,
            "islocal", true,
            "time", 1f,
            "delay", delay + 3.5f,
            "oncomplete", "OnEndSlideOut",
            "oncompletetarget", gameObject));
    }

    /**
	 * お知らせスライドアウト完了時の処理
	 */
    public void OnEndSlideOut()
    {
        // Keeps the loop going for as long as the slide-out tweens are allowed to complete.
        StartSlideIn();
    }


    /**
	 * 指定したグループをTweenAlpha再生
	 */
    private void StartTweenAlpha(int group, EventDelegate eventDelegate = null)
    {
        // A new fade replaces one that is still running: the other group's tween stops, so its
        // finish callback does not run. isAlpha is cleared only by the finish callbacks.
        foreach (TweenAlpha tweenAlpha in m_TweenAlphas)
        {
            // Tweens in the requested group restart from their beginning with the new finish
            // callback; all others are switched off.
            if (tweenAlpha.tweenGroup == group)
            {
                tweenAlpha.SetOnFinished(eventDelegate);
                tweenAlpha.ResetToBeginning();
                tweenAlpha.enabled = true;
                isAlpha = true;
            }
            else
            {
                tweenAlpha.enabled = false;
            }
        }
    }

    /**
	 * フェードイン完了時の処理
	 */
    private void ShowAlphaEnd()
    {
        isAlpha = false;
    }

    /**
	 * フェードアウト完了時の処理
	 */
    private void HideAlphaEnd()
    {
        // Deactivating here, after the fade, lets the fade-out stay visible.
        isAlpha = false;
        baseSprite.gameObject.SetActive(false);
    }
}
