/*
 * Keeps the card catalog: card definitions are cached by card id in a JSON file and grouped by
 * class id, and the user's owned, max-level, evolution, new-card and memory-stone data from API
 * responses are held beside them. Initialize must run first, since it loads the cache into
 * appCardDic and creationCardDic and Parse adds to both. Parse merges new card definitions, writes
 * the whole cache back and replaces the per-user lists. UpdateGameCardList filters the grouped
 * cards into cacheGameCardList, sorts them by view id and returns a label for the filter.
 * GetCacheCardPostData turns the cache into a map of card id to cached version.
 */
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using File = System.IO.File;
using System.Text;
using System;
using System.Collections;
using MiniJSON;
using Torteza.Resource;

public class SephiCatalogInfo
{
    /**
	* @brief API通信で取得となる。
	*/
    IDictionary appCardDic;
    /**
	* @brief カード所持情報
	*/
    IList userCardIdList;
    /**
	* @brief クラス名、名称情報
	*/
    IDictionary creationNameDic;
    /**
	* @brief レベル最大情報
	*/
    IList lvMaxCardIdList;
    /**
	* @brief 進化段数情報
	*/
    IDictionary evolutionCardIdList;
    /**
	* @brief 新カード情報
	*/
    IList newCardIdList;
    /**
	* @brief 記憶石情報
	*/
    IDictionary memoryStone;

    /**
	* @brief クラスIDのカードID情報のDictionary
	*/
    Dictionary<string, IDictionary> creationCardDic = new Dictionary<string, IDictionary>();
    /**
	* @brief クラスIDのカード情報のキャッシュ用情報
	*/
    Dictionary<string, IDictionary> creationInfoDic = new Dictionary<string, IDictionary>();
    /**
	* @brief 条件絞込みでのカード情報キャッシュ用
	*/
    List<IDictionary> cacheGameCardList = new List<IDictionary>();
    
    /**
     * @brief コンストラクタ
     */
    public SephiCatalogInfo()
    {

    }
    /**
	* @brief コントローラから呼出。図鑑情報の初期化
	*/
    public void Initialize()
    {
        // Loads the cache file and rebuilds creationCardDic; Parse and GetCacheCardPostData both
        // read appCardDic, which is set here.
        LoadCacheGameCardList();
    }
    /**
	* @brief API取得情報から、情報更新・保持する。
	*/
    public void Parse(IDictionary dic)
    {
        // Each section of the response is optional. A missing key leaves the earlier value in
        // place, so a partial response only updates what it carries. The class summaries are
        // built again from the new data.
        creationInfoDic.Clear();
        if (dic.Contains("gameCardList"))
        {
            IDictionary gameCardListDic = dic["gameCardList"] as IDictionary;
            if (gameCardListDic != null)
            {
                foreach (string key in gameCardListDic.Keys)
                {
                    IDictionary gameCardInfo = gameCardListDic[key] as IDictionary;
                    if (gameCardInfo != null)
                    {
                        // With true, the card also goes into appCardDic, replacing any entry with
                        // the same id, so the saved cache keeps earlier cards and adds or updates
                        // the received ones.
                        UpdateBaseGameCardInfo(key, gameCardInfo, true);
                    }
                }
                // The file is written only when the response carried a card list, and it holds
                // every card in appCardDic, not only those just received.
                SaveCacheGameCardList();
            }
        }
        if (dic.Contains("gameCreationList"))
        {
            // If the key is present but its value is not a dictionary, the cast stores null and
            // clears the earlier value; the list sections below behave the same way.
            creationNameDic = dic["gameCreationList"] as IDictionary;
        }
        if (dic.Contains("userCardIdList"))
        {
            userCardIdList = dic["userCardIdList"] as IList;
        }
        if (dic.Contains("lvMaxCardIdList"))
        {
            lvMaxCardIdList = dic["lvMaxCardIdList"] as IList;
        }
        if (dic.Contains("evolutionCardIdList"))
        {
            evolutionCardIdList = dic["evolutionCardIdList"] as IDictionary;
        }
        if (dic.Contains("newCardIdList"))
        {
            newCardIdList = dic["newCardIdList"] as IList;
        }
        if (dic.Contains("memoryStone"))
        {
            memoryStone = dic["memoryStone"] as IDictionary;
        }
    }
    /**
	* @brief クラス名、名称情報の取得
	* @return Dictionary クラス名、名称情報
	*/
    public IDictionary GetCreationNameDictionary() {
        return creationNameDic;
    }

    /**
	* @brief クラス情報の取得
	* @param creationId クラスID
	* @return Dictionary クラス情報
	*/
    public IDictionary GetCreationInfo(string creationId)
    {
        // The summary for a class is built once and then reused until the next Parse.
        if (creationInfoDic.ContainsKey(creationId))
        {
            return creationInfoDic[creationId];
        }

        // The class id must have cached cards and a name; for an unknown class these lookups
        // throw.
        IDictionary cardDic = creationCardDic[creationId];
        string name = creationNameDic[creationId].ToString();
        int cardMax = cardDic.Count;

        Dictionary<string, object> dictionary = new Dictionary<string, object>();
        dictionary.Add("cre", creationId);
        dictionary.Add("creationName", name);
        dictionary.Add("cardMax", cardMax);
        int findCount = 0;
        // Counts owned ids that are keys of this class's card map, so userCardIdList must already
        // be set by Parse. Example: class cards 101, 102, 103 and owned ids 102, 103, 205 give
        // findCount 2 and cardMax 3.
        foreach (string cardId in userCardIdList)
        {
            if (cardDic.Contains(cardId))
            {
                findCount++;
            }
        }
        dictionary.Add("findCount", findCount);

        creationInfoDic.Add(creationId, dictionary);

        return dictionary;
    }

    /**
	* @brief 見つけたカウント数の取得
	* @param creationStr クラスID
	* @return int 見つけたカウント数
	*/
    public int GetFindCardCount(string creationStr = null)
    {
        int findCount = 0;
        // With no class id, the result is the length of the owned list, or 0 while no list has
        // arrived; with a class id, each card of that class whose cid is in the owned list is
        // counted.
        if (String.IsNullOrEmpty(creationStr))
        {
            if (userCardIdList != null)
            {
                findCount = userCardIdList.Count;
            }
        }
        else
        {
            // An unknown class id throws here, as in GetCreationInfo.
            IDictionary cardDic = creationCardDic[creationStr];
            foreach (IDictionary gameCardInfo in cardDic.Values)
            {
                string chaId = gameCardInfo["cid"].ToString();
                // chaIdが存在するかチェック
                if (userCardIdList.Contains(chaId))
                {
                    findCount++; //所持しているカードならカウントアップ
                }
            }
        }
        return findCount;
    }
    
    /**
	* @brief 絞込み結果用のリスト情報更新
	* @param filterInfo 絞込み条件情報
	*/
    public string UpdateGameCardList(SephiCatalogFilterInfo filterInfo) 
    {
        // The list is cleared in place, so a reference taken earlier from GetCacheGameCardList
        // shows the new result.
        cacheGameCardList.Clear();
        foreach(KeyValuePair<string, bool> creation in filterInfo.creations) 
        {
            // Only classes marked true that also have cached cards are read; other keys are
            // ignored.
            if(creation.Value && creationCardDic.ContainsKey(creation.Key)) 
            {
                IDictionary cardDic = creationCardDic[creation.Key];
                foreach(object key in cardDic.Keys) {
                    string chaId = key.ToString();
                    IDictionary gameCardInfo = cardDic[chaId] as IDictionary;
                    int rarity = int.Parse(gameCardInfo["rar"].ToString());
                    int attribute = int.Parse(gameCardInfo["ele"].ToString());
                    string cid = gameCardInfo["cid"].ToString();
                    string name = gameCardInfo["nam"].ToString();
                    string[] vid = gameCardInfo["vid"].ToString().Split(new char[]{'-'});
                    // A rarity or attribute of 0 skips that test, so such cards pass any rarity or
                    // attribute setting.
                    if(rarity > 0 && !filterInfo.IsEnabledRarity(rarity)) continue; //設定レアリティではない
                    if(attribute > 0 && !filterInfo.IsEnabledAttribute(attribute)) continue; //設定属性ではない
                    // HasCard is false while no owned list has arrived, so the owned-only setting
                    // then drops every card that has a cid.
                    if(!String.IsNullOrEmpty(cid) && filterInfo.IsHasCard && !HasCard(cid)) continue; // カード未所持
                    if(!String.IsNullOrEmpty(filterInfo.NameRetrieval) && !name.Contains(filterInfo.NameRetrieval)) continue; // 名前で引っかからない
                    // vid has the form "before-after", and each part is matched as a substring, so
                    // a search for "12" also matches "112". The after test reads vid[1], so it
                    // needs a hyphen in vid.
                    if(!String.IsNullOrEmpty(filterInfo.BeforeViewId) && !vid[0].Contains(filterInfo.BeforeViewId)) continue; // 進化前
                    if(!String.IsNullOrEmpty(filterInfo.AfterViewId) && !vid[1].Contains(filterInfo.AfterViewId)) continue; // 進化後
                    if(filterInfo.IsNewCardFilter && !IsNewCard(cid)) continue;

                    cacheGameCardList.Add(gameCardInfo);
                }
            }
        }
        // Sorting happens after filtering, so the list is in view-id order whatever order the
        // classes and cards were read in.
        cacheGameCardList.Sort(Compare);
        // フィルター文字列作成
        return GetFilterString(filterInfo);
    }

    int Compare(IDictionary x, IDictionary y) 
    {
        string[] xId = x["vid"].ToString().Split(new char[]{'-'});
        string[] yId = y["vid"].ToString().Split(new char[]{'-'});
        // Orders by the number before the hyphen, then by the number after it, both numerically:
        // "3-10" against "3-2" gives 10 - 2 = 8, so "3-2" sorts first, unlike a string comparison.
        if(int.Parse(xId[0]) == int.Parse(yId[0])) 
        {
            return int.Parse(xId[1]) - int.Parse(yId[1]);
        } else {
            return int.Parse(xId[0])-int.Parse(yId[0]);
        }
    }

    /**
	* @brief 絞込み結果用のリスト情報を返す
	* @param参照渡しになる。
	* @return 絞込み結果用のリスト情報
	*/
    public List<IDictionary> GetCacheGameCardList()
    {
        // Returns the live list, not a copy; the next UpdateGameCardList clears and refills it.
        return cacheGameCardList;
    }

    /**
	* @brief カード情報を所持しているか
	* @param cardId カードID
	* @return bool 所持の有無
	*/
    public bool HasCard(string cardId) 
    {
        if(userCardIdList != null) {
            return userCardIdList.Contains(cardId);
        }
        return false;
    }
    
    /**
	* @brief カードレベルが最大か
	* @param cardId カードID
	* @param bool カードレベルの最大の有無
	*/
    public bool IsLvMax(string cardId) 
    {
        if(lvMaxCardIdList != null)
        {
            return lvMaxCardIdList.Contains(cardId);
        }
        return false;   
    }

    /**
	* @brief カード進化が最大か
	* @param cardId カードID
	* @param int 最大進化数
	* @param bool カード進化段数の最大の有無
	*/
    public bool IsEvolutionMax(string cardId, int max) 
    {
        if(evolutionCardIdList != null && evolutionCardIdList.Contains(cardId))
        {
            long evolutionSteps;
            // The stored step count must equal max exactly; a card with no entry or a non-numeric
            // value gives false.
            if(Int64.TryParse(evolutionCardIdList[cardId].ToString(), out evolutionSteps))
            {
                return evolutionSteps == max;
            }
        }
        return false;   
    }
    
    /**
	* @brief カードが持っている進化数
	* @param cardId カードID
	* @return int 進化段数
	*/
    public int GetEvolutionNum(string cardId) 
    {
        if(evolutionCardIdList != null && evolutionCardIdList.Contains(cardId))
        {
            int evolutionSteps;
            // Returns 0 both when the card has no entry and when its value does not parse as an
            // int.
            if(Int32.TryParse(evolutionCardIdList[cardId].ToString(), out evolutionSteps))
            {
                return evolutionSteps;
            }
        }
        return 0;   
    }
    
    /**
	* @brief 最新のカードか
	* @param cardId カードID
	*/
    bool IsNewCard(string cardId)
    {
        if (newCardIdList != null)
        {
            // Contains compares boxed values, so only long elements of newCardIdList can match;
            // the string id is parsed to long for that, and a non-numeric id throws
            // FormatException here.
            return newCardIdList.Contains(long.Parse(cardId));
        }
        return false;
    }
    
    /**
	* @brief キャッシュファイルのパス取得
	*/
    string GetCacheFilePath() 
    {
        string cachePath = ResourceManager.GetCachePath();
        cachePath += "catalog.json";
        return cachePath;
    }
    /**
	* @brief キャッシュファイルを保存
	*/
    public void SaveCacheGameCardList() 
    {
        // 一度文字列に変換
        StringBuilder builder = new StringBuilder();
        if (appCardDic != null) {
            // The JSON is built by hand. Text values are written as escaped JSON strings, but "rar"
            // and "ele" are written unquoted, so an empty value produces a file that does not
            // parse. LoadCacheGameCardList then falls back to an empty catalog.
            builder.Append("{\n");
            // i only decides whether a comma goes before the entry.
            int i = 0;
            foreach (string cha in appCardDic.Keys)
            {
                string cardId = cha;
                IDictionary gameCardInfo = appCardDic[cha] as IDictionary;
                int ver = 0;
                if(gameCardInfo.Contains("ver")) {
                    // ver defaults to 0 when absent; a present but non-numeric value throws
                    // FormatException.
                    ver = int.Parse(gameCardInfo["ver"].ToString()); //保持しているキャッシュのバージョン
                }
                string cre      = GetValueString(gameCardInfo, "cre", string.Empty); 
                string chr      = GetValueString(gameCardInfo, "chr", string.Empty); 
                string rar      = GetValueString(gameCardInfo, "rar", string.Empty);
                string ele      = GetValueString(gameCardInfo, "ele", string.Empty);
                string vid      = GetValueString(gameCardInfo, "vid", string.Empty);
                string nam      = GetValueString(gameCardInfo, "nam", string.Empty);
                string lmt      = GetValueString(gameCardInfo, "lmt", string.Empty);
                string mev      = GetValueString(gameCardInfo, "mev", string.Empty);

                if(i > 0) builder.Append(",\n");
                builder.Append("\"");builder.Append(cardId);builder.Append("\"");
                builder.Append(":{");
                builder.Append("\"ver\":");builder.Append(ver);builder.Append(",");
                // cid is always written as the map key, whatever cid the card itself carried.
                builder.Append("\"cid\":\"");builder.Append(cardId);builder.Append("\",");
                builder.Append("\"cre\":");builder.Append(Json.Serialize(cre));builder.Append(",");
                builder.Append("\"chr\":");builder.Append(Json.Serialize(chr));builder.Append(",");
                builder.Append("\"rar\":");builder.Append(rar);builder.Append(",");
                builder.Append("\"ele\":");builder.Append(ele);builder.Append(",");
                builder.Append("\"vid\":");builder.Append(Json.Serialize(vid));builder.Append(",");
                builder.Append("\"nam\":");builder.Append(Json.Serialize(nam));builder.Append(",");
                builder.Append("\"lmt\":");builder.Append(Json.Serialize(lmt));builder.Append(",");
                builder.Append("\"mev\":");builder.Append(Json.Serialize(mev));builder.Append("}");
                i++;
            }
            builder.Append("\n}");
        }
        string json = builder.ToString();

        string cachePath = GetCacheFilePath();
        // The old file is deleted before writing, and write errors are swallowed, so a failed
        // write leaves no cache and the next LoadCacheGameCardList starts from an empty catalog.
        if (File.Exists(cachePath))
        {
            File.Delete(cachePath);
        }
        try
        {
            //FileStream
            FileStream fileStream = File.Create(cachePath);
            //StreamWriterのインスタンス化
            StreamWriter streamWriter = new StreamWriter(fileStream);
            //StreamWriterに文字列を出力
            streamWriter.Write(json);
            //作成StreamWriterをクローズ
            streamWriter.Close();
            //作成FileStreamをクローズ
            fileStream.Close();
        }
        catch (System.Exception)
        {
        }
    }
    /**
	* @brief キャッシュファイルを読み込む
	*/
    public void LoadCacheGameCardList()
    {
        // creationCardDic is rebuilt from nothing; appCardDic becomes whatever the file holds, or
        // an empty map when the file is missing or its top level is not a JSON object.
        creationCardDic.Clear();
        string cachePath = GetCacheFilePath();
        if (File.Exists(cachePath))
        {
            string jsonText = File.ReadAllText(cachePath, System.Text.Encoding.UTF8);
            object jsonObj = Json.Deserialize(jsonText);
            IDictionary dic = jsonObj as IDictionary;
            if (dic != null)
            {
                appCardDic = dic;
            }
            else
            {
                appCardDic = new Dictionary<object, object>();
            }
        }
        else
        {
            appCardDic = new Dictionary<object, object>();
        }

        foreach (string key in appCardDic.Keys)
        {
            IDictionary gameCardInfo = appCardDic[key] as IDictionary;
            if (gameCardInfo != null)
            {
                // False, since these cards come from appCardDic itself and only need grouping by
                // class.
                UpdateBaseGameCardInfo(key, gameCardInfo, false);
            }
        }
    }
    /**
	* @brief カードIDのゲームカード情報更新
	* @param cardId カードID
	* @param cardInfo ゲームカード情報
	* @param withAddInfo ゲームカード情報リストへの追加の有無
	*/
    void UpdateBaseGameCardInfo(string cardId, IDictionary cardInfo, bool withAddInfo)
    {
        // Every card needs a "cre" value; a card without one fails here.
        string cre = cardInfo["cre"].ToString();
        if (creationCardDic.ContainsKey(cre))
        {
            IDictionary cardDic = creationCardDic[cre];
            // Remove then Add replaces an existing entry, since Add throws on a duplicate key;
            // each class map is keyed by card id.
            cardDic.Remove(cardId);
            cardDic.Add(cardId, cardInfo);
        }
        else
        {
            IDictionary cardDic = new Dictionary<string, IDictionary>();
            cardDic.Add(cardId, cardInfo);
            creationCardDic.Add(cre, cardDic);
        }
        if (withAddInfo)
        {
            if (appCardDic.Contains(cardId))
            {
                appCardDic.Remove(cardId);
            }
            appCardDic.Add(cardId, cardInfo);
        }
    }

    /**
	* @brief キャッシュファイルのバージョン取得
	* @return string キャッシュのJSON
	*/
    public string GetCacheCardPostData()
    {

        IDictionary keyValues = new Dictionary<object, object>();
        // Builds a map such as {"101":3,"102":0} from every cached card; ver is 0 when missing or
        // not an int. appCardDic must already be loaded by Initialize.
        foreach (string key in appCardDic.Keys)
        {
            IDictionary gameCardInfo = appCardDic[key] as IDictionary;
            if (gameCardInfo != null)
            {
                int ver = GetValueInt(gameCardInfo, "ver", 0); 
                keyValues.Add(key, ver);
            }
        }
        return Json.Serialize(keyValues);
    }
    string GetValueString(IDictionary dic, string key, string defValue)
    {
        if (dic.Contains(key))
        {
            return dic[key].ToString();
        }
        return defValue;
    }
    int GetValueInt(IDictionary dic, string key, int defValue)
    {
        if (dic.Contains(key))
        {
            string valueStr = dic[key].ToString();
            int valueInt = 0;
            if (int.TryParse(valueStr, out valueInt)) {
                return valueInt;
            }
        }
        return defValue;
    }

    string GetFilterString(SephiCatalogFilterInfo filterInfo)
    {
        string view = string.Empty;
        List<string> creationKeys = filterInfo.GetCreationsKey();
        // When the selection count equals the number of class names the label is "全て"; more than
        // two gives the first name plus "/..."; one or two give only the first name; none leaves
        // the label empty.
        if (creationKeys.Count == creationNameDic.Count)
        {
            view = "全て";
        }
        else if (creationKeys.Count > 2)
        {
            view = creationNameDic[creationKeys[0]].ToString() + "/...";
        }
        else if (creationKeys.Count > 0)
        {
            view = creationNameDic[creationKeys[0]].ToString();
        }
        if (!String.IsNullOrEmpty(filterInfo.NameRetrieval))
        {
            view += "/" + "名前検索";
        }
        if(!String.IsNullOrEmpty(filterInfo.BeforeViewId) || !String.IsNullOrEmpty(filterInfo.AfterViewId)) 
        {
            view += "/" + "名鑑番号検索";
        }
        if (filterInfo.IsNewCardFilter)
        {
            // Needs newCardIdList from Parse whenever the new-card filter is on.
            view += "/" + "最新" + newCardIdList.Count + "件";
        }
        // Each set bit adds one tag in fixed order; for example attributeBits 5 and rarityBits 36
        // add "/力/技/R/SSR".
        if ((filterInfo.attributeBits & 1u) != 0u) { view += "/" + "力"; }
        if ((filterInfo.attributeBits & 2u) != 0u) { view += "/" + "知"; }
        if ((filterInfo.attributeBits & 4u) != 0u) { view += "/" + "技"; }
        if ((filterInfo.rarityBits & 1u) != 0u) { view += "/" + "N"; }
        if ((filterInfo.rarityBits & 2u) != 0u) { view += "/" + "N+"; }
        if ((filterInfo.rarityBits & 4u) != 0u) { view += "/" + "R"; }
        if ((filterInfo.rarityBits & 8u) != 0u) { view += "/" + "R+"; }
        if ((filterInfo.rarityBits & 16u) != 0u) { view += "/" + "SR"; }
        if ((filterInfo.rarityBits & 32u) != 0u) { view += "/" + "SSR"; }
        return view;
    }

    /**
	* @brief カード数取得
	* @param filterInfo 条件絞込みの場合、いるが未使用
	* @return string カード数
	*/
    public string getCardMax(SephiCatalogFilterInfo filterInfo = null)
    {
        string cardMax = String.Empty;
        if(filterInfo == null) {
            // Only the unfiltered total is computed, as the count of cached cards; with a filter
            // the result is an empty string.
            cardMax = appCardDic.Count.ToString();
        } else {
            cardMax = String.Empty;
        }
        return cardMax;
    }

    /// <summary>
    /// 所得カード数
    /// </summary>
    /// <returns>所得カード数</returns>
    public int GetUserCardIdListCount() 
    {
        // Throws if no owned list has arrived yet, unlike GetFindCardCount, which returns 0 then.
        return userCardIdList.Count;
    }

    /// <summary>
    /// NEWのカード数
    /// </summary>
    /// <returns>NEWのカード数</returns>
    internal int GetnewCardListCount()
    {
        return newCardIdList.Count;
    }

    /// <summary>
    /// 記憶石情報の取得
    /// </summary>
    /// <returns>記憶石情報</returns>
    internal IDictionary GetmemoryStone()
    {
        return memoryStone;
    }
}
