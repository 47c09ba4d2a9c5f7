/*
 * A filter dialog for the card catalog that shows a SephiCatalogFilterInfo as toggles and text
 * inputs and writes the user's changes back into it. OpenWindow stores the catalog, filter and
 * callbacks. If Start has not run yet it only activates the object, and Start then replays
 * OpenWindow to build the creation list, set the attribute and rarity toggles and fill the inputs.
 * Toggle handlers read a number from the button name and change the filter only when the toggle
 * differs from the stored state. OnExecute runs the execute callback and then saves the filter.
 */
using UnityEngine;
using System.Collections;
using System;

/// <summary>
/// 図鑑のフィルター条件ウィンドウクラス
/// </summary>
public class SephiCatalogFilterWindow : SephiNguiBaseWindow
{
	/// <summary>
	/// フィルタ検索の検索条件文章欄のinputのObjectをこの番号にあるようにInspector上でならべてください。
	/// </summary>
    public enum INPUT
    {
        /// <summary>
        /// Used as indexes into input, so the input objects in the Inspector must be in this order.
        /// </summary>
        NAME,//!< 正式名称
        ID_BEFORE, //!< ID0以上かどうか
        ID_AFTER //!< ID100以下かどうか
    }
   

    #region Editor上Objectの設定 
    [Header("SephiCatalogFilterWindow")]
    [SerializeField]
    public UIScrollView creationScrollView;
    public Transform creationTitleRoot;
    public Transform attributeRoot;
    public Transform rarityRoot;
    /// <summary>
    /// Given the dark 2x2 texture that Start creates.
    /// </summary>
    public UITexture mask;
    public UISprite baseWindow;
    public UIWidget  baseWidget;
    public UIButton executeButton;
    public UIToggle creationAllToggle;
    /// <summary>
    /// Template cloned for each creation that has no existing child named "Item" plus its ID.
    /// </summary>
    public GameObject creationTitleOriginal;
    public UITexture Line;
    public UIButton newButton;  /// NEWボタンの枠Sprite
    /// <summary>
    /// Indexed by INPUT; OpenWindow skips filling it when null and otherwise reads three entries.
    /// </summary>
    public UIInput[] input;
    #endregion

    private SephiCatalogInfo catalogInfo;
    private SephiCatalogFilterInfo filterInfo;
	/// <summary>
	/// Called by OnExecute before the filter is saved.
	/// </summary>
	private Action callbackExecute;
    private Action callbackNewButton;
	private bool isSetupedAttr;
	private bool isSetupedRarity;
	/// <summary>
	/// Set at the top of Start; until then OpenWindow only activates the object and leaves the
	/// setup for later.
	/// </summary>
	private bool isStarted;
	private Texture2D blackTexture;
	private Texture2D whiteTexture;
	/// <summary>
	/// Dark color (40, 9, 17 out of 255) used to fill every pixel of the mask texture.
	/// </summary>
	private Color m_Black = new Color(40f/255f, 9f/255f, 17f/255f);	
	
	void Start ()
	{

        // Must be set before the OpenWindow call below, or that call would take the deferred path
        // again and skip the setup.
        isStarted = true;
		Initialize();
        // Both are non-null only if OpenWindow ran before Start, so this replays that call with
        // its stored arguments.
        if (catalogInfo != null && filterInfo != null)
        {
            OpenWindow(catalogInfo, filterInfo, callbackExecute, callbackNewButton);
        }

		// 2x2 RGB textures with no mipmaps; Apply uploads the pixels set just before it.
		blackTexture = new Texture2D(2,2,TextureFormat.RGB24,false);
		blackTexture.SetPixels(0,0,2,2,new Color[]{m_Black,m_Black,m_Black,m_Black});
		blackTexture.Apply();
		whiteTexture = new Texture2D(2,2,TextureFormat.RGB24,false);
		whiteTexture.SetPixels(0,0,2,2,new Color[]{Color.white,Color.white,Color.white,Color.white});
		whiteTexture.Apply();
		
		mask.mainTexture = blackTexture;
		Line.mainTexture = whiteTexture;
	}
	

	void OnDestroy()
	{
		// Textures made with new are not released with the GameObject, so the two created in Start
		// are destroyed here.
		Destroy(blackTexture);
		Destroy(whiteTexture);
	}
	
    /// <summary>
    /// ウィンドウを開く
    /// </summary>
    public void OpenWindow(SephiCatalogInfo _catalogInfo, SephiCatalogFilterInfo _filterInfo, Action _callbackExecute, Action _callbackNewButton)
    {
        base.Open(null);
		catalogInfo = _catalogInfo;
		filterInfo = _filterInfo;
		callbackExecute = _callbackExecute;
        callbackNewButton = _callbackNewButton;

        if (isStarted == false)
        {
            this.gameObject.SetActive(true);
            return;
        }
		
		// Turned back on because Close hides the scroll view.
		creationScrollView.gameObject.SetActive(true);
        SetupCreationList();
		SetupAttribute();
		SetupRarity();
		
		// Each opening starts from a transparent widget and a zero-height window.
		baseWidget.alpha = 0f;
		baseWindow.height = 0;
		baseWindow.color = Color.white;
		// The NEW button is clickable only when the catalog has at least one new card.
		if (_catalogInfo.GetnewCardListCount() > 0)
		{
			newButton.isEnabled = true;
		}
		else
		{
			newButton.isEnabled = false;
		}
		if (input != null)
		{
			// The inputs show whatever the filter currently holds, whether loaded in Initilize or
			// typed earlier.
			input[(int)INPUT.NAME].value = filterInfo.NameRetrieval;
			input[(int)INPUT.ID_BEFORE].value = filterInfo.BeforeViewId;
			input[(int)INPUT.ID_AFTER].value = filterInfo.AfterViewId;		
		}
    }
	
    /// <summary>
    /// ウィンドウを閉じる
    /// </summary>
    public void CloseWindow()
    {
		StartCoroutine(_CloseWindow());
    }

    private IEnumerator _CloseWindow()
    {
		// Waits 0.2 seconds, then closes with CloseFinish as the delegate, and CloseFinish
		// deactivates the object.
		yield return new WaitForSeconds(0.2f);
		Close(new EventDelegate(CloseFinish));
    }
	
	/// <summary>
	/// ウィンドウを閉じる
	/// </summary>
	public override void Close(EventDelegate eventDelegate = null)
	{
        // The scroll view is hidden before the base close; OpenWindow turns it back on.
        creationScrollView.gameObject.SetActive(false);
		base.Close(eventDelegate);
	}
	
	/// <summary>
	/// 確定ボタンを押したときの動作
	/// </summary>
    public void OnExecute()
    {
		// The filter is saved only when an execute callback exists, and after it runs, so the
		// callback sees the in-memory filter before it is written to prefs.
		if (callbackExecute != null)
		{
			callbackExecute();
            filterInfo.Save();
		}
    }

    /// <summary>
    /// NEWボタンを押したときの動作
    /// </summary>
    public void OnNewButton()
    {
        if (callbackNewButton != null)
        {
            callbackNewButton();
        }
    }

	/// <summary>
	/// ウィンドウを閉じる
	/// </summary>
	public void CloseFinish()
	{
		this.gameObject.SetActive(false);
	}

    /// <summary>
    /// 作品リストを初期化する
    /// </summary>
    void SetupCreationList()
    {
        // 作品名のリストを取得
        IDictionary creationNameDic = catalogInfo.GetCreationNameDictionary();

        // Cleared when any creation toggle ends up off, then used to set the all toggle after the
        // loop.
        bool allOn = true;

        foreach (string creationId in creationNameDic.Keys)
        {
            //タイトルのオリジナルを使って、初期化する。
			Transform findTrans = creationTitleRoot.FindChild("Item"+creationId);
			GameObject newCreationTitle = null;
			if (findTrans)
			{
				newCreationTitle = findTrans.gameObject;
			}
			else
			{
				newCreationTitle = GameObject.Instantiate(creationTitleOriginal) as GameObject;
	            // Reparenting keeps world scale, so local scale is reset to one.
	            newCreationTitle.transform.parent = creationTitleRoot;
	            newCreationTitle.transform.localScale = Vector3.one;
				
				newCreationTitle.name = "Item" + creationId;
			}
            UIToggle creationToggle = newCreationTitle.GetComponent<UIToggle>();
            creationToggle.Set(filterInfo.IsEnabledCreation(creationId));

			//クリックイベントの初期化。
			creationToggle.onChange.Clear();
            creationToggle.onChange = new System.Collections.Generic.List<EventDelegate>();
            // The delegate names the method as a string, which is how the private
            // OnClickCollectionItem is reached.
            creationToggle.onChange.Add(new EventDelegate(this, "OnClickCollectionItem"));

            if (creationToggle.value == false)
            {
                allOn = false;
            }

			//ラベルの初期化
            SephiCatalogCreationLabel category = newCreationTitle.GetComponent<SephiCatalogCreationLabel>();
			// The label component is optional; items without it keep their template text.
			if (category != null)
			{
	            IDictionary titleDic = catalogInfo.GetCreationInfo(creationId);
	            category.SetCreationInfo(titleDic);
			}
        }

        // toggle の値と menu の有効化・無効化の値がずれないようにする
        creationAllToggle.Set(allOn);


        // creationGrid をリポジション
        UIGrid grid = creationTitleRoot.gameObject.GetComponent<UIGrid>();
        // Repositions after items are added so the new items are laid out in the grid.
        grid.Reposition();
    }
	
	/// <summary>
	/// 属性の初期化
	/// </summary>
	void SetupAttribute()
	{
		if (attributeRoot != null)
		{
			// 属性のメニューのテキスト欄を有効にする
            UIToggle[] attributes = attributeRoot.GetComponentsInChildren<UIToggle>();
			foreach (UIToggle toggle in attributes)
			{
                // Removing "Button" must leave an integer, so Button2 gives attribute 2; toggles
                // with other names are not touched.
                string attName = toggle.gameObject.name.Replace("Button", String.Empty);
				int attr;
				if (int.TryParse(attName,out attr))
				{
					toggle.Set(filterInfo.IsEnabledAttribute(attr));
				}
			}
		}
		isSetupedAttr = true;
	}
	
	/// <summary>
	/// レアリティの初期化
	/// </summary>
	void SetupRarity()
	{
		if (rarityRoot != null)
		{
			// レアリティのメニューのテキスト欄を有効にする
            UIToggle[] rarities = rarityRoot.GetComponentsInChildren<UIToggle>();
			foreach(UIToggle toggle in rarities)
			{
				// Same naming rule as for attributes: Button5 gives rarity 5.
				string rareName = toggle.gameObject.name.Replace("Button", String.Empty);
				int rarity;
				if (int.TryParse(rareName, out rarity))
				{
					toggle.Set(filterInfo.IsEnabledRarity(rarity));
				}
            }
		}
		isSetupedRarity = true;
	}
	
	/// <summary>
    /// 作品の「すべて」ボタンを押したときに呼ばれます
	/// </summary>
	public void OnClickCollectionAll()
	{
        // UIToggle.current is the toggle that raised this event.
        if (UIToggle.current.value)  //all が ON になった時
        {
            //すべてのトグルボタンをオンにする
            creationAllToggle.Set(true);
			foreach (UIToggle toggle in creationTitleRoot.GetComponentsInChildren<UIToggle>())
            {
		        toggle.Set(true);
			}
            //カタログ情報を ALL ON にする
            if (filterInfo != null)
            {
                filterInfo.CreationOnAll();
            }
        }
        else
        {
            //もし、全てのボタンがクリックされていたら、このクリックで今までボタンがクリックできる状態にあったのが
            //失われるので、このクリックではボタンをクリックできないようにする
            bool isAllButtonClick = true;
            // On this path filterInfo is not changed; the all toggle only goes back to matching
            // the items.
            foreach (UIToggle toggle in creationTitleRoot.GetComponentsInChildren<UIToggle>())
            {
                if (toggle.value == false)
                {
                    if (toggle != creationAllToggle)//一応、allボタンは除く
                    {
                        isAllButtonClick = false;
                    }
                }
            }
            creationAllToggle.Set(isAllButtonClick);//allボタンを全部をクリックされていたらonにそうでなければoffに
            
        }
	}

    /// <summary>
    /// 作品リストの要素を押したときに呼ばれます。(作品の OnClick でコールバックされます）
    /// </summary>
    private void OnClickCollectionItem()
    {
        //押されたボタンのオブジェクトの名前からゲームIDを取得する
        int gameId;
        // "Item12" gives ID 12; a name that does not parse skips the update but still refreshes
        // the all toggle below.
        string name = UIToggle.current.name.Replace("Item", String.Empty);
        if (int.TryParse(name, out gameId))
        {
            //もし押された状況(変わった状態ではない）なら
            if (filterInfo != null && UIToggle.current.value != filterInfo.IsEnabledCreation(gameId.ToString()))
            {
                //状態変更
                if (UIToggle.current.value)
                {
                    filterInfo.CreationOn(gameId.ToString());
                }
                else
                {
                    filterInfo.CreationOff(gameId.ToString());
                }
            }
        }

        //作品の「すべて」ボタンの見た目を更新
        //もし1つでも無効になっていたら、作品の「すべて」ボタンは全選択ではなくなる
        creationAllToggle.Set(filterInfo.isAllOn());

    }

    /// <summary>
    /// 属性の選択ボタンを押したときに呼ばれます(属性のそれぞれのボタンの OnClick でコールバックされます）
    /// </summary>
    public void OnClickAttribute()
    {
        int attr;
        string attName = UIToggle.current.name.Replace("Button", String.Empty);
        if (int.TryParse(attName, out attr))
        {
            // The difference check keeps AttributeOff's XOR from flipping a bit that is already
            // off.
            if (filterInfo != null && UIToggle.current.value != filterInfo.IsEnabledAttribute(attr))
            {
                if (UIToggle.current.value)
                {
                    filterInfo.AttributeOn(attr);
                }
                else
                {
                    filterInfo.AttributeOff(attr);
                }
            }
        }
    }

    /// <summary>
    /// レアリティの選択ボタンを押したときに呼ばれます
    /// (レアリティのそれぞれのボタンの OnClick でコールバックされます）
    /// </summary>
    public void OnClickRarity()
    {
        int rarity;
        string rareName = UIToggle.current.name.Replace("Button", String.Empty);
        if (int.TryParse(rareName, out rarity))
        {
            // The same difference check guards RarityOff's XOR.
            if (filterInfo != null && UIToggle.current.value != filterInfo.IsEnabledRarity(rarity))
            {
                if (UIToggle.current.value)
                {
                    filterInfo.RarityOn(rarity);
                }
                else
                {
                    filterInfo.RarityOff(rarity);
                }
            }
        }
    }

	/// <summary>
	/// Keeps the name input text in the filter; it reaches prefs only when OnExecute calls Save.
	/// </summary>
	public void OnSubmit()
	{
		if (filterInfo != null)
		{
			filterInfo.NameRetrieval = UIInput.current.value;
		}
	}
	
	/// <summary>
	/// Stores the raw text with no numeric check; it is saved only through OnExecute.
	/// </summary>
	public void OnViewIdBeforeInput()
	{
        if (filterInfo != null)
        {
            filterInfo.BeforeViewId = UIInput.current.value;
        }
	}
	
	/// <summary>
	/// Stores the raw text for AfterViewId the same way; nothing here checks it against
	/// BeforeViewId.
	/// </summary>
	public void OnViewIdAfterInput()
	{
        if (filterInfo != null)
        {
            filterInfo.AfterViewId = UIInput.current.value;
        }
	}	
}
