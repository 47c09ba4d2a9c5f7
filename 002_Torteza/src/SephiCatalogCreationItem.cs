/*
 * Shows one work in the catalog. SetCreationInfo starts a native load for the title logo, fills
 * the name, found-count stars and card maximum, and starts a fade. Update polls the loader until
 * it finishes, and OnDestroy disposes it.
 */
using UnityEngine;
using System.Collections;

// カタログに表示する、1作品（1クリエーション）の情報を持つクラス
public class SephiCatalogCreationItem : MonoBehaviour {

    private const int CREATION_ONE_MATERIAL = 30;
    private const string CREATION_ATLAS_PREFIX = "CatalogTitle_"; // NGUIアトラス
    private const string CREATION_SPRITE_PREFIX = "creation_title_"; // UISprite名
    private const int STAR_WIDTH = 48;
    public UITexture logoSprite;
    public UILabel nameLabel;
    public UISprite star100;
    public UISprite star500;

    public UISprite star;
    public UISprite star5;

    public UILabel findCountLabel;
    public UILabel cardMaxLabel;
    public TweenAlpha tweenAlpha;

    private SephiNativeImageLoader loader;
    private bool isLoading;

    private string path = "catalog/";

    // 作品情報をセットする
    public void SetCreationInfo(System.Collections.IDictionary info)
    {
        // logoSprite
        string creationId = info["cre"].ToString();
        // The logo path is built from the "cre" value. For example, "3" gives
        // "catalog/creation_title_3.png".
        loader = SephiNguiImageManager.Load(path + CREATION_SPRITE_PREFIX + creationId + ".png", TextureFormat.ARGB32);
        isLoading = true;
        // 作品名
        if (nameLabel != null)
        {
            nameLabel.text = info["creationName"].ToString();
        }
        // 発見率
        if (info.Contains("findCount"))
        {
            // The boxed values must be ints, because the direct cast throws for any other type.
            int findCount = (int)info["findCount"];
            // For example, 730 gives 2 stars of 500 and 5 of 100, and the remainder 30 gives 0 of
            // 50 and 3 of 5. With 85, the remainder gives 3 of 50 and 5 of 5.
            int findStars500 = Mathf.Max((findCount - 500) / 100, 0);
            int findStars100 = Mathf.Max((findCount - (findStars500 * 100)) / 100, 0);
            // 端数部分
            int findStars50 = Mathf.Max((findCount % 100 - 50) / 10, 0);
            int findStars5 = Mathf.Max((findCount % 100 - (findStars50 * 10)) / 10, 0);

            if (star100 != null)
            {
                star100.width = STAR_WIDTH * findStars100;
            }
            if (star500 != null)
            {
                star500.width = STAR_WIDTH * findStars500;
            }
            if (star != null)
            {
                star.width = STAR_WIDTH * findStars5;
            }
            if (star5 != null)
            {
                star5.width = STAR_WIDTH * findStars50;
            }
            if (findCountLabel != null)
            {
                findCountLabel.text = findCount.ToString();
            }
        }
        // カード最大枚数
        if (info.Contains("cardMax"))
        {
            int cardMax = (int)info["cardMax"];
            if (cardMaxLabel != null)
            {
                cardMaxLabel.text = "/" + cardMax.ToString();
            }
        }

        // フェードアニメーション開始
        tweenAlpha.ResetToBeginning();
        tweenAlpha.enabled = true;
    }

    // 割も０も同じ判定をさせる
    private float getNum(int p)
    {
        float t = p;
        if (p >= 900f) { t = 1; }
        return t - 1;
    }

    void Update()
    {
        UpdateLoader();
    }

    private void UpdateLoader() {
        if (isLoading && loader != null) {
            if (loader.IsDone) {
                // On error the logo is left unchanged. Either way, polling stops, and the loader
                // stays held until OnDestroy.
                if (!loader.IsError)
                {
                    logoSprite.mainTexture = loader.texture;                    
                }
                isLoading = false;
            }
        }
    }

    /// <summary>
    /// オブジェクト破棄時にローダーも破棄
    /// </summary>
    void OnDestroy() {
        if (loader != null) {
            SephiNguiImageManager.Dispose(loader);
            loader = null;
        }
    }
}
