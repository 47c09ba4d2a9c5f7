/*
 * Runs a card catalog scene as a state machine stepped from Update. Initialize opens the
 * indicator, StartApi requests the catalog, and OnEndApi parses the reply into catalogInfo and
 * filterInfo; card pages are then built one per frame. After a load wait scaled by the new-card
 * count, an optional memory stone effect sequence runs, chained through fade callbacks and polled
 * states, before the scene settles in PartnerList. A fixed set of page objects in cardPageObjList
 * is recycled while scrolling: leftPageNumber and leftPageObjIndex record which page sits in which
 * slot, and cardItemDic holds each slot's reusable card items. Filter, tab, page-button and detail
 * handlers all go back through ReloadCardList and this page bookkeeping.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Ionic.Zip;
using Gui;
using MiniJSON;
using Web;
using DateTime = System.DateTime;

/// <summary>
/// Scene controller registered as a static instance in Start. Nothing advances except through
/// UpdateState and the NGUI fade and event callbacks wired up below.
/// </summary>
public class SceneCatalog : NativeBaseScene
{
	//--------------------------------
	//! ステート
	//--------------------------------
	private enum State
	{
		Initialize,						// 初期化
		ApiStart,						// API開始
		ApiWait,						// API終了待ち
		ApiError,						// API失敗

		CardObjectCreate,				// カードのオブジェクトを生成
		CardLoad,						// カードのロード

		MemoryStoneInit,				// メモリストーン初期化
		MemoryStone,					// メモリストーン
		MemoryStoneWindow,				// メモリストーンウィンドウ
		MemoryStoneWait,				// メモリストーン待ち

		PartnerList,					// パートナーリスト

		Collection,						// コレクション

		CardDetail,						// カード詳細ビュー
		CardDownload,					// カードのダウンロード

		FadeOut,						// フェードアウト

		End,							// 終了

        /// <summary>
        /// Entered from UpdateMemoryStone once every stone effect has finished.
        /// UpdateMemoryStoneCountUp leaves it for MemoryStoneWindow or MemoryStoneWait.
        /// </summary>
        MemoryStoneCountUp,             // メモリストーンカウントアップ
	}

    //--------------------------------
    //! 定数
    //--------------------------------
    private const int CARD_WIDTH = 96;//カードサイズが固定だと思うので、下に持ってきた
    private const int CARD_HEIGHT = 140;
    /// <summary>
    /// With 6 across and 4 down, every page holds 24 card items (see GetCardCountInPage).
    /// </summary>
    private const int CARD_ONE_PAGE_H_COUNT = 6;		// 1ページあたりの横カード数
    private const int CARD_ONE_PAGE_V_COUNT = 4;		// 1ページあたりの縦カード数

    /// <summary>
    /// Tab indices accepted by ChangeTab; any other value is ignored there.
    /// </summary>
    private const int TAB_PARTNER = 0;		//パートナータブ
    private const int TAB_COLLECTION = 1;	//コレクションタブ

    /// <summary>
    /// Added per shown card in UpdateCardListInPage, so image loads are staggered: the 24th visible
    /// card on a page starts after 23 × 0.03 = 0.69 seconds.
    /// </summary>
    private const float DELAY_IMAGE_LOAD_FOR_ANDROID = 0.03f;

    /// <summary>
    /// A press and release whose scroll positions differ by less than this counts as a tap and
    /// opens the card detail. A larger move is treated as a drag.
    /// </summary>
    private const float MOVE_CARD_LENGTH = 10f;
    /// <summary>
    /// Seconds UpdateStatePartnerList waits before tracking page moves. ReloadCardList restarts it.
    /// </summary>
    private const float CARD_SCROLL_DELAY_SECONDS = 0.5f;

    // イニシャライズ エフェクトのウェイト最大値 ロードのウェイトをエフェクトのウェイトをエフェクト数の割合と最大、最小値で決める
    [Range(1f, 24f)]
    public int effectNum = 1;
    /// <summary>
    /// CardLoad waits loadDelayTime × clamp(newCards, 1, 24) / 24, clamped to [loadDelayTimeMin,
    /// loadDelayTime]. With 2.0 and 6 new cards this gives 0.5 s; with 0 new cards, 2.0 × 1/24 ≈
    /// 0.08 is raised to the 0.5 s minimum.
    /// </summary>
    public float loadDelayTime = 2.0f;
    public float loadDelayTimeMin = 0.5f;

    [SerializeField]
    [Header("親パネル")]
    public UIPanel topPanel;				// パネル

    [SerializeField]
    [Header("パートナーリスト")]
    public UIPanel partnerPanel;			// パートナーリスト

    public UIScrollView cardScrollView;
    public UIPanel cardScrollPanel;

    public UIGrid cardPageGrid;
    /// <summary>
    /// Page objects reused as scroll slots; slot indices always wrap modulo this array's length.
    /// Start reads the page width from element 0.
    /// </summary>
    public GameObject[] cardPageObjList;		// 見開いたページ

    public UILabel SearchMax;
    public UILabel SearchText;
    public UILabel findCountLabel;

    public UILabel maxPageLabel;			// 最大ページ

    public UILabel nowPageLabel;			// 今のページ番号

    public UIInput m_InputPage;			// ページ指定

    /// <summary>
    /// Shown or hidden every PartnerList frame depending on whether nowPage is the last page
    /// (right) or page 1 (left).
    /// </summary>
    public UISprite rightArrow;
    public UISprite leftArrow;

    /// <summary>
    /// Shown while stone effects play; hidden again in Initialize and in DeleayReloadAlpha.
    /// </summary>
    public GameObject MemoryStoneMask;

    /// <summary>
    /// Activated by StartApi only when a "u" parameter names another user's catalog.
    /// </summary>
    public UIButton backProfileButton;

    [SerializeField]
    [Header("コレクション")]
    public SephiCatalogCollection m_Collection;

    [SerializeField]
    [Header("カード詳細")]
    public SephiCatalogCardDetailView cardDetailView;	// カード詳細ビュー

    /// <summary>
    /// Hidden while a card detail is open, then re-enabled by EndDetailFadeOut and by Initialize.
    /// </summary>
    public GameObject[] hide_CardDetailObject;

    public GameObject detailBG;

    [Header("フィルターWindow")]
    [SerializeField]
    public SephiCatalogFilterWindow filterWindow;		// フィルターウィンドウ

    [Header("エラーWindow")]
    [SerializeField]
    public SephiNguiErrorWindow errorWindow;			// エラーウィンドウ

    [SerializeField]
    [Header("カード")]
    public GameObject CardItem;			// カード

    [Header("タイトルソートのタイトル")]
    [SerializeField]
    public GameObject CollectionItem;			// カード

    [Header("背景のパーティクル群")]
    [SerializeField]
    public GameObject backGroundParticle;

    [SerializeField]
    [Header("メモリストーン関連")]
    public GameObject MemoryStonePoint;
    /// <summary>
    /// Source of the count-up and one-up animations and of the isStartCountUp and isStoneGet flags
    /// polled by the memory stone states.
    /// </summary>
    public SephiCatalogMemoryStone m_SephiCatalogMemoryStone;
    /// <summary>
    /// Hidden by InitGetMemoryStone during the stone-get animation; restored by
    /// CloseEndGetMemoryStone and Initialize.
    /// </summary>
    public GameObject[] hide_GetMemoryStone;
    public GameObject MemoryStoneGet;

    public GameObject MemoryBG;

    //--------------------------------
    //! 内部
    //--------------------------------
    private static SceneCatalog instance = null;
    /// <summary>
    /// Cached in Start and used to close the indicator; the scene-change calls fetch LayoutManager
    /// directly.
    /// </summary>
    private Gui.LayoutManager lm = null;
    /// <summary>
    /// Once the stone effect has started this stays true, so UpdateMemoryStoneInit does not play it
    /// again until Initialize clears it.
    /// </summary>
    public  bool endMemoryStone {get;set;}

    /// <summary>
    /// Reset in Initialize and filled by OnEndApi. Every card list, page count and card lookup
    /// below reads from it.
    /// </summary>
    SephiCatalogInfo catalogInfo = new SephiCatalogInfo();			// カタログ情報
    private SephiCatalogFilterInfo filterInfo = new SephiCatalogFilterInfo();	// フィルター情報

    /// <summary>
    /// One-based page number shown in the labels and input. It is driven by GoPage, the page input
    /// and spring-target tracking, separately from leftPageNumber.
    /// </summary>
    private int nowPage = 1;																// 今のページ番号

	/// <summary>
	/// While positive, Update only counts it down and skips the state machine. Initialize uses this
	/// to wait one second before StartApi.
	/// </summary>
	private float		updateDelay	= 0;													// 更新ディレイ	
	[SerializeField] private UIToggle	m_DiscobryToggle;													// DiscobryトグルUI
	private State		state		= State.Initialize;									// ステート
	/// <summary>
	/// SpringPanel on the card scroll view, fetched on demand. GoPage acts only while it exists and
	/// is idle.
	/// </summary>
	private SpringPanel springPanel;

    /// <summary>
    /// Scroll x at the moment a card was pressed, compared on release against MOVE_CARD_LENGTH.
    /// </summary>
    private float pressCardX = 0;

    /// <summary>
    /// Set for the duration of ReloadCardList; UpdateStatePartnerList skips page tracking while it
    /// is set.
    /// </summary>
    private bool isExecuteFilter = false;
    /// <summary>
    /// When set, card items get no press or release handlers and the memory stone data is not
    /// loaded.
    /// </summary>
    private bool otherUserCatalog = false;
    private string otherUserID = string.Empty;
    /// <summary>
    /// Last spring target x already counted into nowPage. A target move of more than 100 units from
    /// it steps nowPage by one.
    /// </summary>
    private float springPanel_x = 0;

    // ページ
    private int cardPageWidth = 0;

	private int								leftPageNumber	= 1;							// 左ページ番号		（次に捲りだすページが右に配置予定のカードページ、１ページ目左は存在しない）
	/// <summary>
	/// Slot in cardPageObjList holding page leftPageNumber, kept equal to (leftPageNumber − 1) %
	/// slot count. For example, with 3 slots, page 5 sits in slot 1.
	/// </summary>
	private int								leftPageObjIndex = 0;							// 左ページが持つGameObjectの配列インデックス
    /// <summary>
    /// Keyed by slot index, each entry holding that slot's 24 card items in grid order. Items are
    /// reloaded in place rather than recreated.
    /// </summary>
    private Dictionary<int, List<SephiCatalogCardItem>>	cardItemDic		= new Dictionary<int, List<SephiCatalogCardItem>>();		// 見開き配置のカード
    /// <summary>
    /// Scroll x at the previous PartnerList update, used to measure how far the view moved in one
    /// step.
    /// </summary>
    private float                           beforeScrollViewX = 0;
    private float                           cardScrollDelay = CARD_SCROLL_DELAY_SECONDS;   // スクロールディレイ

	/// <summary>
	/// One-based number of the next page slot to populate. It is passed by ref to SetupCardOnePage,
	/// which advances it.
	/// </summary>
	private int								cardCreateStep			= 1;			// カード作成ステップ
	/// <summary>
	/// Set when the last page slot is built; CardLoad measures its wait from here.
	/// </summary>
	private DateTime						LoadStartTime;			// カードロード開始時刻
    /// <summary>
    /// Live stone effect objects, polled by UpdateMemoryStone and UpdateMemoryStoneWindow. It is
    /// null when none are pending.
    /// </summary>
    private List<GameObject> memoryStoneList;

    /// <summary>
    /// True from opening a detail by tap until OnClosedCardDetail; presses are ignored meanwhile.
    /// </summary>
    private bool isDetail        = false;

    /// <summary>
    /// コレクションアイテムリスト
    /// </summary>
	private List<SephiCatalogCreationItem>	collectionItemList		= new List<SephiCatalogCreationItem>();	// コレクションアイテム	

    /// <summary>
    /// Set by TapMemoryStoneEnd and consumed once by the MemoryStoneWait state.
    /// </summary>
    private bool isDispTap = false;

	//--------------------------------
	//! インスタンス取得
	//--------------------------------
	public static SceneCatalog GetInstance(){
		// Null until Start has run on the scene object.
		return instance;
	}

	//--------------------------------
	//! 破棄
	//--------------------------------
	public override void Destroy(){
        // The base teardown runs first, and then every image held by the image manager is
        // released.
        base.Destroy();

        // プリロードイメージは先に破棄
        SephiNguiImageManager.DisposeAll();
    }

	//--------------------------------
	//! Awake
	//--------------------------------
	void Awake()
	{
		// Kept invisible until OnEndApi fades the partner list in after a successful reply.
		partnerPanel.alpha = 0;
	}

	//--------------------------------
	//! Start
	//--------------------------------
	void Start () {

		// ローカル情報保持
		lm = Gui.LayoutManager.GetInstance();

		// シングルトン登録
		instance = this;

		// 半透明
		topPanel.alpha = 0;

		// ページ幅を計算
		cardPageWidth = cardPageObjList[0].GetComponent<UIWidget>().width;
	}

	//--------------------------------
	//! 初期化
	//--------------------------------
	private void Initialize(){

		// Closes any detail view left open before the catalog data is reset.
		if (cardDetailView != null) {
			cardDetailView.Close ();
		}

		catalogInfo.Initialize();

		// 円形インジケーター表示
		var appCommand = new Gui.AppCommand("appcommand://state=open_indicator");
		// This indicator stays up until OnEndApi closes it, on both success and failure.
		appCommand.Execute();

        // StartApi runs only after updateDelay has counted down one second in Update.
        state = State.ApiStart;
        updateDelay = 1.0f;

        endMemoryStone = false;
        isDetail = false;
        // Page entry stays off until UpdateMemoryStoneInit or DeleayReloadAlpha enables it.
        m_InputPage.enabled = false;
        MemoryStoneMask.SetActive(false);
        isDispTap = false;

        // Restores everything the detail and stone-get screens may have hidden.
        foreach (var obj in hide_CardDetailObject)
        {
            obj.SetActive(true);
        }

        foreach (var obj in hide_GetMemoryStone)
        {
            obj.SetActive(true);
        }

        NGUIHelper.AlphaStart(topPanel.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.OPEN);
    }

	//--------------------------------
	//! API要求
	//--------------------------------
	private void StartApi(){

		// A non-empty "u" parameter selects another user's catalog. The result is kept in the
		// otherUserID field for the profile back button.
		var otherUserID = this.GetParamString ("u", null);

        // Cached card data is sent along with the request, and catalogInfo receives the reply in
        // OnEndApi.
        string cPostData = catalogInfo.GetCacheCardPostData();

        // OnEndApi is called with the result flag and the JSON text.
        SephiGameApi.RequestCatalog(OnEndApi, otherUserID, cPostData);

		// The state stays in ApiWait, where UpdateState does nothing, until OnEndApi moves it on.
		state = State.ApiWait;
		if (!string.IsNullOrEmpty (otherUserID)) {
			otherUserCatalog = true;
			this.otherUserID = otherUserID;
			backProfileButton.gameObject.SetActive(true);
		} else {
			backProfileButton.gameObject.SetActive(false);
		}
    }

	//--------------------------------
	//! API終了
	//--------------------------------
	private void OnEndApi(bool result, string jsonStr)
	{
		// Exceptions from parsing or setup are caught and show the error window, as an empty
		// response does.
		try{
			// The success path builds data first, then the first page slot, then shows the UI.
			if(result){

				// If the text is not a JSON object, the cast yields null and the next call throws,
				// which lands in the catch below.
				var json = Json.Deserialize(jsonStr) as IDictionary;
				catalogInfo.Parse(json);

				// The filter is seeded from the parsed catalog before the toggle and card list
				// read it.
				filterInfo.Initilize(catalogInfo);

				// カードフィルタ状態更新
				m_DiscobryToggle.value = filterInfo.IsHasCard;

                // カードリスト作成
                SearchText.text = catalogInfo.UpdateGameCardList(filterInfo);

                // 発見数の情報をセット
                SetupUserFindInfo();

				// カードのページオブジェクトを作る
				cardCreateStep = 1;
                // The state is set before the first slot is built here; UpdateState builds the
                // rest one per frame until SetupCardOnePage returns true.
                state = State.CardObjectCreate;
				SetupCardOnePage(ref cardCreateStep);

                // 円形インジケーター非表示
                var appCommand = new Gui.AppCommand("appcommand://state=close_indicator");
                appCommand.Execute();

				backGroundParticle.SetActive(true);

                // 図鑑のカード数設定
                m_Collection.setCardNum(catalogInfo.GetUserCardIdListCount());

                NGUIHelper.AlphaStart(partnerPanel.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.OPEN);

				// Stone data is loaded only for the player's own catalog.
				if(!otherUserCatalog){
					m_SephiCatalogMemoryStone.setData(catalogInfo.GetmemoryStone());
				}
				// Both the app indicator and the layout manager's indicator are closed.
				lm.CloseIndicator();
                SephiNguiFooter.SetVisible(true);
			}else{

                // レスポンスなし
                if (string.IsNullOrEmpty(jsonStr))
                {
					// An empty failure reply goes straight to the error window.
					lm.CloseIndicator();
                    InitError();
                    return;
                }

				var json = Json.Deserialize(jsonStr) as IDictionary;

				// A session error sends the player back to the top screen; other errors show the
				// error window.
				if(json.Contains("errortype") && json["errortype"].ToString().Equals("session") == true)
				{
					// The catalog is abandoned for the top screen, with no error window.
					LayoutManager.GetInstance().OpenMainView(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.TOP));
				}
				else
				{
					lm.CloseIndicator();
					InitError();
				}
			}
		}catch(Exception){
			lm.CloseIndicator();
			InitError();
		}
	}

	//--------------------------------
	//! 初期化エラー
	//--------------------------------
	void InitError()
    {
        // The top panel is faded in so the error window shows even when the failure happened
        // before it appeared.
        NGUIHelper.AlphaStart(topPanel.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.OPEN);

        // エラーウィンドウ開く
        if (errorWindow != null)
        {
            errorWindow.Open(string.Empty, null);
        }

        // UpdateState does nothing in ApiError, so the scene stays here until something else
        // navigates away.
        state = State.ApiError;
    }

	//--------------------------------
	//! 1ページ間のカード作成
	//--------------------------------
	private bool SetupCardOnePage(ref int step)
	{
		// Without page slots nothing is built, and the caller keeps retrying each frame.
		if(null == cardPageObjList)
		{
			return false;
		}

		// step is one-based, so step 1 fills slot 0.
		int objectIndex = step - 1;

		List<SephiCatalogCardItem> cardList = new List<SephiCatalogCardItem>();

		for(int v = 0; v < CARD_ONE_PAGE_V_COUNT; ++v)
		{
			for(int h = 0; h < CARD_ONE_PAGE_H_COUNT; ++h)
			{
				// Builds a 4 × 6 grid of 24 items under this slot; they are filled later by
				// UpdateCardListInPage.
				GameObject obj = Instantiate(CardItem) as GameObject;
				obj.transform.parent = cardPageObjList[objectIndex].transform;
				obj.transform.localScale = Vector3.one;
				var item = obj.GetComponent<SephiCatalogCardItem>();

				item.CatalogIDLabelSetActive(true);		// カタログナンバー表示

				cardList.Add(item);

				// Tap handlers are attached only for the player's own catalog. Each delegate
				// carries its item as the parameter.
				if(!otherUserCatalog){
				// カード情報
				UIEventTrigger eventTrigger = obj.gameObject.AddComponent<UIEventTrigger>();

				// ホイール, ドラッグ系押下時のコールバックを登録
				EventDelegate dPress = new EventDelegate(this, "OnPressCard");
				dPress.parameters[0].value = item;
				eventTrigger.onPress.Add(dPress);

				EventDelegate dRelease = new EventDelegate(this, "OnReleaseCard");
				dRelease.parameters[0].value = item;
				eventTrigger.onRelease.Add(dRelease);
				}
			}
		}

		// Dictionary.Add throws on an existing key, so each slot index must be built only once.
		cardItemDic.Add(objectIndex, cardList);

		// カードを並べる
		UIGrid grid = cardPageObjList[objectIndex].GetComponent<UIGrid>();
		// Arranges this slot's 24 items before the final step lays out the slots themselves.
		grid.Reposition();

		// On the last slot, the slots are laid out, the scroll view is reset and offset, and
		// paging restarts at page 1. For example, with 3 slots, steps 1 and 2 return false and
		// step 3 returns true.
		if( step >= cardPageObjList.Length )
		{
			cardPageGrid.Reposition();
			cardScrollView.ResetPosition();

			// The clip offset moves left and the scroll view moves right by the same getOverWidth
			// amount.
			cardScrollPanel.clipOffset = new Vector2(getOverWidth()*-1, 0);
			cardScrollView.transform.localPosition = new Vector3(getOverWidth(), -1f, 0f);
			// 初期位置：１ページ目と、次に捲りだすページは右側に配置するよ
			leftPageNumber		= 1;
            leftPageObjIndex    = 0;
            maxPageLabel.text = "/" + GetPageMax();

			return true;
		}
		else
		{
			step++;
			return false;
		}
    }

	//--------------------------------
	//! ScrollViewの範囲外の幅を求める
	//! ※１ページと見開きの2ページ分では、1ページ見切れてしまうから、見切れた範囲を見積る
	//--------------------------------
	float getOverWidth()
	{
		// 見開きの幅よりページの範囲が大きい時は計算
		if( cardScrollPanel.GetViewSize().x > GetCardPageWidth() )
		{
			// Half of the view width beyond one page, minus clip softness. For example, a 1000
			// view, 400 page and 10 softness give (1000 − 400) / 2 − 10 = 290; a view no wider
			// than a page gives 0.
			return (( cardScrollPanel.GetViewSize().x - GetCardPageWidth() ) / 2.0f) - cardScrollPanel.clipSoftness.x;
		}

		return 0;
	}

	//--------------------------------
	//! カードリストを再読み込み
	//--------------------------------
	void ReloadCardList(){

        // Page tracking stays off while the list and positions are rebuilt.
        isExecuteFilter = true;

        // Rebuilds the filtered list, which is the source for every page and count below; it
        // returns the search caption.
        SearchText.text = catalogInfo.UpdateGameCardList(filterInfo);

        // 発見数の情報をセット
        SetupUserFindInfo();

		// Paging restarts at page 1 with page 1 in slot 0.
		leftPageNumber		= 1;
		leftPageObjIndex	= 0;
        nowPage = 1;
		nowPageLabel.text	= nowPage.ToString();

        m_InputPage.value = nowPageLabel.text;

        // リセット
        foreach(var cardPage in cardPageObjList)
        {
            // Slots hidden as empty by an earlier fill are re-enabled first, so the grid can lay
            // them all out.
            cardPage.SetActive(true);
        }

        cardPageGrid.Reposition();
        cardPageGrid.transform.localPosition = Vector3.zero;
        cardScrollView.ResetPosition();


        // Restarting the delay keeps the position reset from being read as a user scroll.
        cardScrollDelay = CARD_SCROLL_DELAY_SECONDS;

        cardScrollView.transform.localPosition = Vector3.zero;
        cardScrollView.GetComponent<UIPanel>().clipOffset = Vector2.zero;
        // Records the reset position as the baseline for the next movement check.
        beforeScrollViewX = cardScrollView.transform.localPosition.x;

        // Refills every slot for pages 1 to N, hiding slots that have no cards.
        UpdateCardListAll();

        isExecuteFilter = false;
    }

	//--------------------------------
	//! カードリスト更新（全体）
	//--------------------------------
	void UpdateCardListAll(bool isFarst = false)
	{
		// Page leftPageNumber + i goes into slot (leftPageObjIndex + i) % count. For example, with
		// 3 slots, leftPageNumber 4 and index 0, pages 4, 5 and 6 fill slots 0, 1 and 2.
		for(int i = 0; i < cardPageObjList.Length; ++i)
		{
			int currentPageNum = leftPageNumber + i;
			int currentObjIdx  = (leftPageObjIndex + i) % cardPageObjList.Length;

			UpdateCardListInPage(currentPageNum, currentObjIdx);
		}
    }

	//--------------------------------
	//! ページ内のカードリスト更新
	//--------------------------------
	void UpdateCardListInPage(int pageNumber, int pageObjIndex)
	{
		// First card index of the page. Page 3 starts at (3 − 1) × 24 = 48 and covers indices 48
		// to 71.
		int cardIndex	= (pageNumber - 1) * GetCardCountInPage();
		int cardPerPage	= GetCardCountInPage();
		var cacheCardList = catalogInfo.GetCacheGameCardList();
		var creationDic = catalogInfo.GetCreationNameDictionary();

		float delay = 0.0f;

		int removeCount = 0;
		for(int i=0; i < cardPerPage; i++)
		{
			var item = cardItemDic[pageObjIndex][i];

			// Past the end of the filtered list, the item is hidden and counted as removed.
			if( cardIndex >= cacheCardList.Count )
			{
				item.gameObject.SetActive(false); // 迷子になっている奴非表示
				removeCount++;
			}
			else
			{
				item.gameObject.SetActive(true);

				var gameCardInfo = cacheCardList[cardIndex];

				// カードの情報をセットしていく
				string cardId = gameCardInfo["cid"].ToString();

				// Owned cards get full data and a staggered image load; other cards show only
				// their id.
				if( catalogInfo.HasCard( cardId ) )
				{
					item.Load(gameCardInfo, delay);

					item.cardCreationName = creationDic[gameCardInfo["cre"].ToString()].ToString();

					item.isMaxLv  = catalogInfo.IsLvMax(cardId);
					// "mev" is parsed as an integer; a non-numeric value throws.
					item.isMaxEvo = catalogInfo.IsEvolutionMax(cardId, int.Parse(gameCardInfo["mev"].ToString()));

					item.limited  = gameCardInfo["lmt"].ToString();
					item.evoNum   = catalogInfo.GetEvolutionNum(cardId);
					item.evoMax   = int.Parse(gameCardInfo["mev"].ToString());
				}
				else
				{
					item.SetViewIdOnly(gameCardInfo);
				}

				// Only shown cards add to the stagger, so hidden items cause no extra wait.
				delay += DELAY_IMAGE_LOAD_FOR_ANDROID;
			}
			cardIndex++;
		} 

		// If all 24 items are hidden, the slot itself is hidden; otherwise it is shown.
		if( cardPerPage == removeCount ){
			cardPageObjList[pageObjIndex].SetActive(false);
		}else{
			cardPageObjList[pageObjIndex].SetActive(true);
		}

        maxPageLabel.text = "/" + GetPageMax();
    }

    //--------------------------------
    //! 前のページへ
    //! （次に表示するページnumberは、前のページ - 2）
    //--------------------------------
    void toPreviousCardPage( bool withUpdateCard = true )
    {
        // The slot holding the current left page stays, and the slot just before it cyclically
        // (the one holding the highest page) is moved one page width to its left.
        GameObject rightPage = cardPageObjList[leftPageObjIndex];
        // This is (leftPageObjIndex − 1) mod count without going negative. For example, index 0
        // with 3 slots gives 2.
        int prev_index = leftPageObjIndex + cardPageObjList.Length-1;
        if( prev_index >= cardPageObjList.Length ) { prev_index -= cardPageObjList.Length; }
        GameObject leftPage  = cardPageObjList[prev_index];

        // 次に捲りだすページを左に設定、これで次のカードの情報はこいつを持ってくればOK
        Vector3 tmpVect = leftPage.transform.localPosition;
        tmpVect.x = rightPage.transform.localPosition.x - GetCardPageWidth();
        leftPage.transform.localPosition = tmpVect;

        // 表示中の見開き番号を減算
        leftPageNumber--;
        // For example, with 3 slots and leftPageNumber 4 (slot 0), slot 2 moves left,
        // leftPageNumber becomes 3 and the index becomes 2, which then loads page 3. Callers keep
        // leftPageNumber above 1.
        leftPageObjIndex = (leftPageNumber-1)%cardPageObjList.Length;

        if( withUpdateCard )
        {
            // 左に配置されてるページのカードリスト更新だよ
            UpdateCardListInPage(leftPageNumber, leftPageObjIndex);
        }
    }

    //--------------------------------
    //! 次のページへ
    //--------------------------------
    void toNextCardPage( bool withUpdateCard = true )
    {
        // このページのカード捨ててくよ
        GameObject leftPage  = cardPageObjList[leftPageObjIndex];

        // The slot before the left one cyclically holds the highest page; the left slot is moved
        // one page width past it.
        int prev_index = leftPageObjIndex + cardPageObjList.Length-1;
        if( prev_index >= cardPageObjList.Length ) { prev_index -= cardPageObjList.Length; }
        GameObject rightPage = cardPageObjList[prev_index];

        // 次に捲りだすページを右に設定、これで次のカードの情報はこいつを持ってくればOK
        Vector3 tmpVect = leftPage.transform.localPosition;
        tmpVect.x = rightPage.transform.localPosition.x + GetCardPageWidth();
        leftPage.transform.localPosition = tmpVect;

        // 表示中の見開き番号を加算
        leftPageNumber++;
        // Recomputes the slot for the new left page from its number.
        leftPageObjIndex = (leftPageNumber-1)%cardPageObjList.Length;


        int nextPageNumber		= leftPageNumber + (cardPageObjList.Length-1);
        // The page newly entering on the right goes into the slot just moved. For example, with 3
        // slots from leftPageNumber 1, leftPageNumber becomes 2, nextPageNumber is 4, and slot 0
        // receives page 4.
        int nextPageObjectIndex	= (nextPageNumber-1)%cardPageObjList.Length;
        if( withUpdateCard )
        {
            // 右に配置されたページのカードリスト更新だよ
            UpdateCardListInPage(nextPageNumber, nextPageObjectIndex);
        }
    }

    //--------------------------------
    //! 現在のカードページへ移動
    //--------------------------------
    private void MoveToCurrentCardPage()
    {
        // The scroll x is read once. Slots are then stepped one page at a time without reloading
        // cards, and a single full refresh follows.
        float cardScrollViewX = cardScrollView.transform.localPosition.x;

        // 配置上正しくないので、正しく配置する
        while(true)
        {
            // This uses a wider right margin (three cards) than the per-frame check. For example,
            // with page width 400 and leftPageNumber 1, it steps forward while x < −688 and back
            // while x > −96 (only above page 1).
            float rightOverPageToCurrentPageThreshold = -(leftPageNumber * GetCardPageWidth()) - (CARD_WIDTH * 3);
            float leftOverPageToCurrentPageThreshold = -((leftPageNumber-1) * GetCardPageWidth()) - CARD_WIDTH;

            // 次のページへ（１ページ目から移動：-> 2ページ への場合） かつ その場合にページが移動する可能性のある場合のみ
            if( cardScrollViewX < rightOverPageToCurrentPageThreshold )
            {
                toNextCardPage( false );
            }
            // 前のページへ（２ページ目から移動：-> 1ページ への場合） かつ その場合にページが移動する可能性のある場合のみ
            else if(( leftPageNumber>1 ) && ( cardScrollViewX > leftOverPageToCurrentPageThreshold ))
            {
                toPreviousCardPage( false );
            }
            else
            {
                // 正しく配置出来たので、カードリスト更新だよ
                UpdateCardListAll();
                // The loop ends only when neither threshold is crossed, and then every slot is
                // refilled.
                break;
            }
        }
    }


    //--------------------------------
    //! 1ページ内に表示するカード数取得
    //--------------------------------
    int GetCardCountInPage()
    {
        // 6 × 4 = 24.
        return CARD_ONE_PAGE_H_COUNT * CARD_ONE_PAGE_V_COUNT;
    }

    //--------------------------------
    //! ページ幅取得
    //--------------------------------
    float GetCardPageWidth()
    {
        return cardPageWidth;
    }

    //--------------------------------
    float GetScrollMaxX()
    {
        // Total width of all pages. For example, 3 pages of width 400 give 1200.
        return GetPageMax() * GetCardPageWidth();
    }

    int GetPageMax()
    {
        // 最大ページ数
        var cacheCardList = catalogInfo.GetCacheGameCardList();

        // Ceiling division: 50 cards give 2 full pages plus a remainder of 2, so 3 pages; an empty
        // list gives 0.
        int pageMax = cacheCardList.Count/GetCardCountInPage();
        int pageMod = cacheCardList.Count%GetCardCountInPage();
        if( pageMod > 0 ){ pageMax += 1; }
        return pageMax;
    }

    //--------------------------------
    //! ユーザーのカード発見情報をセット
    //--------------------------------
    void SetupUserFindInfo()
    {
		int findMax = catalogInfo.GetFindCardCount();
		// Total card count, shown after a slash.
		SearchMax.text = "／" + catalogInfo.getCardMax();
        // The count shown is the size of the filtered list.
        findCountLabel.text = catalogInfo.GetCacheGameCardList().Count.ToString();
    }

	//--------------------------------
	//! コレクションアイテム作成
	//--------------------------------
	void SetupCollectionItem(){

		// Without a grid, nothing is built and collectionItemList stays empty.
		if(m_Collection.grid != null)
		{
			var creationDic = catalogInfo.GetCreationNameDictionary();
			// One item per creation key. Clicking it calls OnClickCollectionItem with that key.
			foreach(string key in creationDic.Keys){

				GameObject obj		= Instantiate(CollectionItem) as GameObject;
				obj.transform.parent	= m_Collection.grid.transform;
				obj.transform.localScale = Vector3.one;
				obj.name = "Item" + key;

				// カード情報
				UIEventTrigger eventTrigger = obj.AddComponent<UIEventTrigger>();

				// ホイール, ドラッグ系押下時のコールバックを登録
				EventDelegate dPress = new EventDelegate(this, "OnClickCollectionItem");
				dPress.parameters[0].value = key;
				eventTrigger.onClick.Add (dPress);

				// アイテム
				var collectItem = obj.GetComponent<SephiCatalogCreationItem>();
				// Only items carrying SephiCatalogCreationItem get data and are recorded;
				// ChangeTab rebuilds while the recorded list is empty.
				if(collectItem != null){
					var creationInfo = catalogInfo.GetCreationInfo( key );
					collectItem.SetCreationInfo(creationInfo);
					collectionItemList.Add(collectItem);
				}
			}

			// 並べる
			UIGrid uigrid = m_Collection.grid.GetComponent<UIGrid>();
			uigrid.Reposition();
			m_Collection.scrollView.ResetPosition();
		}
	}

	//--------------------------------
	//! タブ変更
	//--------------------------------
	void ChangeTab( int tabIndex, bool updteTabView )
	{
		// The current panel fades out, and its close delegate activates and fades in the other
		// panel.
		switch( tabIndex )
		{
		case TAB_PARTNER:
			// The state switches at once, before the fade completes.
			NGUIHelper.AlphaStart(m_Collection.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE, new EventDelegate(CloseCollectionDelegate));

			state = State.PartnerList;
			break;
		case TAB_COLLECTION:
			NGUIHelper.AlphaStart(partnerPanel.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE, new EventDelegate(ClosePartnerDelegate));

			// Collection items are built on the first visit only.
			if(collectionItemList.Count==0)
			{
				SetupCollectionItem();
			}
			state = State.Collection;
			break;
		default:
			break;
		}
	}

    // 指定数分、ページを進める
    void GoPage( int add)
    {
        // Page buttons do nothing while the spring is still moving or when the scroll view has no
        // SpringPanel.
        springPanel = cardScrollView.gameObject.GetComponent<SpringPanel>();

        if (springPanel  && !springPanel.enabled)
        {
            nowPage += add;
            int page = nowPage - 1;
            // Only the target is clamped to [0, page count]; nowPage itself is not clamped here.
            page = Mathf.Clamp(page, 0, GetPageMax());

            float floatPosX;
            // A non-positive clip offset is used as is. A positive one is reduced to its remainder
            // within a page, minus a page width when non-zero.
            if (cardScrollPanel.clipOffset.x <= 0)
            {
                floatPosX = cardScrollPanel.clipOffset.x;
            }
            else
            {
                floatPosX = cardScrollPanel.clipOffset.x % GetCardPageWidth();
                if (floatPosX != 0) {
                    floatPosX -= GetCardPageWidth();
                }
            }
            // For example, with width 400, clip offset 0 and nowPage 3, page is 2 and the target x
            // is −800.
            floatPosX = ( GetCardPageWidth() * page + floatPosX) * -1;

            springPanel.target = new Vector3(floatPosX, 0);
            springPanel.enabled = true;
            nowPageLabel.text = nowPage.ToString();

            m_InputPage.value = nowPageLabel.text;

            // Records this target so UpdateStatePartnerList does not count the same move again.
            springPanel_x = springPanel.target.x;
        }
    }

    // 左ボタン
    public void OnClickLeftButton()
    {
        // Arrow buttons are honoured only in the partner list, not during loading, collection or
        // detail.
        if (state == State.PartnerList) {
            GoPage (-1);
        }
    }
    // 右ボタン
    public void OnClickRightButton()
    {
		if (state == State.PartnerList) {
            GoPage (1);
        }
    }

    // キーボード入力で確定にタッチしたのを受けるぞ
    public void OnSubmitPageInput()
    {
        int page_buf = nowPage;
        // TryParse writes straight into nowPage and sets 0 on failure, so the previous value is
        // saved first and restored.
        if (int.TryParse(UIInput.current.value, out nowPage))
        {
            // Only 1 to the page count is accepted. GoPage(0) then scrolls to the entered page
            // without changing it.
            if ((nowPage > 0) && (nowPage <= GetPageMax()))
            {
                GoPage(0);
            }
            else
            {
                nowPage = page_buf;
                UIInput.current.value = nowPage.ToString();
            }
        }
        else
        {
            nowPage = page_buf;
            UIInput.current.value = nowPage.ToString();
        }
    }

    // フィルターウィンドウ開くぞ
    public void OnOpenFilterWindow()
    {
        if (state == State.PartnerList)
        {
            if (filterWindow != null)
            {
                // Applying the filter calls OnExecuteFilter; the NEW button calls
                // OnClickNewButton.
                filterWindow.OpenWindow(catalogInfo, filterInfo, OnExecuteFilter, OnClickNewButton);
            }
        }
    }

	//NEW検索
	public void OnClickNewButton(){
        // Shows only new cards across all creations, attributes and rarities.
        filterInfo.IsNewCardFilter = true;

        filterInfo.CreationOnAll();
        filterInfo.AttributeAll();
        filterInfo.RarityAll();
		if (filterWindow != null)
        {
            filterWindow.CloseWindow();
        }
		// The list reloads only after the scroll view has faded out, via ReloadAlpha.
		NGUIHelper.AlphaStart(cardScrollView.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE, new EventDelegate(ReloadAlpha));
	}

	//ALL検索
	public void OnClickAllButton(){
		// Returns to the partner tab, clears the new-card filter, selects everything and reloads
		// at once without a fade.
		ChangeTab(TAB_PARTNER, true);

		// 無効にする
		filterInfo.IsNewCardFilter = false;

		// ストーリー、その他もすべて選択する
		filterInfo.CreationOnAll();
		filterInfo.AttributeAll();
		filterInfo.RarityAll();

		// リロード
		ReloadCardList();
		cardPageGrid.Reposition();
	}

    // フィルター実行
    public void OnExecuteFilter()
    {
        // 無効にする
        filterInfo.IsNewCardFilter = false;

        ReloadCardList();

        if (filterWindow != null)
        {
            filterWindow.CloseWindow();
        }
    }

    // つまみ押下
    public void OnPressCard(SephiCatalogCardItem cardItem)
    {
        // Presses are ignored while a detail is open.
        if (!isDetail)
        {
            if (state == State.PartnerList)
            {
                if (cardItem.isEnabledDetail)
                {
                    // Shrinks the card as press feedback; OnReleaseCard or ReleaseAnimation
                    // restores it.
                    cardItem.transform.localScale = new Vector3(0.85f, 0.85f, 0.85f);

                }
                // Records the scroll position to tell a tap from a drag on release.
                pressCardX = cardScrollView.transform.localPosition.x;
            }
        }
    }

    // つまみ解放
    public void OnReleaseCard(SephiCatalogCardItem cardItem)
    {
        if (state == State.PartnerList)
        {
            // For example, a press at x −400 and release at −405 give 5, which is under 10, so the
            // detail opens.
            float cardMoveLength = Mathf.Abs(cardScrollView.transform.localPosition.x - pressCardX);
            pressCardX = 0;

            if ((cardItem.isEnabledDetail) && (cardDetailView != null) && (cardMoveLength < MOVE_CARD_LENGTH))
            {
                // The detail view calls back to this scene to close, report errors and page
                // backward or forward.
                cardDetailView.Show(cardItem, OnClosedCardDetail, InitError, BackCardDetail, NextCardDetail);
                cardDetailView.mask.gameObject.SetActive(true);
                // The mask fades in first; StartDetailFadeOut then hides the list behind it.
                NGUIHelper.AlphaStart(cardDetailView.mask.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.OPEN, new EventDelegate(StartDetailFadeOut));
                cardItem.transform.localScale = Vector3.one;
                isDetail = true;
            }
            else if (cardItem.isEnabledDetail)
            {
                // A drag or a card without detail only plays the release animation.
                cardItem.ReleaseAnimation();
            }
        }
    }

    /// <summary>
    /// Opens the same detail as a tap, but without the state or distance checks and without setting
    /// isDetail.
    /// </summary>
    public void OnSelectedCard(SephiCatalogCardItem cardItem)
    {
        if (cardDetailView != null)
        {
            cardDetailView.Show(cardItem, OnClosedCardDetail, InitError, BackCardDetail, NextCardDetail);
            cardDetailView.mask.gameObject.SetActive(true);
            NGUIHelper.AlphaStart(cardDetailView.mask.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.OPEN, new EventDelegate(StartDetailFadeOut));
        }
    }

    // カード詳細ビュー 閉じた時
    public void OnClosedCardDetail()
    {
        // The mask fades in again so EndDetailFadeOut can restore the list behind it.
        isDetail    = false;
        cardDetailView.mask.gameObject.SetActive(true);
        NGUIHelper.AlphaStart(cardDetailView.mask.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.OPEN, new EventDelegate(EndDetailFadeOut));
    }

	// コレクションアイテム　触った時
	void OnClickCollectionItem( string creationId ){

		// Switches to the partner list showing only this creation's cards, with all attributes and
		// rarities.
		ChangeTab(TAB_PARTNER, true);

        var creationDic = catalogInfo.GetCreationNameDictionary();

        // この作品のカードだけに絞る
        filterInfo.CreationOnOnly(creationId);

        // 無効にする
        filterInfo.IsNewCardFilter = false;

        // ストーリー、その他もすべて選択する
        filterInfo.AttributeAll();
        filterInfo.RarityAll();

        // リロード
        ReloadCardList();
        cardPageGrid.Reposition();

    }

    // カードを所持するトグル
    public void OnClickCheckBoxDiscobry()
    {
        // In the partner list, the toggle updates the filter, reloads after a fade and saves the
        // filter.
        if (state == State.PartnerList)
        {
            // カードがある
            filterInfo.IsHasCard = UIToggle.current.value;

            NGUIHelper.AlphaStart(cardScrollView.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE, new EventDelegate(ReloadAlpha));

            filterInfo.Save();
        }
        else if (UIToggle.current.value != filterInfo.IsHasCard)
        {
            // In any other state, the toggle is snapped back to the stored filter value.
            UIToggle.current.value = filterInfo.IsHasCard;
            m_DiscobryToggle = UIToggle.current;
        }
    }

    public void OnClickHelp()
    {
        // Leaves the scene for the catalog help view.
        LayoutManager.GetInstance().OpenMainView(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.HELP_CATALOG));
    }
    public void OnClickData()
    {
        // The collection tab opens only from the partner list.
        if (state == State.PartnerList)
        {
            ChangeTab(TAB_COLLECTION, true);
        }
    }
	public void OnClickMSMater(){
		LayoutManager.GetInstance().OpenMainView(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.STORY));
	}

	/// <summary>
	/// Returns to the partner list without changing the filter.
	/// </summary>
	public void OnClickBackPartner(){
		ChangeTab(TAB_PARTNER, true);
	}

    // カード詳細をめくる
    void NextCardDetail(IDictionary info) {
        // Finds info by reference in the filtered list, then walks forward, wrapping around, to
        // the next owned card. For example, in [A owned, B not, C owned], A leads to C and C wraps
        // to A.
        List<IDictionary> cards = catalogInfo.GetCacheGameCardList ();
        IDictionary creationDic = catalogInfo.GetCreationNameDictionary();
        int idx = 0;
        for(int i = 0; i < cards.Count ; i++){
            if(cards[i] == info){
                idx = i + 1;
                // The loop stops once idx comes back to i, so a lone owned card shows itself
                // again. If info is not found, idx stays 0.
                for(; i != idx; idx++){
                    if(idx >= cards.Count){
                        idx = 0;
                    }
                    IDictionary card = cards[idx];
                    if(catalogInfo.HasCard( card["cid"].ToString() )){
                        break;
                    }
                }
                break;
            }
        }
        string cardId = cards[idx]["cid"].ToString();
        string creationName = creationDic[cards[idx]["cre"].ToString()].ToString();
        string limited = cards[idx]["lmt"].ToString();
        int evoNum = catalogInfo.GetEvolutionNum(cardId);
        int evoMax = int.Parse(cards[idx]["mev"].ToString());
        bool isMaxEvo = catalogInfo.IsEvolutionMax(cardId, evoMax);
        bool isMaxLv  = catalogInfo.IsLvMax(cardId);
        cardDetailView.Show(cards[idx],creationName, isMaxLv, isMaxEvo, limited, evoNum, evoMax);
    }
	// カード詳細をめくる
    void BackCardDetail(IDictionary info) {
        // Mirror of NextCardDetail, walking backward and wrapping from index 0 to the last card.
        List<IDictionary> cards = catalogInfo.GetCacheGameCardList ();
        IDictionary creationDic = catalogInfo.GetCreationNameDictionary();
        int idx = 0;
        for(int i = 0; i < cards.Count ; i++){
            if(cards[i] == info){
                idx = i - 1;
                for(; i != idx; idx--){
                    if(idx < 0){
                        idx = cards.Count - 1;
                    }
                    IDictionary card = cards[idx];
                    if(catalogInfo.HasCard( card["cid"].ToString() )){
                        break;
                    }
                }
                break;
            }
        }
        string cardId = cards[idx]["cid"].ToString();
        string creationName = creationDic[cards[idx]["cre"].ToString()].ToString();
        string limited = cards[idx]["lmt"].ToString();
        int evoNum = catalogInfo.GetEvolutionNum(cardId);
        int evoMax = int.Parse(cards[idx]["mev"].ToString());
        bool isMaxEvo = catalogInfo.IsEvolutionMax(cardId, evoMax);
        bool isMaxLv  = catalogInfo.IsLvMax(cardId);
        cardDetailView.Show(cards[idx],creationName, isMaxLv, isMaxEvo, limited, evoNum, evoMax);
    }
	/// <summary>
	/// Fade-out callback for the partner panel; it hands the view to the collection and fades it
	/// in.
	/// </summary>
	public void ClosePartnerDelegate(){
		partnerPanel.gameObject.SetActive(false);
		NGUIHelper.AlphaStart(m_Collection.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.OPEN);
		m_Collection.gameObject.SetActive(true);
    }
	/// <summary>
	/// Fade-out callback for the collection; it hands the view back to the partner panel and fades
	/// it in.
	/// </summary>
	public void CloseCollectionDelegate(){
		m_Collection.gameObject.SetActive(false);
		NGUIHelper.AlphaStart(partnerPanel.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.OPEN);
		partnerPanel.gameObject.SetActive(true);
	}

	/// <summary>
	/// Public tap hook. The MemoryStoneWait state consumes the flag on the next update.
	/// </summary>
	public void TapMemoryStoneEnd(){
        isDispTap = true;
    }

	//--------------------------------
	//! 戻るボタン
	//--------------------------------
	public void OnClickBackButton(){
	
		// Opens the profile of the user whose catalog is shown.
		LayoutManager.GetInstance().OpenMainView(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.PROFILE) + "?id=" + otherUserID );
	}

	//--------------------------------
	//! Update
	//--------------------------------
	void Update(){
		// 更新ディレイ
		if(updateDelay > 0){
			// While the delay lasts, the state machine is skipped; this includes the frame on
			// which it reaches zero.
			updateDelay -= Time.deltaTime;
			if(updateDelay <= 0){
				updateDelay = 0;
			}
			return;
		}

		// 状態毎の更新
		UpdateState();
	}

	//--------------------------------
	//! 更新
	//--------------------------------
	private void UpdateState(){

		// 開始
		switch(state){
			// 初期化
		case State.Initialize:		Initialize();		break;

			// API開始
		case State.ApiStart:		StartApi();			break;

			// API終了待ち
		case State.ApiWait:			break;
	
		case State.ApiError:		break;

			// カードのページオブジェクトを作る
		case State.CardObjectCreate:
			// Builds one page slot per frame. After the last one, every slot is filled and the
			// load timer starts.
			if(SetupCardOnePage(ref cardCreateStep)){
				UpdateCardListAll(true);
				LoadStartTime = DateTime.Now;
				state = State.CardLoad;
			}
			break;

			// カードのロード完了
		case State.CardLoad:
			TimeSpan LoadTime = DateTime.Now - LoadStartTime;
            // For example, with 2.0 and 12 new cards, 2.0 × 12 / 24 = 1.0 second.
            float delay = this.loadDelayTime * ( Mathf.Clamp(catalogInfo.GetnewCardListCount(), 1f, this.GetCardCountInPage()) / this.GetCardCountInPage());
            if(LoadTime.TotalSeconds >= Mathf.Clamp(delay, loadDelayTimeMin, loadDelayTime)){
					// After the wait, control goes to the memory stone check, which may go
					// straight to the partner list.
					lm.CloseIndicator();
					state = State.MemoryStoneInit;
				}
				break;

			// メモリストーン初期化
		case State.MemoryStoneInit:	UpdateMemoryStoneInit(); break;

			// メモリストーン中
		case State.MemoryStone:	UpdateMemoryStone();break;

			// カウントアップ中
        case State.MemoryStoneCountUp: UpdateMemoryStoneCountUp(); break;

			// メモリストーンウィンドウ中
		case State.MemoryStoneWindow: UpdateMemoryStoneWindow(); break;
		
			// メモリストーン後の暗転待ち
		case State.MemoryStoneWait:
			// After a tap, the list is reloaded without the new-card filter, behind a fade.
			if(isDispTap) {
				isDispTap = false;
				state = State.PartnerList;
				filterInfo.IsNewCardFilter = false;
				NGUIHelper.AlphaStart(cardScrollView.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE, new EventDelegate(ReloadAlpha));
			}
			break;

			// パートナーリスト
		case State.PartnerList:		UpdateStatePartnerList();	break;

			// コレクション
		case State.Collection:		break;

			// フェードアウト中
		case State.FadeOut:			break;

			// 終了
		case State.End:				break;
		}
    }

	private void UpdateMemoryStoneCountUp(){
		// Waits for the count-up to finish. If a stone was obtained, the scene fades out to the
		// stone-get screen; otherwise it waits for a tap.
		if(!m_SephiCatalogMemoryStone.isStartCountUp){
			if(m_SephiCatalogMemoryStone.isStoneGet){
				state = State.MemoryStoneWindow;
				// The state is already MemoryStoneWindow, which polls nothing until
				// CloseDialogEvent fills memoryStoneList.
				NGUIHelper.AlphaStart(base.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE, new EventDelegate(InitGetMemoryStone));
			}else{
				state = State.MemoryStoneWait;
			}
		}
	}
	private void UpdateMemoryStoneWindow(){
		// Stays null, and so idle, until the stone-get animation chain ends in CloseDialogEvent.
		if(memoryStoneList != null){
			for(int i=0;i<memoryStoneList.Count;i++){
				// Each pass inspects the first element. A finished effect is destroyed and
				// removed, which shortens the list.
				GameObject obj = memoryStoneList[0];
				// effect取得
				EffectMemoryStone effect = obj.GetComponent<EffectMemoryStone>();
				if(effect.isEnd){
					Destroy(obj);
					memoryStoneList.Remove(obj);
				}
			}
			// When no effects remain, the one-up animation starts and the scene waits for a tap.
			if(memoryStoneList.Count == 0){
				memoryStoneList = null;
				m_SephiCatalogMemoryStone.startOneUp();
				state = State.MemoryStoneWait;

			}
		}
	}

	/// <summary>
	/// Relies on StartEffect having filled memoryStoneList before this state was entered.
	/// </summary>
	private void UpdateMemoryStone(){
		for(int i=0;i<memoryStoneList.Count;i++){
			GameObject obj = memoryStoneList[0];
			// effect取得
			EffectMemoryStone effect = obj.GetComponent<EffectMemoryStone>();
			if(effect.isEnd){
				Destroy(obj);
				memoryStoneList.Remove(obj);
			}
		}
		// When all effects have ended, the count-up starts and its completion is polled in
		// MemoryStoneCountUp.
		if(memoryStoneList.Count == 0){
			memoryStoneList = null;
			m_SephiCatalogMemoryStone.countUPStart();
			state = State.MemoryStoneCountUp;
		}
	}

	private void UpdateMemoryStoneInit(){
		// The effect plays only for the new-card view, once per initialization.
		if(filterInfo.IsNewCardFilter && !endMemoryStone){
			IDictionary info = catalogInfo.GetmemoryStone();
			// MiniJSON yields integers as long, so the value is cast to long before comparing.
			if((long)info["sum"] > 0){
				MemoryStoneMask.SetActive(true);
				
				// One stone per new card, up to a page of 24.
				effectNum = Mathf.Min(catalogInfo.GetnewCardListCount(),GetCardCountInPage());
					
				StartEffect();
				state = State.MemoryStone;
				endMemoryStone = true;
			}else{
				m_InputPage.enabled = true;
				state = State.PartnerList;
			}		
		}else{
			// Without the effect, page entry is enabled and the list becomes interactive at once.
			m_InputPage.enabled = true;
			state = State.PartnerList;
		}
	}

    //--------------------------------
    //! パートナーリスト状態での更新
    //--------------------------------
    private void UpdateStatePartnerList()
    {
        // カードスクロールのディレイ
        if (cardScrollDelay > 0)
        {
            // Counting stops at zero; until then the whole update, including the arrow and label
            // logic, is skipped.
            cardScrollDelay -= Time.deltaTime;
            if (cardScrollDelay <= 0)
            {
                cardScrollDelay = 0;
            }
            else
            {
                return;
            }
        }

        // 更新処理
        if (!isExecuteFilter)
        {
            // カードの次ページ前ページへの移動検知
            float moveCardLength = Mathf.Abs(cardScrollView.transform.localPosition.x - beforeScrollViewX);
            // A jump at least as wide as all slots together may cross several pages, so
            // MoveToCurrentCardPage steps repeatedly.
            float cardPageLength = GetCardPageWidth() * cardPageObjList.Length;

            // cardPageObjList.Length  = 一度に表示できるページ数

            if (moveCardLength >= cardPageLength)
            {
                // 見開きおもいっきりめくって、正しく配置出来ていないかもしれないよ
                MoveToCurrentCardPage();

            }
            else
            {
				// For example, with width 400 and leftPageNumber 2, it steps forward below x =
				// −1000 and back above x = −496; page 1 never steps back.
				float rightOverPageToCurrentPageThreshold = -(leftPageNumber * GetCardPageWidth()) - (GetCardPageWidth()/2);
				float leftOverPageToCurrentPageThreshold = -((leftPageNumber-1) * GetCardPageWidth()) - CARD_WIDTH;

                // 次のページへ（１ページ目から移動：-> 2ページ への場合）
				if (cardScrollView.transform.localPosition.x < rightOverPageToCurrentPageThreshold)
                {
					toNextCardPage( true );
                }
                // 前のページへ（２ページ目から移動：-> 1ページ への場合）
				else if(leftPageNumber > 1){
					if(cardScrollView.transform.localPosition.x > leftOverPageToCurrentPageThreshold ){
						toPreviousCardPage( true );
					}
				}
            }

            // Updated only when tracking ran, so moves during a reload are not measured.
            beforeScrollViewX = cardScrollView.transform.localPosition.x;
        }

        // ページボタン操作
        if (nowPage == 1)
        {
			leftArrow.gameObject.SetActive(false);
        }
        else
        {
			leftArrow.gameObject.SetActive(true);
        }
        // With an empty list the page count is 0, so nowPage 1 does not match and the right arrow
        // stays visible.
        if (nowPage == GetPageMax())
        {
			rightArrow.gameObject.SetActive(false);
        }
        else
        {
			rightArrow.gameObject.SetActive(true);
        }

        // スプリングパネルが動いているか判定
        // 上の<<,Next<<などを押下時
        if (springPanel)
        {
            // A target more than 100 units further left means a later page, so nowPage goes up by
            // one, clamped to 1 through the page count.
            if (springPanel_x - 100f > springPanel.target.x)
            {
                nowPage++;
                nowPage = Mathf.Clamp(nowPage, 1, GetPageMax());
                nowPageLabel.text = nowPage.ToString();
                m_InputPage.value = nowPageLabel.text;
                springPanel_x = springPanel.target.x;
            }
            else if (springPanel_x + 100f < springPanel.target.x)
            {
                nowPage--;
                nowPage = Mathf.Clamp(nowPage, 1, GetPageMax());
                nowPageLabel.text = nowPage.ToString();
                m_InputPage.value = nowPageLabel.text;
                springPanel_x = springPanel.target.x;
            }
        }
        else
        {
            // Fetches the spring and its current target once, as the baseline for later
            // comparisons.
            springPanel = cardScrollView.gameObject.GetComponent<SpringPanel>();
            springPanel_x = springPanel.target.x;
        }
    }

	/// <summary>
	/// Can also be run from the inspector's context menu.
	/// </summary>
	[ContextMenu("StartEffect")]
	void StartEffect(){
		memoryStoneList = null;
		memoryStoneList = new List<GameObject>();
		// Indices run from 1 to effectNum; each effect calls startHeart.
		for(int i=1;i<=effectNum;i++){

			GameObject obj = Instantiate (MemoryStonePoint) as GameObject;
			obj.transform.parent = transform;                                                                                                                
			obj.transform.position = Vector3.zero;
			obj.transform.localScale = Vector3.one;

			// effect取得
			EffectMemoryStone effect = obj.GetComponent<EffectMemoryStone>();
			effect.set(i, startHeart, false);
			memoryStoneList.Add(obj);
		}
		// UpdateMemoryStone then polls these effects until all are destroyed.
		state = State.MemoryStone;
	}

	/// <summary>
	/// Callback passed to each stone effect.
	/// </summary>
	public void startHeart(){
		m_SephiCatalogMemoryStone.m_Heart.Play();
	}	

    void ReloadAlpha( ){
        // The coroutine is started by name, so the string must match the method name exactly.
        StartCoroutine("DeleayReloadAlpha");
    }

    IEnumerator DeleayReloadAlpha() {
        // Waits briefly after the fade-out before reloading.
        yield return new WaitForSeconds(0.1f);

        MemoryStoneMask.SetActive(false);
        m_InputPage.enabled = true;

        // The reload happens while the scroll view is faded out; it is then faded back in.
        ReloadCardList();
        NGUIHelper.AlphaStart(cardScrollView.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.OPEN);

    }

    // 背景以外をフェードアウトさせて、カード詳細表示モードへ
    public void StartDetailFadeOut() {
        // Runs behind the opaque mask; the mask then fades out to reveal the detail.
        foreach (var obj in  hide_CardDetailObject)
        {
            obj.SetActive(false);
        }

        detailBG.SetActive(true);

        cardDetailView.m_SubTitle.transform.parent.gameObject.SetActive(true);

        NGUIHelper.AlphaStart(cardDetailView.mask.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE, new EventDelegate(StartDetailFadeIn));
        // The state becomes CardDetail, so tap, arrow and filter handlers do nothing until
        // EndDetailFadeOut.
        state = State.CardDetail;
    }

    public void StartDetailFadeIn() {
        // Once the mask has faded out, it is deactivated so it stops covering the detail view.
        cardDetailView.mask.gameObject.SetActive(false);
    }

    /// <summary>
    /// Runs behind the opaque mask: restores the list, hides the detail background and returns to
    /// PartnerList.
    /// </summary>
    public void EndDetailFadeOut() {
        foreach (var obj in hide_CardDetailObject)
        {
            obj.SetActive(true);
        }

        detailBG.SetActive(false);
        cardDetailView.MaskOnly();


        NGUIHelper.AlphaStart(cardDetailView.mask.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.CLOSE, new EventDelegate(EndDetailFadeIn));
        state = State.PartnerList;

    }

    void EndDetailFadeIn()
    {
        // Once the mask has faded out, the detail view object is switched off.
        cardDetailView.gameObject.SetActive(false);
    }

    /// <summary>
    /// Final step of the stone-get chain. It creates a single effect with fixed index 9 and flag
    /// true, which UpdateMemoryStoneWindow then polls.
    /// </summary>
    void CloseDialogEvent ()
    {
        memoryStoneList = null;
        memoryStoneList = new List<GameObject>();

        GameObject obj = Instantiate(MemoryStonePoint) as GameObject;
        obj.transform.parent = transform;
        obj.transform.position = Vector3.zero;
        obj.transform.localScale = Vector3.one;

        // effect取得
        EffectMemoryStone effect = obj.GetComponent<EffectMemoryStone>();
        effect.set(9, startHeart, true);
        memoryStoneList.Add(obj);
    }

    /// <summary>
    /// Runs after the scene has faded out: shows the stone-get panel, hides the listed objects and
    /// fades back in to start the animation.
    /// </summary>
    void InitGetMemoryStone () {
        MemoryStoneGet.SetActive(true);
        MemoryStoneGet.GetComponent<SephiMemoryStoneGet>().Init();

        foreach (var obj in hide_GetMemoryStone)
        {
            obj.SetActive(false);
        }

        MemoryBG.SetActive(true);
        NGUIHelper.AlphaStart(base.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.OPEN,new EventDelegate(startMemoryStoneGet));
    }

    void startMemoryStoneGet()
    {
        // When the animation ends, it calls CloseEndGetMemoryStone.
        MemoryStoneGet.GetComponent<SephiMemoryStoneGet>().StartAnimation(new EventDelegate(CloseEndGetMemoryStone));
    }

    /// <summary>
    /// Hides the stone-get panel, restores the hidden objects and fades in to CloseDialogEvent.
    /// </summary>
    public void CloseEndGetMemoryStone () {
        MemoryStoneGet.SetActive(false);

        foreach (var obj in hide_GetMemoryStone)
        {
            obj.SetActive(true);
        }

        MemoryBG.SetActive(false);
        NGUIHelper.AlphaStart(base.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.OPEN,new EventDelegate(CloseDialogEvent));
    }

}
