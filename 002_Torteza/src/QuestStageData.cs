/*
 * Holds one quest stage built from an API response: the result part (navigation flags, next URLs,
 * background number) and the execute part (quest name, area, max HP and EXP, and the scripted
 * steps). Parse fills both parts, then derives the starting progress, HP and EXP from step "1".
 * LoadResources then starts one image loader per distinct path, shared by every step that needs it
 * through loaderTable. The caller polls IsDoneResources and IsErrorResources, steps hand out
 * textures from their loaders, and Dispose releases every loader. Which image paths are chosen
 * depends on apiId, eventType, questAreaId and bgNo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;
using UnityEngine;
using Torteza;

public class QuestStageData
{
    //--------------
    // nested class
    //--------------
    public class Step
    {
        // public
        public int characterId;
        public int characterSituationId;
        public string characterName;
        public int characterType;
        public string characterWord;
        public string characterImage;
        public int afterProgress;
        public int addProgress;
        public int afterExp;
        public int addExp;
        public int afterHp;
        public int expendHp;
        /// <summary>
        /// These defaults equal the fallbacks Parse passes, so a Step filled by hand starts like
        /// one parsed from an empty dictionary.
        /// </summary>
        public Step()
        {
            characterId = 1;
            characterSituationId = 1;
            characterName = string.Empty;
            characterType = 1;
            characterWord = string.Empty;
            characterImage = string.Empty;
            afterProgress = 0;
            addProgress = 0;
            afterExp = 0;
            addExp = 0;
            afterHp = 0;
            expendHp = 0;
            isAction = 0;
        }
        /// <summary>
        /// Set by LoadResources and read only through the Get*Image methods; several steps can hold
        /// the same loader instance.
        /// </summary>
        public SephiNativeImageLoader bgImgLoader { private get; set; }
        public SephiNativeImageLoader charaImgLoader { private get; set; }
        public SephiNativeImageLoader nameWindowImgLoader { private get; set; }
        public SephiNativeImageLoader msgWindowImgLoader { private get; set; }
        public int isAction;
        /// <summary>
        /// Each call passes the constructor's value for that field as its third argument.
        /// </summary>
        public void Parse(IDictionary dic)
        {
            characterId = JsonAccessor.TryGetValueJ(dic, "characterId", 1);
            characterSituationId = JsonAccessor.TryGetValueJ(dic, "characterSituationId", 1);
            characterName = JsonAccessor.TryGetValueJ(dic, "characterName", string.Empty);
            characterType = JsonAccessor.TryGetValueJ(dic, "characterType", 1);
            characterWord = JsonAccessor.TryGetValueJ(dic, "characterWord", string.Empty);
            characterImage = JsonAccessor.TryGetValueJ(dic, "characterImage", string.Empty);
            afterProgress = JsonAccessor.TryGetValueJ(dic, "afterProgress", 0);
            addProgress = JsonAccessor.TryGetValueJ(dic, "addProgress", 0);
            afterExp = JsonAccessor.TryGetValueJ(dic, "afterExp", 0);
            addExp = JsonAccessor.TryGetValueJ(dic, "addExp", 0);
            afterHp = JsonAccessor.TryGetValueJ(dic, "afterHp", 0);
            expendHp = JsonAccessor.TryGetValueJ(dic, "expendHp", 0);
            isAction = JsonAccessor.TryGetValueJ(dic, "isAction", 0);
        }

        /// <summary>
        /// An explicit characterImage wins, with one leading slash stripped ("/a/b.png" becomes
        /// "a/b.png"). Otherwise type 3 uses only the situation id, and other types use both ids,
        /// e.g. id 4 and situation 2 give ".../character4_2.png".
        /// </summary>
        public string GetCharacterImagePath()
        {
            if (!string.IsNullOrEmpty(characterImage))
            {
                string str = characterImage;
                if (characterImage.StartsWith("/"))
                {
                    str = characterImage.Substring(1);
                }
                return str;
            }
            if (characterType == 3)
            {
                return string.Format("quest/area_progress_full_screen/character/ared1_{0}.png", characterSituationId);
            }
            return string.Format("quest/area_progress_full_screen/character/character{0}_{1}.png", characterId, characterSituationId);
        }

        public Texture2D GetCharacterImage()
        {
            // Null only until LoadResources assigns a loader; the loader's texture is returned as
            // is, so read it after IsDoneResources reports completion.
            if (charaImgLoader != null)
            {
                return charaImgLoader.texture;
            }
            else
            {
                return null;
            }
        }

        public Texture2D GetBackgroundImage()
        {
            if (bgImgLoader != null)
            {
                return bgImgLoader.texture;
            }
            else
            {
                return null;
            }
        }

        public Texture2D GetNameWindowImage()
        {
            if (nameWindowImgLoader != null)
            {
                return nameWindowImgLoader.texture;
            }
            else
            {
                return null;
            }
        }

        public Texture2D GetMessageWindowImage()
        {
            if (msgWindowImgLoader != null)
            {
                return msgWindowImgLoader.texture;
            }
            else
            {
                return null;
            }
        }
    }


    //----------
    // instance
    //----------
    private static List<string> urlKeyList;
    /// <summary>
    /// Chooses which path scheme the Get*ImagePath methods use.
    /// </summary>
    public Web.ApiUrl.API_ID apiId;
    public int questId;
    public int questNo;
    public int questAreaId;
    public string questName = string.Empty;
    /// <summary>
    /// startProgress, startHp and startExp are derived in Parse from step "1".
    /// </summary>
    public int startProgress;
    public int startHp;
    public int myselfMaxHp;
    public int startExp;
    public int myselfMaxExp;
    // リザルトAPIの情報
    public int eventType = 1;
    public Dictionary<string, bool> nextUrlFlags = new Dictionary<string, bool>();
    public Dictionary<string, string> nextUrlTable = new Dictionary<string, string>();
    /// <summary>
    /// -1 means no background number; only the mission event path reads it.
    /// </summary>
    public int bgNo = -1;
    private IDictionary questResultData;
    // 実行APIの結果
    public Dictionary<string, Step> stepTable = new Dictionary<string, Step>();
    /// <summary>
    /// Keyed by path so an image used by several steps is loaded once; this object disposes the
    /// loaders.
    /// </summary>
    public Dictionary<string, SephiNativeImageLoader> loaderTable = new Dictionary<string, SephiNativeImageLoader>();
    private IDictionary executeData;

    static QuestStageData()
    {
        var keyList = new List<string>();
        keyList.Add("isGetItem");
        keyList.Add("isNewTreasureComplete");
        keyList.Add("isLevelUp");
        keyList.Add("isQuestClear");
        keyList.Add("isBeforeBossStory");
        keyList.Add("isRaidBossEncounter");
        keyList.Add("isTop");
        keyList.Add("isExecute");
        urlKeyList = keyList;
    }

    public QuestStageData()
    {
    }

    /// <summary>
    /// Steps keep their loader references after this, so their Get*Image methods should not be used
    /// afterwards.
    /// </summary>
    public void Dispose()
    {
        foreach (var loader in loaderTable)
        {
            loader.Value.Dispose();
        }
        loaderTable.Clear();
    }

    /// <summary>
    /// The execute part must be parsed before the final block, since it fills stepTable and
    /// myselfMaxHp. If steps exist but none is keyed "1", the lookup throws. stepTable is never
    /// cleared, so parsing a second execute result into the same instance throws on the repeated
    /// keys.
    /// </summary>
    public void Parse(Web.ApiUrl.API_ID apiId, IDictionary data)
    {
        this.apiId = apiId;

        //
        // リザルトAPIの結果
        //

        if (data.Contains("eventType"))
            eventType = JsonAccessor.TryGetValueJ(data, "eventType", 1);

        if (data.Contains("questResult"))
            ParseResult(data["questResult"] as IDictionary);
        // 実行API APIの結果
        if (data.Contains("executeResult"))
            ParseExecute(data["executeResult"] as IDictionary);

        // 情報の確定
        if (stepTable.Count > 0)
        {
            var step1 = stepTable["1"];
            // Progress and EXP are clamped from below and HP only from above: afterProgress -2
            // gives 0, and afterHp 35 with max 30 gives 30.
            startProgress = Mathf.Max(0, step1.afterProgress);
            startHp = Mathf.Min(myselfMaxHp, step1.afterHp);
            startExp = Mathf.Max(0, step1.afterExp);
        }
    }

    /// <summary>
    /// Ignores data. It sets an area from 1 to 49 (the integer Random.Range excludes its maximum),
    /// max HP 30 and max EXP 1000, then adds steps "1" to "4" whose HP falls by 3 and whose
    /// progress rises by 5 each time. The start values stay unset because Parse's final block does
    /// not run here.
    /// </summary>
    public void ParseDummy(IDictionary data)
    {
        questAreaId = UnityEngine.Random.Range(1, 50);
        myselfMaxHp = 30;
        myselfMaxExp = 1000;


        var s1 = new Step();
        	s1.characterId = UnityEngine.Random.Range(1, 20);
        	s1.characterSituationId = 1;
        	s1.characterType = 2;
        	s1.characterWord = "step1";
        	s1.characterName = "name1";
        	s1.afterHp = 27;
        	s1.expendHp = 3;
        	s1.afterProgress = 5;
        stepTable.Add("1", s1);

        var s2 = new Step();
        	s2.characterId =  UnityEngine.Random.Range(1, 20);
        	s2.characterSituationId = 1;
        	s2.characterType = 2;
        	s2.characterWord = "step2";
        	s2.characterName = "name2";
        	s2.afterHp = 24;
        	s2.expendHp = 3;
        	s2.afterProgress = 10;
        stepTable.Add("2", s2);

        var s3 = new Step();
        	s3.characterId = 3;
        	// characterSituationId is not assigned for this step, so it keeps the constructor's 1.
        	s3.characterId = UnityEngine.Random.Range(1, 20);
        	s3.characterType = 1;
        	s3.characterWord = "step3";
        	s3.characterName = "name3";
        	s3.afterHp = 21;
        	s3.expendHp = 3;
        	s3.afterProgress = 15;
        stepTable.Add("3", s3);

        var s4 = new Step();
        	s4.characterId =  UnityEngine.Random.Range(1, 20);
        	s4.characterSituationId = 1;
        	s4.characterType = 2;
        	s4.characterWord = "step4";
        	s4.characterName = "name1";
        	s4.afterHp = 18;
        	s4.expendHp = 3;
        	s4.afterProgress = 20;
        stepTable.Add("4", s4);
    }

    private void ParseResult(IDictionary resultDic)
    {
        if (resultDic == null)
            return;

        //
        // リザルト画面遷移情報
        //
        nextUrlFlags.Clear();
        // Flags missing from the response stay absent rather than false; CanExecute treats absence
        // as false.
        foreach (string url in urlKeyList)
        {
            if (resultDic.Contains(url))
            {
                nextUrlFlags[url] = JsonAccessor.TryGetValueJ(resultDic, url, false);
            }
        }
        nextUrlTable.Clear();
        if (resultDic.Contains("nextUrl"))
        {
            var resultData = resultDic["nextUrl"] as IDictionary;
            if (resultData != null)
            {
                // Every entry is copied, and a non-string value falls back to an empty string.
                foreach (string key in resultData.Keys)
                {
                    nextUrlTable[key] = JsonAccessor.TryGetValueJ(resultData, key, string.Empty);
                }
            }
        }
        bgNo = JsonAccessor.TryGetValueJ(resultDic, "bgNo", -1);
        // The whole dictionary is kept so GetResultDataString can serialize it again.
        questResultData = resultDic;
    }

    private void ParseExecute(IDictionary executeDic)
    {
        if (executeDic == null)
            return;

        if (executeDic != null)
        {
            questName = JsonAccessor.TryGetValueJ(executeDic, "questName", string.Empty);
            questAreaId = JsonAccessor.TryGetValueJ(executeDic, "questAreaId", 1);
            myselfMaxHp = JsonAccessor.TryGetValueJ(executeDic, "maxHp", 0);
            myselfMaxExp = JsonAccessor.TryGetValueJ(executeDic, "maxExp", 0);

            // The execute result must contain a "quest" object; otherwise questTable is null and
            // the loop throws.
            var questTable = executeDic["quest"] as IDictionary;
            foreach (string key in questTable.Keys)
            {
                var step = new Step();
                step.Parse(questTable[key] as IDictionary);
                stepTable.Add(key, step);
            }
        }

        executeData = executeDic;
    }

    public bool CanExecute()
    {
        if (nextUrlFlags.ContainsKey("isExecute"))
        {
            return nextUrlFlags["isExecute"];
        }
        return false;
    }

    /// <summary>
    /// Call after Parse, because the paths read apiId, eventType and questAreaId. The first three
    /// paths are the same for every step, so they load once; only character paths differ. For
    /// example, three steps with characters 2, 2 and 5 create five loaders: background, name
    /// window, message window and two character images.
    /// </summary>
    public void LoadResources()
    {
        foreach (var v in stepTable)
        {
            var step = v.Value;

            // 背景画像
            {
                var path = GetBackgroundImagePath();
                if (!loaderTable.ContainsKey(path))
                {
                    loaderTable.Add(path, SephiNguiImageManager.Load(path, TextureFormat.ARGB4444));
                }
                step.bgImgLoader = loaderTable[path];
            }
            // 名前ウィンドウ画像
            {
                var path = GetNameWindowImagePath();
                if (!loaderTable.ContainsKey(path))
                {
                    loaderTable.Add(path, SephiNguiImageManager.Load(path, TextureFormat.ARGB4444));
                }
                step.nameWindowImgLoader = loaderTable[path];
            }
            // メッセージウィンドウ画像
            {
                var path = GetMessageWindowImagePath();
                if (!loaderTable.ContainsKey(path))
                {
                    loaderTable.Add(path, SephiNguiImageManager.Load(path, TextureFormat.ARGB4444));
                }
                step.msgWindowImgLoader = loaderTable[path];
            }
            // キャラクター画像
            {
                var path = step.GetCharacterImagePath();
                if (!loaderTable.ContainsKey(path))
                {
                    loaderTable.Add(path, SephiNguiImageManager.Load(path, TextureFormat.ARGB4444));
                }
                step.charaImgLoader = loaderTable[path];
            }
        }
    }

    /// <summary>
    /// Also true when no loaders exist, for example before LoadResources.
    /// </summary>
    public bool IsDoneResources()
    {
        foreach (var loader in loaderTable)
        {
            if (loader.Value.IsDone == false)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// One failed loader is enough, whether or not the others have finished.
    /// </summary>
    public bool IsErrorResources()
    {
        foreach (var loader in loaderTable)
        {
            if (loader.Value.IsError)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Returns the value of the first entry enumerated, or "mypage" when no nextUrl entries were
    /// parsed.
    /// </summary>
    public string GetNextUrl()
    {
        foreach (string url in nextUrlTable.Keys)
        {
            return nextUrlTable[url];
        }
        return "mypage";
    }

    /// <summary>
    /// Event areas wrap into a fixed range: for a raid boss dungeon, area 23 gives (22 % 10) + 1 =
    /// 3 and the file "quest_ev_stage_03.jpg". A dungeon event wraps every 15 areas, so area 16
    /// gives 01. A mission uses bgNo when it is set. The default pads the area to two digits, so
    /// area 7 gives "stage_07.jpg".
    /// </summary>
    public string GetBackgroundImagePath()
    {
        string path = string.Empty;

        switch (apiId)
        {
            case Web.ApiUrl.API_ID.EVENT_RAID_BOSS_DUNGEON_EXECUTE:
                path = string.Format("event/raid_boss_{0}/quest_ev_stage_{1:D2}.jpg", eventType, (questAreaId - 1) % 10 + 1);
                break;
            case Web.ApiUrl.API_ID.EVENT_DUNGEON_EXECUTE:
                path = string.Format("event/dungeon_{0}/quest_ev_stage_{1:D2}.jpg", eventType, (questAreaId - 1) % 15 + 1);
                break;
            case Web.ApiUrl.API_ID.EVENT_MISSION_EXECUTE:
            	if(bgNo != -1){
	                path = string.Format("event/mission_{0}/quest_ev_stage_{1:D2}.jpg", eventType, bgNo);
            	}else{
	                path = string.Format("event/mission_{0}/quest_ev_stage_{1:D2}.jpg", eventType, (questAreaId - 1) % 10 + 1);
            	}
                break;
            default:
                path = string.Format("quest/area_progress_full_screen/bg/stage_{0:D2}.jpg", questAreaId);
                break;
        }
        return path;
    }

    /// <summary>
    /// Every step shares the same background loader, so the first step enumerated is enough;
    /// returns null when there are no steps.
    /// </summary>
    public Texture GetBackgroundImage()
    {
        if (stepTable.Count > 0)
        {
            foreach (var key in stepTable.Keys)
            {
                return stepTable[key].GetBackgroundImage();
            }
        }
        return null;
    }

    /// <summary>
    /// Event names depend only on eventType, while the default path pads questAreaId to two digits.
    /// </summary>
    public string GetNameWindowImagePath()
    {
        string path = string.Empty;

        switch (apiId)
        {
            case Web.ApiUrl.API_ID.EVENT_RAID_BOSS_DUNGEON_EXECUTE:
                path = string.Format("event/raid_boss_{0}/name_stage_event.png", eventType);
                break;
            case Web.ApiUrl.API_ID.EVENT_DUNGEON_EXECUTE:
                path = string.Format("event/dungeon_{0}/name_stage_event.png", eventType);
                break;
            case Web.ApiUrl.API_ID.EVENT_MISSION_EXECUTE:
                path = string.Format("event/mission_{0}/name_stage_event.png",  eventType);
                break;
            default:
                path = string.Format("quest/area_progress_full_screen/name_window/name_stage_{0:D2}.png", questAreaId);
                break;
        }
        return path;
    }

    /// <summary>
    /// Event windows depend only on eventType, while the default path pads questAreaId to two
    /// digits.
    /// </summary>
    public string GetMessageWindowImagePath()
    {
        string path = string.Empty;

        switch (apiId)
        {
            case Web.ApiUrl.API_ID.EVENT_RAID_BOSS_DUNGEON_EXECUTE:
                path = string.Format("event/raid_boss_{0}/window_stage_event.png", eventType);
                break;
            case Web.ApiUrl.API_ID.EVENT_DUNGEON_EXECUTE:
                path = string.Format("event/dungeon_{0}/window_stage_event.png", eventType);
                break;
            case Web.ApiUrl.API_ID.EVENT_MISSION_EXECUTE:
                path = string.Format("event/mission_{0}/window_stage_event.png", eventType);
                break;
            default:
                path = string.Format("quest/area_progress_full_screen/text_window/window_stage_{0:D2}.png", questAreaId);
                break;
        }
        return path;
    }

    /// <summary>
    /// Re-serializes the stored questResult dictionary, or returns an empty string when none was
    /// parsed.
    /// </summary>
    public string GetResultDataString()
    {
        if (questResultData != null)
        {
            return Json.Serialize(questResultData);
        }
        return string.Empty;
    }

    /// <summary>
    /// Re-serializes the stored executeResult dictionary, or returns an empty string when none was
    /// parsed.
    /// </summary>
    public string GetExecuteDataString()
    {
        if (executeData != null)
        {
            return Json.Serialize(executeData);
        }
        return string.Empty;
    }
}
