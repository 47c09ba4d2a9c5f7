/*
 * Manages one catalog card tile. Load reads the card fields from a dictionary, builds image paths
 * from cardSize, and starts native loaders through SephiNguiImageManager. Update then polls those
 * loaders every frame. When a file is missing it retries with a lower-resolution image, and once
 * loading finishes it shows the texture, tag marks and evolution gauge. Big cards also load a
 * wallpaper at the same time and hold a layout indicator open until both loaders are gone.
 * ResetView clears the tile before each load and on destroy. Public flags such as isMaxLv,
 * isMaxEvo, limited and evoNum are set by callers and read only when the card image finishes.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// カタログに表示する、1枚のカードの情報を持つクラス
/// </summary>
public class SephiCatalogCardItem : MonoBehaviour
{

    /// <summary>
    /// Selects the paths Load builds. Small uses only the thumbnail and has no fallback. Big uses
    /// the large image, a backup image and a wallpaper, and also opens the indicator.
    /// </summary>
    public enum CardSize
    {
        Small,
        Big,
    }
    /// <summary>
    /// Element 0 holds the primary card texture and element 1 the texture that shows a backup
    /// image. Big loading, CardViewStart and getDispCard all read element 1, so they need at least
    /// two entries.
    /// </summary>
    [System.Serializable]
    public class CardDefult
    {
        public UITexture cardTexture = null;
        public UILabel nameLabel = null;
        public UILabel infoLabel = null;
    }
    [SerializeField]
    private Buttons[] m_Buttons = null;
    [System.Serializable]
    private class Buttons
    {
        public GameObject Status;   // ステータス
        public GameObject Close;    // 閉じる
        public GameObject Disp;      // 表示

        /// <summary>
        /// All three objects must be assigned, because each one is dereferenced without a check.
        /// </summary>
        public void AllSetActive(bool flg)
        {
            Status.SetActive(flg);
            Close.SetActive(flg);
            Disp.SetActive(flg);
        }
    }
    [SerializeField]
    public CardDefult[] m_CardDefult;

    // カードサイズ
    public CardSize cardSize;

    // 1枚絵
    public UISprite baseSprite;

    // カード画像サイズ
    private Vector2 backupImageSize = Vector2.zero;
    // カードサムネイルのパス
    private string backupImagePath = string.Empty;
    // カード画像のアタッチ
    public TweenAlpha cardImageTweenAlpha;
    // 1枚絵のアタッチ
    public TweenAlpha cardNoneSpriteTeeenAlpha;
    // 1枚絵動的ロード時の基準サイズ
    private Vector2 cardBaseSize = Vector2.zero;
    // Tween初期値
    private Color initColor = new Color(1, 1, 1, 0);

    public UITexture monthWallImg;
    public UITexture wallTexture_Small;
    public UITexture wallTexture_Big;

    // カタログ番号
    public UILabel viewLabel;
    public string cardCreationName;
    // タグ類（カタログ）
    public GameObject[] mark;
    /// <summary>
    /// These marker settings are read only once, when the card image finishes loading in
    /// UpdateLoader, so they must be set before that frame.
    /// </summary>
    public bool isMaxLv;
    public bool isMaxEvo;
    public string lvIconName;
    public string evoIconName;
    /// <summary>
    /// Load sets this to true and SetViewIdOnly sets it to false. While it is false, a finished
    /// load still ends isLoading but shows no texture, marks or gauge.
    /// </summary>
    public bool isEnabledDetail;
    /// <summary>
    /// Parsed as an integer when the image finishes. A value of 1 turns on mark[2].
    /// </summary>
    public string limited;
    // 進化ゲージ（カタログ）
    public UISprite EvoMeterBG;
    public UISprite EvoMeter;

    // カード画像のロード
    private SephiNativeImageLoader loader;
    /// <summary>
    /// Set by Load and cleared when the card loader succeeds or fails with no fallback left.
    /// </summary>
    private bool isLoading;
    private System.Collections.IDictionary cardInfo;
    private string imagePath;
    /// <summary>
    /// Set when the backup path is loaded, which routes the finished texture to element 1 instead
    /// of element 0.
    /// </summary>
    private bool isUsedBackupImage;

    // 壁紙のロード
    private SephiNativeImageLoader m_WallImageLoader;
    private string m_WallImagePath;
    private string m_BackupWallImagePath;
    private Vector2 m_BackupWallImageSize;
    private bool isUsedBackupWallImage;
    private bool isWallDisp;
    /// <summary>
    /// Pairs each OpenIndicator from Load with exactly one CloseIndicator, either in UpdateLoader
    /// or in OnDestroy.
    /// </summary>
    private bool isStartIndicator;
    /// <summary>
    /// For Big cards this holds the same large card path as imagePath. It is tried first as a
    /// wallpaper fallback and then cleared.
    /// </summary>
    private string monthImgPath;


    // サムネイルパスの取得
    public static string GetCardSmallImagePath(string creationId, string cardId)
    {
        // For example, creationId "3" and cardId "12" give "card/84x112png/card_3_12.png". The
        // other path builders differ only in folder and extension.
        return "card/84x112png/card_" + creationId + "_" + cardId + ".png";
    }

    // 大カードの場合のパス取得
    public static string GetCardBigImagePath(string creationId, string cardId)
    {
        return "card/640x853/card_" + creationId + "_" + cardId + ".jpg";
    }

    // バックアップのパス取得
    public static string GetCardBackUpImagePath(string creationId, string cardId)
    {
        return "card/180x240/card_" + creationId + "_" + cardId + ".jpg";
    }
    // 壁紙の場合のパス取得
    public static string GetCardWallImagePath(string creationId, string cardId)
    {
        return "card/640x1136/card_" + creationId + "_" + cardId + ".jpg";
    }

    // 壁紙のバッグアップ画像取得
    public static string GetCardBackUpWallImagePath(string creationId, string cardId)
    {
        return "card/240x320/card_" + creationId + "_" + cardId + ".jpg";
    }

    // ゲーム開始時にサイズ初期化
    void Start()
    {
        // Captures the primary texture's designed size so Load can restore it on every reuse. If
        // there is no texture, the size stays zero and is never applied.
        if(m_CardDefult[0].cardTexture != null)
        {
            isCardDisp = true;
            cardBaseSize = new Vector2(m_CardDefult[0].cardTexture.width, m_CardDefult[0].cardTexture.height);
        }
    }

    // カード情報をセットしてロード開始
    public void Load(System.Collections.IDictionary info, float delay = 0f)
    {
        // Clears the previous card's visuals first, so a reused tile never shows stale images or
        // marks while the new load is pending.
        ResetView();
        cardInfo = info;
        // Every key read here must be present with a non-null value, and "rar" must parse as an
        // integer. Otherwise Load throws before any loader starts.
        string creationId = cardInfo["cre"].ToString();
        string cardId = cardInfo["cid"].ToString();
        string vId = cardInfo["vid"].ToString();
        string cardName = cardInfo["nam"].ToString();
        string cardRare = cardInfo["rar"].ToString();
        int rarity = int.Parse(cardRare);
        // カードパスの取得
        switch (cardSize)
        {
            case CardSize.Big:
                imagePath = GetCardBigImagePath(creationId, cardId);
                monthImgPath = GetCardBigImagePath(creationId, cardId);
                // For example, if element 1 is 300 wide, the backup size is 300 by 399.99.
                // UpdateLoader truncates this to 399 when it applies the size.
                backupImagePath = GetCardBackUpImagePath(creationId, cardId);
                // 大版バックアップ画像は横＊1.3333
                backupImageSize = new Vector2(m_CardDefult[1].cardTexture.width, m_CardDefult[1].cardTexture.width * 1.3333f);
                // 壁紙のパス取得
                m_WallImagePath = GetCardWallImagePath(creationId, cardId);
                // 壁紙のパス取得(バックアップ版)
                m_BackupWallImagePath = GetCardBackUpWallImagePath(creationId, cardId);
                // 壁紙のサイズ
                m_BackupWallImageSize = new Vector2(m_CardDefult[1].cardTexture.width, m_CardDefult[1].cardTexture.width * 1.3333f);

                break;

            case CardSize.Small:
            default:
                imagePath = GetCardSmallImagePath(creationId, cardId);
                // Clearing the backup path means a missing thumbnail ends loading without a retry.
                backupImagePath = string.Empty;
                break;
        }
        // ロード開始
        DisposeLoader();
        // The previous card loader is disposed first, so a reused tile releases its old handle
        // before requesting the new image.
        loader = SephiNguiImageManager.Load(imagePath, TextureFormat.ARGB32);

        if (cardSize == CardSize.Big)
        {
            DisposeWallImageLoader();
            m_WallImageLoader = SephiNguiImageManager.Load(m_WallImagePath, TextureFormat.ARGB32);

            // The indicator is opened only for Big cards. It is closed once both loaders have been
            // cleared, or when the tile is destroyed.
            Gui.LayoutManager.GetInstance().OpenIndicator();
            isStartIndicator = true;
        }

        // Restores the size captured in Start. When Start found no texture, cardBaseSize is zero
        // and this step is skipped.
        if (m_CardDefult[0].cardTexture != null && cardBaseSize.x > 0 && cardBaseSize.y > 0)
        {
            m_CardDefult[0].cardTexture.width = (int)cardBaseSize.x;
            m_CardDefult[0].cardTexture.height = (int)cardBaseSize.y;
        }

        // カタログ番号表示
        if (viewLabel != null)
        {
            viewLabel.text = vId;
        }
        if (m_CardDefult != null)
        {
            // カード名
            foreach (var item in m_CardDefult)
            {
                if (item.nameLabel)
                {
                    item.nameLabel.text = cardName + "(" + GetRarityString(rarity) + ")";
                    // The name and info panels start hidden. SetInfoDisp later reveals them only
                    // for entries whose infoLabel was enabled by setWord.
                    item.nameLabel.transform.parent.gameObject.SetActive(false);
                }
                // カード情報
                if (item.infoLabel)
                {
                    item.infoLabel.enabled = false;
                    item.infoLabel.transform.parent.gameObject.SetActive(false);
                }
            }
        }
        // Update picks up the new loader from the next frame on.
        isLoading = true;

        isEnabledDetail = true;
    }

    /// <summary>
    /// Shows only the catalog number. Both loaders are dropped and none is started, and
    /// isEnabledDetail becomes false. Because ResetView writes "-" first, the vId read above must
    /// be assigned after it.
    /// </summary>
    public void SetViewIdOnly(System.Collections.IDictionary info)
    {
        cardInfo = info;
        string vId = cardInfo["vid"].ToString();

        ResetView();
        DisposeLoader();

        DisposeWallImageLoader();

        // カタログ番号表示
        if (viewLabel != null)
        {
            viewLabel.text = vId;
        }

        isEnabledDetail = false;
    }

    // 遅延ロード
    private IEnumerator LoadImageDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        // ロード開始
        loader = SephiNguiImageManager.Load(imagePath, TextureFormat.ARGB32);
    }

    // 表示関連を初期化
    public void ResetView()
    {
        // カード画像消す
        if (baseSprite != null)
        {
            // The base sprite acts as a placeholder. When a fade tween is attached, its colour is
            // set to transparent and the tween is restarted so it fades in.
            baseSprite.enabled = true;
            if (cardNoneSpriteTeeenAlpha)
            {
                baseSprite.color = initColor;
                cardNoneSpriteTeeenAlpha.ResetToBeginning();
                cardNoneSpriteTeeenAlpha.enabled = true;
            }
            baseSprite.gameObject.SetActive(true);
        }
        // Element 1 is touched only when it exists, so Small layouts may define a single entry
        // here.
        if (m_CardDefult.Length > 1)
        {
            if (m_CardDefult[1].cardTexture != null)
            {
                m_CardDefult[1].cardTexture.enabled = false;
                m_CardDefult[1].cardTexture.mainTexture = null;
            }
        }

        // The primary texture is hidden and emptied. Its colour is reset to transparent only when
        // cardImageTweenAlpha will fade it back in.
        if (m_CardDefult[0].cardTexture)
        {
            m_CardDefult[0].cardTexture.enabled = false;
            m_CardDefult[0].cardTexture.mainTexture = null;
            if (cardImageTweenAlpha)
            {
                m_CardDefult[0].cardTexture.color = initColor;
            }
        }

        // ボタン表示
        if (m_Buttons != null)
        {
            foreach (var item in m_Buttons)
            {
                item.AllSetActive(true);
            }
        }

        // カタログ番号戻す
        if (viewLabel != null)
        {
            viewLabel.text = "-";
        }

        // タグ類を消す（カタログ）
        if (mark != null)
        {
            foreach (var item in mark)
            {
                item.SetActive(false);
            }
        }

        // ゲージを消す（カタログ）
        if (EvoMeterBG != null)
        {
            EvoMeterBG.gameObject.SetActive(false);
        }

        // 壁紙画像消す
        if (wallTexture_Big)
        {
            wallTexture_Big.enabled = false;
            wallTexture_Big.mainTexture = null;
        }
        if (wallTexture_Small)
        {
            wallTexture_Small.enabled = false;
            wallTexture_Small.mainTexture = null;
        }
        if (monthWallImg)
        {
            monthWallImg.enabled = false;
            monthWallImg.mainTexture = null;
        }

        // Clearing both backup flags makes the next load start from the full-size paths.
        isUsedBackupWallImage = false;
        isUsedBackupImage = false;
    }

    public System.Collections.IDictionary GetCardInfo() { return cardInfo; }

    // レアリティの文字列を取得
    private string GetRarityString(int rarity)
    {
        string str = string.Empty;
        // Ratings 1 to 6 map to labels. Any other value gives an empty string. For example, rar
        // "5" yields "SR" and a name label "Name(SR)", while rar "9" yields "Name()".
        switch (rarity)
        {
            case 1:
                str = "N";
                break;
            case 2:
                str = "N+";
                break;
            case 3:
                str = "R";
                break;
            case 4:
                str = "R+";
                break;
            case 5:
                str = "SR";
                break;
            case 6:
                str = "SSR";
                break;
        }
        return str;
    }

    /// <summary>
    /// 破棄時に表示とローダを片付ける
    /// </summary>
    void OnDestroy()
    {
        // Loaders are disposed here so that SephiNguiImageManager does not keep handles for a tile
        // that no longer exists, and an indicator still open for them is closed.
        ResetView();
        DisposeLoader();
        DisposeWallImageLoader();
        if (isStartIndicator)
        {
            isStartIndicator = false;
            Gui.LayoutManager.GetInstance().CloseIndicator();
        }
    }

    // 画像のロードアイテムの廃棄
    private void DisposeLoader() {
        // The null check and reset let this be called repeatedly, including from Load,
        // SetViewIdOnly and OnDestroy.
        if (loader != null) {
            SephiNguiImageManager.Dispose(loader);
            loader = null;
        }
    }

    // 壁紙のロードアイテムの廃棄
    private void DisposeWallImageLoader()
    {
        if (m_WallImageLoader != null)
        {
            SephiNguiImageManager.Dispose(m_WallImageLoader);
            m_WallImageLoader = null;
        }
    }

    // Nativeロード状態を監視する
    void Update()
    {
        UpdateLoader();
    }

    // 画像ロードアイテムの更新
    private void UpdateLoader() {
        // カードのロードの判定
        if (isLoading && loader != null) {
            // 終わったらフラグをたたむ
            if (loader.IsDone) {
                // An error retries the backup path only when the file was not found and a backup
                // path remains. Any other error ends loading with nothing shown.
                if (loader.IsError) {
                    // ファイルが見つからない場合はバックアップ（最低画質）変更
                    if (loader.IsFileNotFound && !string.IsNullOrEmpty(backupImagePath)) {
                        DisposeLoader();
                        loader = SephiNguiImageManager.Load(backupImagePath, TextureFormat.ARGB32);
                        isUsedBackupImage = true;    // バックアップ利用
                        // Clearing the path limits the fallback to one retry. A second not-found
                        // result reaches the else branch below.
                        backupImagePath = string.Empty;
                    }
                    else {
                        DisposeLoader();
                        isLoading = false;
                    }
                }
                else {
                    // When detail display is disabled, the finished texture is discarded but the
                    // loader is still disposed and loading ends.
                    if (isEnabledDetail)
                    {
                        // 成功したらカード表示
                        if (isUsedBackupImage)
                        {
                            // サイズ変更
                            m_CardDefult[1].cardTexture.width = (int)backupImageSize.x;
                            m_CardDefult[1].cardTexture.height = (int)backupImageSize.y;
                            // The backup image goes into element 1 at the size computed in Load,
                            // while element 0 stays hidden from ResetView.
                            m_CardDefult[1].cardTexture.enabled = true;
                            m_CardDefult[1].cardTexture.mainTexture = loader.texture;
                        }
                        else
                        {
                            m_CardDefult[0].cardTexture.enabled = true;
                            m_CardDefult[0].cardTexture.mainTexture = loader.texture;

                            if (cardImageTweenAlpha)
                            {
                                if (baseSprite != null)
                                {
                                    // When the fade-in finishes, HiddenBaseDelay hides the
                                    // placeholder sprite beneath the card.
                                    cardImageTweenAlpha.SetOnFinished(new EventDelegate(new EventDelegate.Callback(HiddenBaseDelay)));
                                }
                                cardImageTweenAlpha.ResetToBeginning();
                                cardImageTweenAlpha.enabled = true;
                            }
                        }

                        // タグ表示（カタログ）
                        if (mark != null)
                        {
                            // The level mark takes slot 0, and the evolution mark takes the next
                            // free slot. For example, with isMaxLv false and isMaxEvo true, the
                            // evolution icon goes into mark[0]. The limited mark always uses
                            // mark[2].
                            int markIndex = 0;
                            if (isMaxLv)
                            {
                                UISprite markSprite = mark[markIndex].GetComponent<UISprite>();
                                markSprite.spriteName = lvIconName;
                                mark[markIndex].SetActive(true);
                                markIndex++;
                            }
                            if (isMaxEvo)
                            {
                                UISprite markSprite = mark[markIndex].GetComponent<UISprite>();
                                markSprite.spriteName = evoIconName;
                                mark[markIndex].SetActive(true);
                            }
                            if (!string.IsNullOrEmpty(limited) && int.Parse(limited) == 1)
                            {
                                mark[2].SetActive(true);
                            }
                        }

                        // 進化ゲージ表示（カタログ）
                        if (!isMaxEvo)
                        {
                            if (EvoMeterBG != null)
                            {
                                EvoMeterBG.gameObject.SetActive(true);
                                // The background width is its height times the "mev" value. For
                                // example, height 20 and mev 5 give 100. The fill below uses
                                // evoNum the same way: evoNum 3 gives 60.
                                EvoMeterBG.width = EvoMeterBG.height * int.Parse(cardInfo["mev"].ToString());
                            }
                            if (EvoMeter != null)
                            {
                                EvoMeter.width = EvoMeterBG.height * evoNum;
                            }
                        }
                    }
                    DisposeLoader();
                    isLoading = false;
                }
            }

        }   // baseSprite表示
        else if(baseSprite != null && !m_CardDefult[0].cardTexture.enabled)
        {
            // This runs every frame while no card load is pending, and keeps the placeholder shown
            // until the primary texture has been enabled.
            baseSprite.gameObject.SetActive(true);
            baseSprite.enabled = true;
        }

        // 壁紙ロード
        if (m_WallImageLoader != null && m_WallImageLoader.IsDone)
        {
            // Wallpaper errors try the large card image first (if monthImgPath and the backup path
            // are both still set), then the 240x320 backup, and finally hide the wallpaper.
            if (m_WallImageLoader.IsError)
            {
                // ファイルが見つからない場合はバックアップ版変更
                if (m_WallImageLoader.IsFileNotFound &&
                                                    !string.IsNullOrEmpty(m_BackupWallImagePath) &&
                                                    !string.IsNullOrEmpty(monthImgPath))
                {
                    DisposeWallImageLoader();
                    // For example, if the 640x1136 wallpaper is missing, the 640x853 card image is
                    // tried next. If that also fails, monthImgPath is now empty, so the following
                    // error loads the 240x320 backup.
                    m_WallImageLoader = SephiNguiImageManager.Load(monthImgPath, TextureFormat.ARGB32);
                    monthImgPath = string.Empty;
                }
                // 通常版ロード中にエラーになった場合、今度は縮小版で再生成
                else if (!string.IsNullOrEmpty(m_BackupWallImagePath))
                {
                    DisposeWallImageLoader();
                    m_WallImageLoader = SephiNguiImageManager.Load(m_BackupWallImagePath, TextureFormat.ARGB32);
                    isUsedBackupWallImage = true;    // バックアップ利用
                    m_BackupWallImagePath = string.Empty;
                }
                // バックアップまで生成出来なかった場合はアウト
                else
                {
                    DisposeWallImageLoader();
                    // Hides any wall texture that is still enabled. All three wall texture fields
                    // must be assigned.
                    SetWallImageDisp(false);
                }
            }
            // 正常に読み込み出来た場合
            else
            {
                // The chosen texture receives the image but stays inactive until SetWallImageDisp
                // activates it.
                UITexture texture = getWallObject();

                texture.gameObject.SetActive(false);
                texture.enabled = true;
                texture.mainTexture = m_WallImageLoader.texture;

                // Only the small backup wallpaper is resized, using the size Load derived from
                // element 1.
                if (isUsedBackupWallImage)
                {
                    texture.width = (int)m_BackupWallImageSize.x;
                    texture.height = (int)m_BackupWallImageSize.y;
                }

                DisposeWallImageLoader();
            }
        }

        // The indicator closes only once both the card and wallpaper loaders have finished and
        // been cleared.
        if (cardSize == CardSize.Big && loader == null && m_WallImageLoader == null && isStartIndicator)
        {
            isStartIndicator = false;
            Gui.LayoutManager.GetInstance().CloseIndicator();
        }
    }

    UITexture getWallObject()
    {
        UITexture ret = null;
        // The monthly player flag takes priority over the backup choice, so monthly players always
        // get monthWallImg.
        if (SyterelPlayerInfo.isMonthly)
        {
            ret = monthWallImg;
        }
        else if (isUsedBackupWallImage)
        {
            ret = wallTexture_Small;
        }
        else
        {
            ret = wallTexture_Big;
        }

        return ret;
    }

    private void HiddenBaseDelay()
    {
        baseSprite.enabled = false;
        baseSprite.gameObject.SetActive(false);
    }

    /// <summary>
    /// クリック時に呼ばせるアニメーション
    /// </summary>
    public void ClickAnimation()
    {
        // Stopping existing tweens first keeps a new tap from fighting a running scale. The tile
        // shrinks to 85% in 0.1 s, then returns to full size after a 0.1 s delay.
        iTween.Stop(gameObject);
        iTween.ScaleTo(gameObject, iTween.Hash("islocal", true, "x", 0.85f, "y", 0.85f, "time", 0.1f));
        iTween.ScaleTo(gameObject, iTween.Hash("islocal", true, "delay", 0.1f, "x", 1f, "y", 1f, "time", 0.1f));
    }

    /// <summary>
    /// 押したときに呼ばれるアニメーション
    /// </summary>
    public void PressAnimation()
    {
        iTween.Stop(gameObject);
        iTween.ScaleTo(gameObject, iTween.Hash("islocal", true, "x", 0.85f, "y", 0.85f, "time", 0.1f));
    }
    /// <summary>
    /// 離したときに呼ばれるアニメーション
    /// </summary>
    public void ReleaseAnimation()
    {
        iTween.Stop(gameObject);
        iTween.ScaleTo(gameObject, iTween.Hash("islocal", true, "delay", 0.1f, "x", 1f, "y", 1f, "time", 0.1f));
    }

    /// <summary>
    /// カタログIDの表示・非表示
    /// </summary>
    internal void CatalogIDLabelSetActive(bool isDispCatalogID)
    {
        // viewLabel must be assigned, because it is not null-checked here.
        viewLabel.gameObject.SetActive(isDispCatalogID);
    }

    /// <summary>
    /// Set to true only in Start, and only when the primary texture exists.
    /// </summary>
    public bool isCardDisp { get; set; }    // 表示（カード）

    /// <summary>
    /// evoNum sets the evolution fill width in UpdateLoader. evoMax is not read in this class.
    /// </summary>
    public int evoNum { get; set; }
    public int evoMax { get; set; }

    /// <summary>
    /// カード情報表示フラグをセット
    /// </summary>
    public void SetInfoDisp(bool flag, bool disp = false, bool close = false, bool status = false)
    {
        // A true disp, close or status argument excludes that button from the change. For example,
        // SetInfoDisp(false, close: true) hides Status and Disp but leaves Close as it was.
        foreach (var item in m_Buttons)
        {
            if (!close) { item.Close.SetActive(flag); }
            if (!status) { item.Status.SetActive(flag); }
            if (!disp) { item.Disp.SetActive(flag); }
        }

        foreach (var info in m_CardDefult)
        {
            // Only entries whose infoLabel was enabled by setWord are toggled. Load disables them,
            // and nameLabel and infoLabel must both be assigned.
            if (info.infoLabel.enabled)
            {
                info.nameLabel.transform.parent.gameObject.SetActive(flag);
                info.infoLabel.transform.parent.gameObject.SetActive(flag);
            }
        }
    }

    /// <summary>
    /// 壁紙の表示・非表示
    /// </summary>
    /// <param name="flg">表示するか</param>
    public void SetWallImageDisp(bool flg)
    {
        // Only enabled textures are toggled, which means those that received a wallpaper image in
        // UpdateLoader.
        isWallDisp = flg;
        if (wallTexture_Big.enabled)
        {
            wallTexture_Big.gameObject.SetActive(flg);
        }

        if (wallTexture_Small.enabled)
        {
            wallTexture_Small.gameObject.SetActive(flg);
        }

        if (monthWallImg.enabled)
        {
            monthWallImg.gameObject.SetActive(flg);
        }
    }

    /// <summary>
    /// Writes the text to every info label and enables it. That enabled state is what lets
    /// SetInfoDisp show the label later.
    /// </summary>
    internal void setWord(string p)
    {
        if (m_CardDefult != null)
        {
            // カード情報
            foreach (var item in m_CardDefult)
            {
                if (item.infoLabel != null)
                {
                    item.infoLabel.text = p;
                    item.infoLabel.enabled = true;
                }
            }
        }
    }

    /// <summary>
    /// ロビーでカード生成が遅い件の対策で追加した処理
    /// Update()で呼ばれるとこちらを使わずに追加の遅延が入る
    /// 苦肉の策
    /// </summary>
    internal void CardViewStart()
    {
        // Activates and fades in any card texture that holds an image but whose object is still
        // inactive. Element 1 must exist.
        if (m_CardDefult[0].cardTexture.enabled && !m_CardDefult[0].cardTexture.gameObject.activeSelf)
        {
            m_CardDefult[0].cardTexture.gameObject.SetActive(true);
            NGUIHelper.AlphaStart(m_CardDefult[0].cardTexture.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.OPEN, null, 0f);
        }
        if (m_CardDefult[1].cardTexture.enabled && !m_CardDefult[1].cardTexture.gameObject.activeSelf)
        {
            m_CardDefult[1].cardTexture.gameObject.SetActive(true);
            NGUIHelper.AlphaStart(m_CardDefult[1].cardTexture.gameObject, NGUIHelper.PANEL_ALPHA_GRUPE.OPEN, null, 0f);
        }
    }

    // 表示中のカードを返す（active==trueのやつ）
    internal GameObject getDispCard()
    {
        // Falls back to element 1 whenever element 0's object is inactive, whether or not element
        // 1 shows anything.
        if (m_CardDefult[0].cardTexture.gameObject.activeSelf) { return m_CardDefult[0].cardTexture.gameObject; }
        return m_CardDefult[1].cardTexture.gameObject;
    }

    // 表示中の壁紙をとる
    internal GameObject getDispWall()
    {
        // The priority is the large wallpaper, then the monthly one, then the small one as the
        // default.
        if (wallTexture_Big.enabled)
        {
            return wallTexture_Big.gameObject;
        }
        if (monthWallImg.enabled)
        {
            return monthWallImg.gameObject;
        }
        return wallTexture_Small.gameObject;
    }
}
