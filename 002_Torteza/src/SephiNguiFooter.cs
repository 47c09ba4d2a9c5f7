/*
 * Runs the footer bar as one live instance that static methods reach through a field set in Awake;
 * most of them return a default when no instance exists. Start collects every child button and its
 * badge sprite and label, loads the menu URL map from a JSON resource, and hides the footer. The
 * tap handlers open web views or app commands through the layout manager, close the sub-menu and
 * then disable the footer. A badge API reply fills the per-button counts and puts the sub-menu
 * total on main6. The isSubMenuOpen flag links the toggle handlers and GetHeight, which measures
 * to sub01 when the sub-menu is open and to lineSprite when it is closed.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class SephiNguiFooter : MonoBehaviour {
    /// <summary>
    /// Set in Awake. The static members read the footer through this field and do nothing useful
    /// until an instance has woken.
    /// </summary>
    private static SephiNguiFooter instance = null;

	/*----- メンバ定義 --------------------------------------------------------------------------------*/
	public UISprite lineSprite;
	public UISprite mypageButtonBg;
    public GameObject subMenuGroup;
    public UISprite sub01;
	public UIButton MenuButton;

	// FooterボタンのUIButtonリスト
	private UIButton[] buttonList = null;
	// FooterボタンのBadgeリスト
	private List<UISprite> badgeList = null;
	// FooterボタンのBadgeラベルリスト
	private List<UILabel> badgeLabelList = null;
	// サブメニューTweenAlphaリスト
	private TweenAlpha[] subMenuTweenAlphas = null;
	// サブメニュー開閉状態
	private bool isSubMenuOpen = false;
	// フッターバッジAPIデータ
	private FooterBadgeData footerBadgeData = new FooterBadgeData();
	// フッターメニューボタンURLマップ
	private Dictionary<string, string> footerMenuUrlDictionary = new Dictionary<string, string>();

    /*----- 外部インスタンス --------------------------------------------------------------------------*/
   public static void SetVisible(bool b)
	{
		if (instance != null) {
			instance.gameObject.SetActive(b);
		}
    }
    /// <summary>
    /// Uses activeInHierarchy, so the footer counts as hidden when an inactive parent hides it,
    /// even if its own object is active.
    /// </summary>
    public static bool IsVisible()
    {
        if (instance != null)
        {
            return instance.gameObject.activeInHierarchy;
        }
        return false;
    }

    // フッターUI有効設定
    public static void SetEnabled(bool _enabled)
    {
		if (instance != null) {
			// チュートリアル中は設定を無視して常に無効にする
			if (GameManager.isTutorialFinished == false) {
				_enabled = false;
			}
			// 有効設定がtrueならBG色をデフォに戻す
			if (_enabled)
			{
				// White is the normal tint; the disabled branch below uses the same half-grey for
				// the background, line, badges and labels.
				instance.mypageButtonBg.color = Color.white;
				instance.lineSprite.color     = Color.white;
			}
			// 有効設定がfalseならBG色をグレーに変える
			else
			{
				instance.mypageButtonBg.color = new Color(0.5f, 0.5f, 0.5f, 1f);
				instance.lineSprite.color     = new Color(0.5f, 0.5f, 0.5f, 1f);
			}
			// ボタンの有効・無効セット
			foreach (var b in instance.buttonList) {
				// buttonList holds every UIButton found under the footer in Start, so this enables
				// or disables all of them together, including MenuButton when it is a child.
				b.isEnabled = _enabled;
			}
			// Badgeの色をセット
			foreach (var s in instance.badgeList) {
				if (_enabled) { s.color = Color.white;                   }
				else {          s.color = new Color(0.5f, 0.5f, 0.5f, 1f); }
			}
			// Badgeラベルの色をセット
			foreach (var l in instance.badgeLabelList) {
				if (_enabled) { l.color = Color.white;                   }
				else {          l.color = new Color(0.5f, 0.5f, 0.5f, 1f); }
			}
		}
    }

	public static float GetHeight()
	{
        // Result is in screen pixels. Example: a local y of 100 with a footer scale of 1, on a
        // 1280-pixel screen with a base height of 600, gives 100 × 2.133 ≈ 213.3.
        if (instance != null && instance.lineSprite != null )
        {
            float height;
            // An open sub-menu makes the footer taller, so the measurement goes to sub01 instead
            // of the line sprite.
            if (instance.isSubMenuOpen)
            {
                /* NGUIのUIRootでscalingStyleにFixedHeightを使った場合、
                 * UIRootのscaleはscale = manualHeight / activeHeightがそのまま反映される。
                 * 
                 * つまり
                 * display height : 1280
                 * manualHeight : 600 だとすると
                 * scale = 600 / 1280 = 0.46875 がそのままUIRootのscaleになり、
                 * 全ゲームアセットがこの比率で縮小される。
                 */
                height = instance.sub01.transform.localPosition.y * instance.transform.localScale.y;
                // NGUIのintでの受け渡しは誤差大きめなのでfloatで高さを取得して画面の高さの比率をかける
                float nguiFootHeight = Screen.height / SephiNguiRoot.GetBaseHeight();

                // Screen.height is an int but GetBaseHeight returns a float, so the ratio above is
                // computed in floating point and not truncated.
                height = height * nguiFootHeight;
                return height;
            }
            else
            {
                /* NGUIのUIRootでscalingStyleにFixedHeightを使った場合、
                 * UIRootのscaleはscale = manualHeight / activeHeightがそのまま反映される。
                 * 
                 * つまり
                 * display height : 1280
                 * manualHeight : 600 だとすると
                 * scale = 600 / 1280 = 0.46875 がそのままUIRootのscaleになり、
                 * 全ゲームアセットがこの比率で縮小される。
                 */
                height = instance.lineSprite.transform.localPosition.y * instance.transform.localScale.y;
                // NGUIのintでの受け渡しは誤差大きめなのでfloatで高さを取得して画面の高さの比率をかける
                float nguiFootHeight = Screen.height / SephiNguiRoot.GetBaseHeight();

                height = height * nguiFootHeight;
                return height;
            }
        }
		// Returned when there is no instance or no lineSprite.
		return 0;
	}

    // フッターメニューボタンURLを取得
    public static string GetFooterMenuUrl(string menuKey)
    {
        // Keys come from the JSON map loaded once in Start. An unknown key and a missing instance
        // both give an empty string.
        if (instance != null)
        {
            if (instance.footerMenuUrlDictionary.ContainsKey(menuKey))
            {
                return instance.footerMenuUrlDictionary[menuKey];
            }
            else
            {
                return string.Empty;
            }
        }
        return string.Empty;
    }

	public static int GetNguiHeight()
	{
		if (instance != null) {
			// Measures in NGUI units rather than screen pixels: the two sprite heights are added,
			// multiplied by the x scale and truncated. Example: 40 + 80 = 120, at scale 0.5, gives
			// 60.
			return (int)(
				  ((float)instance.lineSprite.height + (float)instance.mypageButtonBg.height )
				  * instance.transform.localScale.x);
		}
		return 0;
	}

    /*----- 外部からの利用関数 （各scene内で利用）  ---------------------------------------------------*/
    internal static void StartFooterBadgeApi(string url, Dictionary<string, string> postParams = null)
    {
        // The reply goes to OnEndApi on this instance. SephiNguiRoot.LoadScene calls this with
        // "Native_" plus the scene name.
        if (instance != null)
        {
            SephiGameApi.RequestFooterBadge(instance.OnEndApi, url, postParams);
        }
    }

	// サブメニュー閉じる（URL設定はなしで）
	public static void CloseSubMenu(string url = null)
	{
		Gui.LayoutManager layout = Gui.LayoutManager.GetInstance();
		// Does something only while the sub-menu is open. It fades the group out, restores the
		// closed button sprite and makes the layout manager lay out again.
		if (instance.isSubMenuOpen) {
			NGUIHelper.AlphaStart( instance.subMenuGroup, NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE);
			instance.isSubMenuOpen = false;
			instance.MenuButton.normalSprite = "nav_06";
			layout.ReSetLayout();
		}
	}

	/*----- 内部define ---------------------------------------------------------------------------------*/
	// フッターバッジAPIデータクラス
	private class FooterBadgeData
	{
		/// <summary>
		/// Holds the key names for the badge reply. OnEndApi reads the result flag and the monthly
		/// payment value through them.
		/// </summary>
		public const string RESULT_KEY    = "result";
		public const string MAINBUTTON_KEY= "main";
		public const string SUBBUTTON_KEY = "sub";
		public const string PAY_KEY       = "pay";
	}

	private void Awake () {
        instance = this;
		// The panel two levels up and the sub-menu panel both start fully transparent. Their fades
		// are driven through NGUIHelper.AlphaStart and tweens elsewhere.
		UIPanel panel = transform.parent.parent.gameObject.GetComponent< UIPanel >();
		panel.alpha = 0f;
		panel = subMenuGroup.gameObject.GetComponent< UIPanel >();
		panel.alpha = 0f;

		// Cleared on wake and set again only by the pay value in a successful badge reply.
		SyterelPlayerInfo.isMonthly = false;
    }

    void Start () {
		// Must run before the badge loop below, which walks this array.
		buttonList = GetComponentsInChildren< UIButton >();
		// フッターメニューURLリストをjsonからロードしておく
		LoadFooterMenuUrl();
		// サブメニューのTweenAlpha再生オブジェクトを取得する
		subMenuTweenAlphas = subMenuGroup.GetComponents< TweenAlpha >();
		isSubMenuOpen = false;
		// Badgeリスト初期化
		if (badgeList == null) {
			badgeList = new List< UISprite >();
		} else {
			badgeList.Clear();
		}
		if (badgeLabelList == null) {
			badgeLabelList = new List< UILabel >();
		} else {
			badgeLabelList.Clear();
		}
		// Each button needs a child named Badge, and that child needs a child named Label. Both
		// lists are filled in buttonList order, and every badge stays hidden until a badge reply
		// arrives.
		foreach (var b in buttonList) {
			Transform t = b.transform.FindChild("Badge");
			t.gameObject.SetActive(false);
			badgeList.Add(t.GetComponent< UISprite >());
			Transform l = t.FindChild("Label");
			badgeLabelList.Add(l.GetComponent< UILabel >());
		}
		MenuButton.normalSprite = "nav_06";
        // The footer finishes setup hidden. A later SetVisible(true) shows it.
        SetVisible(false);
    }

	void Update () {
    }

	void OnDestroy()
	{
		badgeList.Clear();
		badgeList = null;
	}

    /// <summary>
    /// The map is rebuilt from the resource Json/footer_menu_url. If the resource is missing or the
    /// JSON is not an object, the map stays empty; each value is stored as its ToString text.
    /// </summary>
    private void LoadFooterMenuUrl()
    {
		// Clear
		footerMenuUrlDictionary.Clear();
		// URLリストjsonのロード
		TextAsset footerMenuUrl = Resources.Load("Json/footer_menu_url", typeof(TextAsset)) as TextAsset;
		if (footerMenuUrl != null)
		{
			var footerMapDictionary = MiniJSON.Json.Deserialize(footerMenuUrl.text) as Dictionary<string, object>;
			if (footerMapDictionary != null)
			{
				foreach(string key in footerMapDictionary.Keys)
				{
					footerMenuUrlDictionary.Add(key, footerMapDictionary[key].ToString());
				}
			}
		}
    }

	public void onPressMypage() {
		// Scales the first UIButton found in hierarchy order, which these handlers treat as the
		// my-page button.
		iTween.ScaleTo(buttonList[0].gameObject, iTween.Hash( "x", 1.1f, "y", 1.1f, "time", 0.15f));
	}

	public void onReleaseMypage() {
		iTween.ScaleTo(buttonList[0].gameObject, iTween.Hash( "x", 1f, "y", 1f, "time", 0.15f));
	}

	public void onClickMypage() {
		toWebPage( Web.LayoutUrl.PARTS_URL.MYPAGE );
	}

	public void onClickQuest() {
		toWebPage( Web.LayoutUrl.PARTS_URL.QUEST_AREA_LIST );
	}

	public void onClickPartner() {
		toWebPage( Web.LayoutUrl.PARTS_URL.PARTHER );
	}

	public void onClickGacha() {
		toWebPage( Web.LayoutUrl.PARTS_URL.GACHA );
	}

	public void onClickCommu() {
		toWebPage( Web.LayoutUrl.PARTS_URL.COMMUNITY );
	}

	public void onClickSubMenu() {
		Gui.LayoutManager layout = Gui.LayoutManager.GetInstance();
		// Flips the footer's own open flag, fade and button sprite. ToggleSubMenu then keeps the
		// layout manager's open state in step, and ReSetLayout runs after the flag has changed.
		if (isSubMenuOpen) {
			NGUIHelper.AlphaStart( instance.subMenuGroup, NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE);
			isSubMenuOpen = false;
			MenuButton.normalSprite = "nav_06";
		} else {
			NGUIHelper.AlphaStart( instance.subMenuGroup, NGUIHelper.PANEL_ALPHA_GRUPE.OPEN);
			isSubMenuOpen = true;
			MenuButton.normalSprite = "nav_06_on";
		}
		// サブメニュー開閉状態をゲーム平面ビューで管理（ミニゲームから起動された場合用）
		layout.ToggleSubMenu();
		layout.ReSetLayout();
	}

	/// <summary>
	/// The open check has to come before CloseSubMenu, because CloseSubMenu clears isSubMenuOpen.
	/// Reversing the order would stop the layout manager's sub-menu state from being toggled back.
	/// </summary>
	private void toWebPage(Web.LayoutUrl.PARTS_URL urlId) {
		Gui.LayoutManager layout = Gui.LayoutManager.GetInstance();
		layout.OpenMainView( Web.LayoutUrl.GetUrl( urlId ) );
		if( instance.isSubMenuOpen) {
			layout.ToggleSubMenu();
		} // サブメニュー開いていたら閉じる

		CloseSubMenu(null);
		SetEnabled( false );		//多重押し対策 (次シーンの時に自動でtrueになる)
	}

    /// <summary>
    /// サブメニューボタン押下イベント
    /// </summary>
	public void onClickSubMenuButton() {
		// AppCommand起動
		string name = UIButton.current.gameObject.name;
		// Buttons map onto a grid three columns wide: subN gives column x = (N−1) % 3 + 1 and row
		// y = (N−1) / 3 + 1. Any other name leaves both at −1, and the tap is ignored.
		int x = -1, y = -1;
		if (string.Compare(name, "sub1") == 0) { x = 1; y = 1; ;}
		else if (string.Compare(name, "sub2") == 0) { x = 2; y = 1; }
		else if (string.Compare(name, "sub3") == 0) { x = 3; y = 1; }
		else if (string.Compare(name, "sub4") == 0) { x = 1; y = 2; }
		else if (string.Compare(name, "sub5") == 0) { x = 2; y = 2; }
		else if (string.Compare(name, "sub6") == 0) { x = 3; y = 2; }
		else if (string.Compare(name, "sub7") == 0) { x = 1; y = 3; }
		else if (string.Compare(name, "sub8") == 0) { x = 2; y = 3; }
		else if (string.Compare(name, "sub9") == 0) { x = 3; y = 3; }
		else if (string.Compare(name, "sub10") == 0) { x = 1; y = 4; }
		else if (string.Compare(name, "sub11") == 0) { x = 2; y = 4; }
		else if (string.Compare(name, "sub12") == 0) { x = 3; y = 4; }
		if (x > -1 && y > -1)
		{
			string url = "appcommand://button=footer_menu_{y}_{x}";
			url = url.Replace("{y}", "" + y); // 行
			url = url.Replace("{x}", "" + x); // 列
			Gui.AppCommand appCommand = new Gui.AppCommand(url);
			appCommand.ExecuteForButton();
			Gui.LayoutManager layout = Gui.LayoutManager.GetInstance();
			// Unlike toWebPage, this toggles the layout manager's sub-menu state without first
			// checking isSubMenuOpen.
			layout.ToggleSubMenu();
			CloseSubMenu(null);
			SetEnabled( false );		//多重押し対策 (次シーンの時に自動でtrueになる)
		}
	}

    /// <summary>
    /// SephiAPI応答
    /// </summary>
    /// <param name="result"></param>
    /// <param name="jsonStr"></param>
    void OnEndApi(bool result, string jsonStr)
    {
		if (result) {
			// Nothing changes when the request failed or the reply's result flag is false. Badges
			// and the monthly flag keep their earlier state.
			IDictionary jsonResult = (IDictionary)MiniJSON.Json.Deserialize(jsonStr);
			long subMenuSum = 0;
			if (Convert.ToBoolean(jsonResult[FooterBadgeData.RESULT_KEY]))
			{
				Transform paylogBadge = null;
				// フッターメニューボタンのバッジをセットする
				foreach (var b in buttonList)
				{
					// Each button's badge is looked up by the button's own GameObject name in the
					// reply. A button with no entry has its badge hidden.
					Transform badge = b.transform.FindChild("Badge");
					if (jsonResult.Contains(b.name))
					{
						long data = Convert.ToInt64(jsonResult[b.name]);
						// filterBadgeにセットする
						SetBadge(badge, data);
						// Every button whose name contains "sub" adds its count to the sub-menu
						// total.
						if (b.name.IndexOf("sub") > -1) {
							subMenuSum += data;
						}
					}
					else
					{
						badge.gameObject.SetActive(false);
					}
					// 決済バッジの判別
					if (badge.parent.name.Equals("main6"))
					{
						// The badge under main6 is kept so that, after the loop, it can show the
						// sub-menu total.
						paylogBadge = badge;
					}
				}
				// サブメニューの合計をセットする
				if (subMenuSum > 0)
				{
					// With a total of 0, the main6 badge keeps whatever its own entry set in the
					// loop.
					SetBadge(paylogBadge, subMenuSum);
				}

				// 月額課金情報
				if (jsonResult.Contains(FooterBadgeData.PAY_KEY))
				{
					long monthly = Convert.ToInt64(jsonResult[FooterBadgeData.PAY_KEY]);
					// Only a pay value of 1 sets the monthly flag. Any other value, or a missing
					// pay key, clears it.
					if (monthly == 1)
					{
						SyterelPlayerInfo.isMonthly = true;
					}
					else if (monthly == 0)
					{
						SyterelPlayerInfo.isMonthly = false;
					}
					else
					{
						SyterelPlayerInfo.isMonthly = false;
					}
				}
				else
				{
					SyterelPlayerInfo.isMonthly = false;
				}
			}
		}
    }

	// フッターバッジをセットする
	private void SetBadge(Transform badge, long data)
	{
		// A count of 0 or less hides the badge. Up to 99 shows the number on the narrow sprite
		// with a left anchor of −74; above 99 shows "99+" on the wide sprite with a left anchor of
		// −115. Example: 7 shows "7", and 150 shows "99+".
		if (data > 0)
		{
			badge.gameObject.SetActive(true);
			// バッジのラベル文字列作る
			string badgeText;
			if (data > 99) {
				badgeText = "99+";
				// スプライト切り替えと座標移動
				UISprite sprite = badge.GetComponent< UISprite >();
				sprite.spriteName = "badge_l";
				sprite.leftAnchor.absolute = -115;
			} else {
				badgeText = data.ToString();
				// スプライト切り替えと座標移動
				UISprite sprite = badge.GetComponent< UISprite >();
				sprite.spriteName = "badge";
				sprite.leftAnchor.absolute = -74;
			}
			// ラベルセットする
			UILabel dataLabel = badge.gameObject.GetComponentInChildren<UILabel>();
			if (dataLabel != null) {
				dataLabel.text = badgeText;
			}
		}
		else
		{
			badge.gameObject.SetActive(false);
		}
	}
}
