/*
 * Drives a card detail screen. The first Show overload registers the callbacks and fills two small
 * solid-colour textures. The second Show overload fills the title, icons and gauges from the card
 * dictionary and requests card detail from the game API. OnEndDetailApi then writes the
 * description and stat labels. Update waits for a card texture to become enabled, then turns on
 * scrolling and builds two invisible dummies beside the mask. After that it watches the panel's
 * sideways clip offset each frame and, past a threshold, asks the caller for the next or previous
 * card. OnDispOff cycles three display modes, and MaskOnly halts the per-frame work until the
 * first Show overload runs again.
 */
using UnityEngine;
using System.Collections;
using MiniJSON;

public class SephiCatalogCardDetailView : MonoBehaviour {

	public UIPanel	m_Panel;							//カードのパネル
	public SephiCatalogCardItem viewItem;				//カードのプレハブ
	public UITexture mask;					//マスク
	public GameObject m_Status;				//ステータスのディスる
	public UITexture m_StatusBG;						//ステータスの背景
	public UILabel m_CardInfo;							//カードの情報
	public UILabel m_Title;								// タイトル
	public UILabel m_Num;								// 番号
	public UISprite m_Attribute;						// 属性マーク
	public string defultAttributeSpriteName;			// 属性マークのデフォルトのスプライト名
	public UILabel m_Lv;								// Lv
	public UISprite m_EvoLvBG;							// 進化Lvバック
	public UISprite m_EvoLv;							// 進化Lv
	public UISprite m_EvoMax;							// 進化最大
	public UISprite m_LvMaxIcon;						// Lv最大アイコン
	public UISprite m_EvoMaxIcon;						// 進化最大アイコン
	public UISprite m_LimitIcon;						// 限定アイコン
	public UITexture m_LineTexture;		// カードの背景に引いてるテクスチャー
	public UILabel m_Atk;								// Atk
	public UILabel m_Hp;								// Hp
	public UILabel m_Cost;								// Cost
	public UIScrollView m_ScrollView;					// スクロールビュー
	public string defultStatusStr;						// 説明の固定文字列
	public string[] iconSpriteName = null;				// 各アイコンのスプライト名(雑にベタで登録する)[LV_OFF,LV_ON,EVO_OFF,EVO_ON]
	public UIPanel m_WallImagePanel;					// 壁紙　パネルのトランスフォーム
	public UILabel m_SubTitle;                          // サブタイトル
	public GameObject m_Logo;							//ロゴ
	public GameObject goMonthlyBtn;						//月額誘導ボタン用

	private System.Action callback_Close;				// 閉じるボタンのコールバック
	private System.Action callback_Error;				// エラーコールバック
	private System.Action<IDictionary> callback_BackCard;			// 左スワイプ用のコールバック
	private System.Action<IDictionary> callback_NextCard;			// 右スワイプ用のコールバック

	private GameObject leftDammy;							// 左ダミーオブジェクト
	private GameObject rightDammy;						// 右ダミーオブジェクト

	private Texture2D blackTexture;						// texture用
	private Texture2D whiteTexture;						// texture用
	/// <summary>
	/// Dark colour written as 0–255 components divided by 255; it fills blackTexture, which the
	/// mask, the status background and both drag dummies use.
	/// </summary>
	private Color m_Black = new Color(40.0f / 255.0f, 9.0f / 255.0f, 17.0f / 255.0f);

	private bool isDrag;									// ドラッグ中か	
	/// <summary>
	/// Cleared by each card Show and set by Update once a card texture is enabled, so the scroll
	/// and dummy setup happens once per shown card.
	/// </summary>
	private bool isSetUp;									// セットは終わったか
	private bool isNext;


	/// <summary>
	/// Set when a swipe callback has fired, so DragLoad requests at most one card per pull;
	/// UpdateAtherView clears it once the panel is back within 5 units of centre.
	/// </summary>
	private bool isChange;									// スワイプで次のビューへ

	/// <summary>
	/// Set by display mode 1 and cleared by startCardAlpha; while true, UpdateAtherView neither
	/// hides info nor triggers swipes.
	/// </summary>
	private bool isClickHide = false;						// 一時的に見えなくする用　true＝見えない
	/// <summary>
	/// Set by MaskOnly to stop Update's work; the first Show overload clears it.
	/// </summary>
	private bool isEnd;										// 終わっている用　true＝終わってる

	/// <summary>
	/// 0 = card view, 1 = info hidden, 2 = wallpaper; OnDispOff advances it and ChangeDispMode
	/// applies it.
	/// </summary>
	private int m_DispMode;

	/// <summary>
	/// アイコンスプライト名の番号割り振り
	/// </summary>
	private enum ICON_SPRITE_NAME_NUM : int {
		/// <summary>
		/// Values index iconSpriteName, so that inspector array needs at least four entries in this
		/// order.
		/// </summary>
		LV_OFF = 0,
		LV_ON,
		EVO_OFF,
		EVO_ON,
	};


	/// <summary>
	/// Show関数ここから始める
	/// </summary>
	/// <param name="selectedItem">Selected item.</param>
	/// <param name="_callback_Close">Callback close.</param>
	/// <param name="_callback_Error">Callback error.</param>
	/// <param name="_callback_BackCard">Callback back card.</param>
	/// <param name="_callback_NextCard">Callback next card.</param>
	public void Show(SephiCatalogCardItem selectedItem, System.Action _callback_Close, System.Action _callback_Error, System.Action<IDictionary> _callback_BackCard, System.Action<IDictionary> _callback_NextCard) {



		// コールバック登録
		this.callback_Close = _callback_Close;
		this.callback_Error = _callback_Error;
		this.callback_BackCard = _callback_BackCard;
		this.callback_NextCard = _callback_NextCard;
		
		// These textures are created on the first Show call, refilled on later ones (the drag
		// dummies keep the first), and destroyed in OnDestroy.
		if (blackTexture == null) blackTexture = new Texture2D(2, 2, TextureFormat.RGB565, false);
		// Apply uploads the new pixels; without it a texture reused from an earlier Show would
		// keep its old contents on screen.
		blackTexture.SetPixels(0, 0, 2, 2, new Color[] { m_Black, m_Black, m_Black, m_Black });
		blackTexture.Apply();

		if (whiteTexture == null) whiteTexture = new Texture2D(2, 2, TextureFormat.RGB565, false);
		whiteTexture.SetPixels(0, 0, 2, 2, new Color[] { Color.white, Color.white, Color.white, Color.white });
		whiteTexture.Apply();

		mask.mainTexture = blackTexture;
		m_LineTexture.mainTexture = whiteTexture;

		m_StatusBG.mainTexture = blackTexture;
		m_StatusBG.color = new Color(1f, 1.0f, 1f,0.75f);

		// 表示
		Show(selectedItem.GetCardInfo(), selectedItem.cardCreationName, selectedItem.isMaxLv,
			selectedItem.isMaxEvo, selectedItem.limited, selectedItem.evoNum, selectedItem.evoMax);

		//ステータスのアルファー抜き
		m_StatusBG.alpha = 0f;
		// Offsets the panel's bottom anchor by the value from SephiNguiFooter.GetNguiHeight;
		// ResetAnchors makes NGUI re-apply the anchors with the new value.
		m_Panel.bottomAnchor.absolute = SephiNguiFooter.GetNguiHeight();
		m_Panel.ResetAnchors();

		// Clears flags that display mode 1 or MaskOnly may have left set, so swipe handling and
		// Update run again for the new card.
		isClickHide = false;
		isEnd = false;

		//表示するものを消す
		viewItem.SetInfoDisp( false, false, false, false);
		// The logo is shown only in wallpaper mode, through startWallLogAlpha.
		m_Logo.SetActive(false);

		this.m_SubTitle.text = "パートナー詳細";

		Gui.LayoutManager.GetInstance().CloseSubMenu();
	}

	/// <summary>
	/// ビューを表示
	/// </summary>
	/// <param name="cardInfo">カード情報</param>
	/// <param name="creationName">名前</param>
	/// <param name="isMaxLv">Lvがマックスか</param>
	/// <param name="isMaxEvo">進化がマックスか</param>
	/// <param name="limited">限定か</param>
	/// <param name="evoNum">進化度合い</param>
	/// <param name="evoMax">最高進化数</param>
	public void Show(IDictionary cardInfo, string creationName,
		bool isMaxLv, bool isMaxEvo, string limited, int evoNum,int evoMax) {

		//自身のディスプレイを表示
		gameObject.SetActive (true);

		//ビューに情報を登録する
		viewItem.Load (cardInfo);
		// Both card texture objects are hidden right after Load; Update's setup step waits for
		// either texture's enabled flag to be true.
		viewItem.m_CardDefult [1].cardTexture.gameObject.SetActive (false);
		viewItem.m_CardDefult [0].cardTexture.gameObject.SetActive (false);

		GameObject nguiLoadingPanelObj = SephiNguiRoot.getDialogBase();
		//GameApiを呼ぶ
		SephiGameApi.RequestCardDetail(OnEndDetailApi, cardInfo["cid"].ToString());

		// Dummies that already exist are kept by MakeDummyObject, so rerunning setup for a new
		// card only re-enables scrolling.
		isSetUp = false;

		// タイトル
		this.m_Title.text = creationName;
		// 図鑑番号
		this.m_Num.text = "名鑑番号：" + cardInfo["vid"].ToString();


		// MaxLvアイコン
		if (isMaxLv) {
			// max
			m_LvMaxIcon.spriteName = iconSpriteName[(int)ICON_SPRITE_NAME_NUM.LV_ON];
		} else {
			// off
			m_LvMaxIcon.spriteName = iconSpriteName[(int)ICON_SPRITE_NAME_NUM.LV_OFF];
		}
		m_LvMaxIcon.MakePixelPerfect();
		// MaxEvoアイコン
		if (isMaxEvo) {
			// max
			m_EvoMaxIcon.spriteName = iconSpriteName[(int)ICON_SPRITE_NAME_NUM.EVO_ON];
		}	else {
			// off
			m_EvoMaxIcon.spriteName = iconSpriteName[(int)ICON_SPRITE_NAME_NUM.EVO_OFF];
		}
		m_EvoMaxIcon.MakePixelPerfect();
		
		// 限定アイコン
		if (int.Parse (limited) == 1) {
			m_LimitIcon.enabled = true;
		} else {
			m_LimitIcon.enabled = false;
		}
		
		// 進化ｖ
		if(m_EvoMax)
			m_EvoMax.width = m_EvoMax.height * evoMax;
		// 進化バック
		if(m_EvoLvBG)
			m_EvoLvBG.width = m_EvoLvBG.height * evoMax;
		// 進化Lv
		if(m_EvoLv)
			m_EvoLv.width = m_EvoLv.height * evoNum;
		
		// 属性
		m_Attribute.spriteName = defultAttributeSpriteName + cardInfo["ele"].ToString();

		// Scrolling stays off until Update sees a card texture enabled.
		m_ScrollView.enabled = false;
		
		m_DispMode = 0;
	}


	/// <summary>
	/// 閉じる
	/// </summary>
	public void OnClose() {
		Close();
	}

	/// <summary>
	/// ステータスウインドウを閉じる
	/// </summary>
	public void OnStatusClose() {
		// Fades the status background out; StatusCloseAlphaEnd then deactivates m_Status.
		NGUIHelper.AlphaStart(m_StatusBG.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE, new EventDelegate(StatusCloseAlphaEnd), 0f);
	}

	/// <summary>
	/// ステータスウインドウを開く
	/// </summary>
	public void OnStatus() {
		// Opening activates m_Status at once while the background fades in.
		NGUIHelper.AlphaStart(m_StatusBG.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.OPEN, null, 0f);
		m_Status.SetActive(true);
	}

	/// <summary>
	/// カード情報のみ非表示/表示
	/// </summary>
	public void OnDispOff() {
		// Cycles 0 → 1 → 2 → 0; ChangeDispMode starts the matching transition.
		m_DispMode++;
		if (m_DispMode >= 3) {
			m_DispMode = 0;
		}
		ChangeDispMode();
	}

	/// <summary>
	/// ドラッグスタート
	/// </summary>
	public void OnDragStart() {
		//wallだったらスクロールしない
		if (m_DispMode == 0) {

			//非表示
			viewItem.SetInfoDisp( false, false, false, false);
			// Set only in card view mode; while true, UpdateAtherView does nothing, so a swipe is
			// judged only after release.
			isDrag = true;
		}
	}

	/// <summary>
	/// ドラック終わり
	/// </summary>
	public void OnDragOver() {
		
		// ドラッグ中に他のスプリングで引っかかった時に発動
	}

	/// <summary>
	/// ドラックが終わって別スプリングに引っかかった時
	/// </summary>
	public void OnDragOut() {
	}

	/// <summary>
	/// ドラッグエンド
	/// </summary>
	public void OnDragEnd() {
		//wallだったらスクロールしない
		if (m_DispMode == 0) {
			isDrag = false;
		}
	}
	#region libs
	
	
	/// <summary>
	/// 閉じる
	/// </summary>
	public void Close() {
		// カードダミーを消す
		if (leftDammy) {
			// Destroying the dummies means the next setup creates fresh ones.
			Destroy(leftDammy);
		}
		if (rightDammy) {
			Destroy(rightDammy);
		}

		if (callback_Close != null) {
			// The callback is cleared after use, so a second Close does not call it again.
			callback_Close();
			callback_Close = null;
		}
	}

	/// <summary>
	/// 月額誘導ボタン
	/// </summary>
	public void OnGoMonthlyBtn() {
		//画面を移動する
		Gui.LayoutManager.GetInstance().OpenMainView(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.MONTYLY), false);
	}

	#endregion

	#region callbacks

	/// <summary>
	/// ステータスウインドウフェードアウトが終わったとき
	/// </summary>
	public void StatusCloseAlphaEnd() {
		// Runs as the fade-out completion delegate passed in OnStatusClose.
		m_Status.SetActive(false);
	}


	/// <summary>
	/// Ａｐｉ関係
	/// </summary>
	/// <param name="result">If set to <c>true</c> result.</param>
	/// <param name="jsonStr">Json string.</param>
	private void OnEndDetailApi(bool result, string jsonStr) {
		
		// 通信成功
		if (result) {
			
			// On success the body must contain "cardInfo" with "description", "maxLv", "maxAtt",
			// "maxDef" and "cost"; "words" may be null.
			IDictionary cardJson = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;

			if (cardJson.Contains("cardInfo")) {
				
				IDictionary card = cardJson["cardInfo"] as IDictionary;

				if (card["words"] != null) {
					viewItem.setWord(card["words"].ToString());
				} else {
					viewItem.setWord(null);
				}

				m_CardInfo.text = card["description"].ToString();		// 詳細
				// Each stat label is defultStatusStr followed by the value text.
				m_Lv.text = defultStatusStr + card["maxLv"].ToString();
				m_Atk.text = defultStatusStr + card["maxAtt"].ToString();
				m_Hp.text = defultStatusStr + card["maxDef"].ToString();
				m_Cost.text = defultStatusStr +	card["cost"].ToString();
			}
		} else {// 通信失敗
			// A failure with no body only fires the error callback.
			if (string.IsNullOrEmpty(jsonStr)) {
				if (callback_Error != null) {
					callback_Error();
				}
				
			} else {
				IDictionary eJson = MiniJSON.Json.Deserialize(jsonStr) as IDictionary;

				// Of the failure bodies, only errortype "session" leads anywhere: it opens the top
				// view. Other failures change nothing on screen.
				if (eJson != null && eJson.Contains("errortype") && eJson["errortype"].ToString().Equals("session")) {
					
					// メイン画面に戻る
					Gui.LayoutManager.GetInstance().OpenMainView(Web.LayoutUrl.GetUrl(Web.LayoutUrl.PARTS_URL.TOP), false);
				}
			}
		}
	}

	#endregion
	#region unitymethod
	void Awake() {
		//最初は見えなくしておく
		viewItem.m_CardDefult [1].cardTexture.alpha = 0f;
		viewItem.m_CardDefult [0].cardTexture.alpha = 0f;
	}

	private void Start() {
		isChange = false;
		// The monthly button starts hidden; OnGoMonthlyBtn handles it once shown.
		goMonthlyBtn.SetActive (false);
	}

	/// <summary>
	/// updateループ
	/// </summary>
	private void Update() {
		
		//終わっていたらupdateをとめてます
		if (isEnd == false) {
			
			if (isSetUp == false) {
				// Setup runs only after either card texture is enabled. Until then, neither
				// scrolling nor swipe detection happens.
				if (viewItem.m_CardDefult [1].cardTexture.enabled == true|| 
				    viewItem.m_CardDefult [0].cardTexture.enabled == true) {
					m_ScrollView.enabled = true;
					MakeDummyObject ();			// ダミーオブジェクト生成
					isSetUp = true;
				}
			} else {
				// After setup, swipe detection runs every frame until MaskOnly sets isEnd.
				UpdateAtherView ();			// ひっぱり途中処
			}
		}
	}

	/// <summary>
	/// デストロイ時に呼ばれます
	/// </summary>
	private void OnDestroy(){
		// These textures are created at runtime in Show, not loaded as assets, so they are
		// destroyed with this component.
		Destroy (blackTexture);
		Destroy (whiteTexture);
	}

	#endregion
	#region game methods

	//////////////////////////////////////////////////////////////////////////

	/// <summary>
	/// ダミーオブジェクト生成
	/// </summary>
	private void MakeDummyObject() {
		// 左
		if (!leftDammy) {
			// Each dummy is built once. It is twice the mask's width and invisible (alpha 0), with
			// its collider sized to match. The dummies sit one mask width to the left and to the
			// right of the mask; for example, a 640-wide mask at x 0 puts them at x −640 and x
			// 640.
			leftDammy = new GameObject("left");
			
			// 親を登録
			leftDammy.transform.parent = viewItem.transform;
			leftDammy.transform.localScale = Vector3.one;
			
			// コライダー設定 マスクの２倍
			BoxCollider2D boxCollider = leftDammy.AddComponent<BoxCollider2D>();
			boxCollider.size = new Vector2(mask.width * 2, mask.height);
			
			UITexture ui_tex = leftDammy.AddComponent<UITexture>();
			ui_tex.SetRect(0,0,mask.width *2, mask.height);
			ui_tex.mainTexture = blackTexture;
			ui_tex.autoResizeBoxCollider = true;
			ui_tex.alpha = 0f;
			
			leftDammy.transform.localPosition = new Vector3(mask.transform.localPosition.x - mask.width, 
			                                                mask.transform.localPosition.y, 0f);
		}
		// 右
		if (!rightDammy) {
			rightDammy = new GameObject("right");
			
			// 親を登録
			rightDammy.transform.parent = viewItem.transform;
			rightDammy.transform.localScale = Vector3.one;
			
			// コライダー設定 マスクの２倍
			BoxCollider2D boxCollider = rightDammy.AddComponent<BoxCollider2D>();
			boxCollider.size = new Vector2(mask.width * 2, mask.height);
			
			UITexture ui_tex = rightDammy.AddComponent<UITexture>();
			ui_tex.SetRect(0,0,mask.width *2, mask.height);
			ui_tex.mainTexture = blackTexture;
			ui_tex.autoResizeBoxCollider = true;
			ui_tex.alpha = 0f;
			
			rightDammy.transform.localPosition = new Vector3(mask.transform.localPosition.x + mask.width, 
			                                                 mask.transform.localPosition.y, 0f);
		}
	}
	///////////////////////////////////////////////////////////////////////////

	//	パネルの動きに合わせて周りを動かす

	/////////////////////////////////////////////////////////////////////////
	/// <summary>
	/// 周りのスプリングパネルの動き
	/// </summary>
	private void UpdateAtherView() {
		
		// ドラッグ中じゃなかったら
		if (isDrag == false && isClickHide == false) {
			// Uses the size of the panel's sideways offset. For a 640-wide mask: offset 3 shows
			// the card again, 100 hides info, and 635 calls DragLoad with true, while −635 calls
			// it with false.
			float oX = Mathf.Abs(m_Panel.clipOffset.x);
			if (oX > 5f) {
				//非表示
				viewItem.SetInfoDisp( false, false, false, false);

				// 引っ張ってから変更までの処理
				if (oX > mask.width - 10) {
					DragLoad(m_Panel.clipOffset.x > 0);
				}
			} else {
				//表示
				viewItem.SetInfoDisp( true, false, false, false);
				viewItem.CardViewStart();						//開始のアニメ
				
				viewItem.isCardDisp = true;
				isChange = false;
			}
		}
	}
	
	/// <summary>
	/// ロード
	/// </summary>
	/// <param name="isNext">次に行くかのbool</param>
	private void DragLoad(bool isNext) {
		
		// 「次カードあり」か「前カードあり」かでどっちに行くかを判断
		if (!isChange) {
			// A positive offset requests the next card and a negative one the previous card. Each
			// callback receives the current card's info.
			if (isNext) {
				callback_NextCard(viewItem.GetCardInfo());
			} else {
				callback_BackCard(viewItem.GetCardInfo());
			}
			viewItem.isCardDisp = false;
			isChange = true;
		}
		
		// 運動をスタート
		SpringPanel spring = viewItem.GetComponent<SpringPanel>();
		
		// スプリング移動中じゃなかったら
		if (!spring.enabled) {
			spring.target = new Vector3(0f, 0f);
			spring.enabled = true;
		}
	}
	
	
	/// <summary>
	/// true=移動している
	/// </summary>
	/// <returns></returns>
	private bool isMove() {
		if (m_Panel != null) {
			// Reports movement once the offset exceeds 20 units.
			if (Mathf.Abs(m_Panel.clipOffset.x) > 20) {
				return true;
			}
		}	
		return false;
	}
	
	/// <summary>
	/// 表示モードを変更
	/// </summary>
	private void ChangeDispMode() {
		
		switch (m_DispMode) {
			
		// ビュー
		case 0:
			// For monthly players the footer fades back in. The wallpaper fades out, and
			// startCardAlpha then restores the card view.
			if (SyterelPlayerInfo.isMonthly) {
				NGUIHelper.AlphaStart(SephiNguiRoot.getFooterRootPanel(), NGUIHelper.PANEL_ALPHA_GRUPE.OPEN, null, 0.2f);
			}
			NGUIHelper.AlphaStart(viewItem.getDispWall(), NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE, new EventDelegate(startCardAlpha), 0f);
			break;
		// オフ
		case 1:
			// Stops swipe handling and scrolling while only the card art is shown.
			isClickHide = true;
			m_ScrollView.enabled = false;
			viewItem.SetInfoDisp( false, true, true, false);
			break;
		// 壁紙
		case 2:
			// The card fades out first, then startWallAlpha shows the wallpaper.
			NGUIHelper.AlphaStart(viewItem.getDispCard(), NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE, new EventDelegate(startWallAlpha), 0f);
			break;

		}
	}
	
	/// <summary>
	/// カードアルファ開始
	/// </summary>
	private void startCardAlpha() {
		isClickHide = false;
		m_ScrollView.enabled = true;
		viewItem.SetInfoDisp( true, false, false, false);
		viewItem.SetWallImageDisp(false);

		// サブタイトルを切り替え
		this.m_SubTitle.text = "パートナー詳細";

		// ロゴを非表示
		m_Logo.SetActive(false);
		// The card fades in last, after scrolling and info have been restored.
		NGUIHelper.AlphaStart(viewItem.getDispCard(), NGUIHelper.PANEL_ALPHA_GRUPE.OPEN, null, 0f);
	}
	
	/// <summary>
	/// 壁紙アルファ開始
	/// </summary>
	private void startWallAlpha() {
		viewItem.SetInfoDisp(false, true, true, false);
		viewItem.SetWallImageDisp(true);

		// サブタイトルを切り替え
		this.m_SubTitle.text = "壁紙";

		// The logo tween starts only after the wallpaper fade-in completes; for monthly players
		// the footer fades out.
		NGUIHelper.AlphaStart(viewItem.getDispWall(), NGUIHelper.PANEL_ALPHA_GRUPE.OPEN, new EventDelegate(startWallLogAlpha), 0f);
		if(SyterelPlayerInfo.isMonthly) {
			NGUIHelper.AlphaStart(SephiNguiRoot.getFooterRootPanel(), NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE, null, 0f);
		}
	}
	
	/// <summary>
	/// ロゴ壁紙アルファ開始
	/// </summary>
	private void startWallLogAlpha() {
		TweenAlpha component = m_Logo.GetComponent<TweenAlpha>();
		// Rewinding lets the logo fade replay each time wallpaper mode opens; m_Logo must carry a
		// TweenAlpha.
		component.ResetToBeginning();
		component.enabled = true;
		m_Logo.SetActive(true);
	}

	internal void MaskOnly()
	{
		// Stops Update's setup and swipe work. It hides the card, wallpaper, info, the subtitle's
		// parent and the logo, leaving only the mask visible.
		isEnd = true;

		viewItem.getDispCard().SetActive(false);
		viewItem.getDispWall().SetActive(false);
		viewItem.SetInfoDisp( false, false, false, false);
		m_SubTitle.transform.parent.gameObject.SetActive(false);
		m_Logo.SetActive(false);

		mask.gameObject.SetActive(true);
	}
	#endregion
}
