/*
 * Holds the card catalog's filter state and stores it through SyterelPlayerPrefs: which creations
 * are shown, attribute and rarity bitmasks, the owned-only flag, name search text and a view ID
 * range. Initilize must run first, because it rebuilds the creation map from the catalog's
 * creation names and loads every other setting. Save writes the settings back and then calls
 * SyterelPlayerPrefs.Save. Attribute and rarity values are 1-based and map to bit (value - 1), so
 * attribute 1 is bit 0, which equals ATTRIBUTE_POW. The Creation methods only change IDs already
 * in the map, so an ID unknown at Initilize is ignored and reported as disabled.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 表示フィルター情報を保持するクラス
/// </summary>
public class SephiCatalogFilterInfo
{

	private const int CREATION_MAX = 10000;
	/// <summary>
	/// Count of bits AttributeAll sets; it matches the three ATTRIBUTE_ flags below.
	/// </summary>
	private const int ATTRIBUTE_COUNT = 3;
	/// <summary>
	/// Count of bits RarityAll sets; it matches the six RARITY_ flags below.
	/// </summary>
	private const int RARITY_COUNT = 6;
	
	public const int ATTRIBUTE_POW = 1;
	public const int ATTRIBUTE_INT = 2;
	public const int ATTRIBUTE_TEC = 4;
	/// <summary>
	/// 1 | 2 | 4 = 7, every attribute shown; LoadAttribute uses it as the default when nothing is
	/// saved.
	/// </summary>
	public const int ATTRIBUTE_MAX = ATTRIBUTE_POW | ATTRIBUTE_INT | ATTRIBUTE_TEC;
	
    /// <summary>
    /// RARITY_0n is bit n - 1, the same bit that RarityOn, RarityOff and IsEnabledRarity pick for
    /// rarity n.
    /// </summary>
    public const int RARITY_01 = 1 << 0;
    public const int RARITY_02 = 1 << 1;
    public const int RARITY_03 = 1 << 2;
    public const int RARITY_04 = 1 << 3;
    public const int RARITY_05 = 1 << 4;
    public const int RARITY_06 = 1 << 5;
	/// <summary>
	/// Equals 63, every rarity shown; LoadRarity uses it as the default when nothing is saved.
	/// </summary>
	public const int RARITY_MAX = RARITY_01 | RARITY_02 | RARITY_03 | RARITY_04 | RARITY_05 | RARITY_06;

    /// <summary>
    /// Maps a creation ID to its shown flag; keys are added only in Initilize, from the catalog's
    /// creation names.
    /// </summary>
    public Dictionary<string,bool> creations = new Dictionary<string, bool>();
    /// <summary>
    /// Never reassigned; the unsigned 1 that is shifted left to build each attribute or rarity
    /// mask.
    /// </summary>
    private uint bit = 1;
	
	/// <summary>
    /// 属性ビット
	/// </summary>
    public uint attributeBits
    {
		// Changed only by LoadAttribute, AttributeAll, AttributeOn and AttributeOff; bit i stands
		// for attribute i + 1.
		get;
        private set;
    }

    /// <summary>
    /// レアリティビット
    /// </summary>
    public uint rarityBits
    {
        // Changed only by LoadRarity, RarityAll, RarityOn and RarityOff; bit i stands for rarity i
        // + 1.
        get;
        private set;
    }


	/// <summary>
	/// 取得済みカードだけ表示するフラグ
	/// </summary>
	public bool IsHasCard
	{
		// Loaded from the IsHasCard pref, where 1 means true and a missing pref means false.
		get;
		set;
	}

	/// <summary>
	/// 正式名称でのあいまい検索に使用する文字列
	/// </summary>
	public string NameRetrieval
	{
		// Initilize passes null as the default when it reads the saved value.
		get;
		set;
	}



	/// <summary>
	/// 新カードだけ表示するフラグ
	/// </summary>
	public bool IsNewCardFilter
	{
		get;
		set;
	}

	/// <summary>
	/// この数字以降（その値も含む）を表示する
	/// 
	/// </summary>
	public string BeforeViewId
	{
		// Kept as the raw input string; nothing in this class parses it.
		get;
		set;
	}

	/// <summary>
	/// この数字以前（その値も含む）を表示する
	/// 
	/// </summary>

	public string AfterViewId
	{
		get;
		set;
	}

    /// <summary>
    /// SephiCatalogInfoから作品名の初期化を行う。SephiCatalogFilterWindowを開く前に一度だけ実行する。
    /// </summary>
    /// <param name="catalogInfo">カタログ情報</param>
    public void Initilize(SephiCatalogInfo catalogInfo)
    {
        // 作品フィルターをクリア
        this.creations.Clear();
        // 作品名の取得
        IDictionary creationNameDic = catalogInfo.GetCreationNameDictionary();
        // The Clear above lets Initilize run again without Add throwing on a key that already
        // exists.
        foreach (string creationId in creationNameDic.Keys)
        {
            // Each creation defaults to on (1) when no pref exists; the key is "creationId" plus
            // the ID, the same key SaveCreation writes.
            int onoff = SyterelPlayerPrefs.GetInt("creationId" + creationId, 1);
            this.creations.Add(creationId,onoff==1);
        }
        // Attribute and rarity bits are loaded after the creations, each with its all-on default.
        LoadAttribute();
        LoadRarity();
		IsHasCard = SyterelPlayerPrefs.GetInt("IsHasCard",0) == 1;
	    NameRetrieval = SyterelPlayerPrefs.GetString("NameRetrieval", null, true);
		BeforeViewId = SyterelPlayerPrefs.GetString("BeforeViewId",null,true);
        AfterViewId = SyterelPlayerPrefs.GetString("AfterViewId",null,true);
        // Not read from prefs and not written by Save: the new-card filter starts on whenever the
        // catalog reports at least one new card.
        IsNewCardFilter = catalogInfo.GetnewCardListCount() > 0;
    }

    /// <summary>
    /// 指定された作品名の表示が有効になっていれば true
    /// </summary>
    /// <param name="creationId">作品ID名</param>
    /// <returns></returns>
    public bool IsEnabledCreation(string creationId)
    {
        // An ID that is not in the map counts as disabled.
        if (creations.ContainsKey(creationId))
        {
            return creations[creationId];
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// 指定された作品名のを表示を有効にする
    /// SephiCatalogFilterWindow で使用されています
    /// </summary>
    /// <param name="creationId">作品ID名</param>
    public void CreationOn(string creationId)
    {
        // An unknown ID is ignored, not added, so the key set stays as Initilize built it.
        if (creations.ContainsKey(creationId))
        {
            creations[creationId] = true;
        }
    }

    /// <summary>
    /// 指定された作品名の表示を無効にする
    /// SephiCatalogFilterWindow で使用されています
    /// </summary>
    /// <param name="creationId">作品ID名</param>
    public void CreationOff(string creationId)
    {
        if (creations.ContainsKey(creationId))
        {
            creations[creationId] = false;
        }
    }

    /// <summary>
    /// 指定された作品名だけを表示,他はすべて表示無効にする
    /// SephiCatalogFilterWindow で使用されています
    /// </summary>
    /// <param name="creationId">作品ID名</param>
    public void CreationOnOnly(string creationId)
    {
        // Keys are copied to a list before the loop so the dictionary can be written while
        // iterating.
        List<string> keys = new List<string>(creations.Keys);
        foreach (string key in keys)
        {
            // If creationId is not a key, every creation ends up off.
            if (key.Equals(creationId))
            {
                creations[key] = true;
            }
            else
            {
                creations[key] = false;
            }
        }
    }

    /// <summary>
    /// 全ての作品を有効にする
    /// SephiCatalogFilterWindow で使用されています
    /// </summary>
    public void CreationOnAll()
    {
        List<string> keys = new List<string>(creations.Keys);
        foreach (string key in keys)
        {
            creations[key] = true;
        }
    }

    /// <summary>
    /// 全ての作品が有効ならtrue
    /// </summary>
    /// <returns></returns>
    public bool isAllOn()
    {
        // An empty map gives true; the loop does not stop at the first false it finds.
        bool flug = true;
        List<string> keys = new List<string>(creations.Keys);
        foreach (string key in keys)
        {
            if (creations[key] == false)
            {
                flug = false;
            }
        }

        return flug;
    }

   /// <summary>
   /// 作品情報をセーブする
   /// </summary>
    public void SaveCreation()
    {
        // Only IDs in the map are written; prefs for any other creation IDs are left as they were.
        foreach (string creationId in creations.Keys)
        {
            SyterelPlayerPrefs.SetInt("creationId"+creationId, creations[creationId]?1:0);
        }
    }

    /// <summary>
    /// 属性の読み込み
    /// </summary>
    public void LoadAttribute()
    {
		// With no saved Attribute this gives ATTRIBUTE_MAX (7), so all three attributes are shown.
		int att = SyterelPlayerPrefs.GetInt("Attribute",ATTRIBUTE_MAX);
		attributeBits = (uint)att;
	}
	
	/// <summary>
	/// 属性の保存
	/// </summary>
	public void SaveAttribute()
	{
		SyterelPlayerPrefs.SetInt("Attribute",(int)attributeBits);
	}

    /// <summary>
    /// 属性をすべて有効にする
    /// SephiCatalogFilterWindow で使用されています
    /// </summary>
    public void AttributeAll()
    {
        // Rebuilt bit by bit: i = 0, 1, 2 gives 1 | 2 | 4 = 7, the same as ATTRIBUTE_MAX.
        attributeBits = 0;
        for (int i = 0; i < ATTRIBUTE_COUNT; i++)
        {
            attributeBits |= bit << i;
        }
    }
	
	/// <summary>
    /// 指定された属性の表示を有効にする
    /// SephiCatalogFilterWindow で使用されています
	/// </summary>
    /// <param name="attr"></param>
    public void AttributeOn(int attr)
    {
        // attr is 1-based, so attr 2 sets bit 1 (value 2, ATTRIBUTE_INT); zero or a negative value
        // does nothing.
        if (attr > 0)
        {
            attributeBits |= bit << (attr-1);
        }
    }

    /// <summary>
    /// 指定された属性の表示を無効にする
    /// SephiCatalogFilterWindow で使用されています
    /// </summary>
    /// <param name="attr"></param>
    public void AttributeOff(int attr)
    {
        if (attr > 0)
        {
            // XOR flips the bit, so it clears the bit only when it is set; the window calls this
            // only after IsEnabledAttribute reports the bit as set.
            attributeBits ^= bit << (attr-1);
        }
    }

    /// <summary>
    /// 属性が表示有効であれば true を返す
    /// </summary>
    /// <param name="attr"></param>
    /// <returns></returns>
    public bool IsEnabledAttribute(int attr)
    {
        if (attr > 0)
        {
            // Example: attributeBits 5 (POW | TEC) with attr 2 tests 5 & 2 = 0, so the result is
            // false.
            if ((attributeBits & (bit << (attr - 1))) == 0)
            {
                return false;
            }
            return true;
        }
        return false;
   }
	
    /// <summary>
    /// レアリティの読み込み
    /// </summary>
    public void LoadRarity()
    {
        // With no saved Rarity this gives RARITY_MAX (63).
        int rare = SyterelPlayerPrefs.GetInt("Rarity", RARITY_MAX);
        rarityBits = (uint)rare;
    }

    /// <summary>
    /// レアリティの保存
    /// </summary>
    public void SaveRarity()
    {
        SyterelPlayerPrefs.SetInt("Rarity", (int)rarityBits);
    }

    /// <summary>
    /// レアリティをすべて有効にする
    /// SephiCatalogFilterWindow で使用されています
    /// </summary>
    public void RarityAll()
    {
        // i = 0 to 5 ORs 1, 2, 4, 8, 16 and 32, giving 63, the same as RARITY_MAX.
        rarityBits = 0;
        for (int i = 0; i < RARITY_COUNT; i++)
        {
            rarityBits |= bit << i;
        }
    }

    /// <summary>
    /// 指定されたレアリティの表示を有効にする
    /// SephiCatalogFilterWindow で使用されています
    /// </summary>
    /// <param name="rarity"></param>
    public void RarityOn(int rarity)
    {
        if (rarity > 0)
        {
            // Example: rarity 3 sets bit 2, value 4, which is RARITY_03.
            rarityBits |= bit << (rarity - 1);
        }
    }

    /// <summary>
    /// 指定されたレアリティの表示を無効にする
    /// SephiCatalogFilterWindow で使用されています
    /// </summary>
    /// <param name="rarity"></param>
    public void RarityOff(int rarity)
    {
        if (rarity > 0)
        {
            // Like AttributeOff, XOR flips the bit; the window calls this only when the stored
            // rarity is on.
            rarityBits ^= bit << (rarity - 1);
        }
    }

    /// <summary>
    /// レアリティが表示有効であれば true を返す
    /// </summary>
    /// <param name="rarity"></param>
    /// <returns></returns>
    public bool IsEnabledRarity(int rarity)
    {
        if (rarity > 0)
        {
            // Example: rarity 6 tests mask 32; with rarityBits 63 that is nonzero, so the result
            // is true.
            if ((rarityBits & (bit << (rarity - 1))) == 0)
            {
                return false;
            }
            return true;
        }
        return false;
    }
	
	void Start()
	{
	}
	
	void Update()
	{
	}

    /// <summary>
    /// 表示有効の作品名リストを返す
    /// </summary>
    /// <returns></returns>
    internal List<string> GetCreationsKey()
    {
        // A new list of the enabled IDs in the dictionary's enumeration order; it is empty when
        // nothing is enabled.
        List<string> creationsKey = new List<string>();
        List<string> keys = new List<string>(creations.Keys);
        foreach (string key in keys)
        {
            if (creations[key])
            {
                creationsKey.Add(key);
            }
        }

        return creationsKey;
    }

    /// <summary>
    /// プレイヤーの状況をセーブする
    /// </summary>
    internal void Save()
    {
        // SyterelPlayerPrefs.Save runs last so all the values set above are written together.
        SaveCreation();
        // Each of these calls only sets values; nothing is flushed until SyterelPlayerPrefs.Save
        // below.
        SaveAttribute();
        SaveRarity();

        // The bool is stored as 1 or 0, which is how Initilize reads it back.
        SyterelPlayerPrefs.SetInt("IsHasCard",this.IsHasCard ? 1 : 0);
        // Strings are written with the same true third argument that Initilize uses when it reads
        // them.
        SyterelPlayerPrefs.SetString("NameRetrieval",this.NameRetrieval,true);
        SyterelPlayerPrefs.SetString("BeforeViewId",this.BeforeViewId, true);
        SyterelPlayerPrefs.SetString("AfterViewId",this.AfterViewId,true);

        SyterelPlayerPrefs.Save();
    }
}
