/*
 * Runs the game's audio from one MonoBehaviour, which in Awake creates three AudioSources for BGM,
 * sound effects and voice and reads their volumes and an on/off flag from SyterelPlayerPrefs. BGM
 * changes are driven by page URLs, matched against a JSON table that is read from Resources at
 * startup and replaced by a server copy once it downloads. Bundles for BGM, SE and voices load
 * asynchronously, and Update polls each loader every frame. Finished voices either play at once or
 * wait in a delay list until their start time. While a voice plays, BGM is ducked or silenced
 * through iTween fades, and the saved volume is restored when the voice ends or is stopped.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Torteza.Resource;
using Torteza.Resource.AssetLoader;
using Torteza;
using MiniJSON;

/// <summary>
/// サウンドマネージャー
/// </summary>
public class Sound : MonoBehaviour
{
    /// <summary>
    /// Character id ranges for voice keys: PlayTitleVoice draws from 1 to VOICE_TITLE_CHRACTER_MAX
    /// and falls back to 1 to VOICE_LOCAL_CHRACTER_MAX.
    /// </summary>
    private const int VOICE_LOCAL_CHRACTER_MAX = 6;
    private const int VOICE_TITLE_CHRACTER_MAX = 12;

	public const string VOICE_SINGLE_FOLDER = "voice/single";
	/// <summary>
	/// How BGM reacts while a voice plays. NONE leaves it alone. SMALL fades it to
	/// VOICE_BGM_FADE_VOLUME over VOICE_BGM_FADE_SECONDS and delays the voice by the same time. OFF
	/// sets it to zero. Any other value plays like NONE and is ignored when restoring.
	/// </summary>
	public const int VOICE_BGM_STATE_NONE = 0;
	public const int VOICE_BGM_STATE_SMALL = 1;
	public const int VOICE_BGM_STATE_OFF = 2;
    private const float VOICE_BGM_FADE_SECONDS = 0.25f;
    private const float VOICE_BGM_FADE_VOLUME = 0.02f;

	/// <summary>
	/// These pref keys and default volumes are used in Awake and again wherever a volume is
	/// re-read, with the default applying whenever the key has not been saved yet.
	/// </summary>
	private const string SOUND_ON = "BGMON";			//サウンド On/Offフラグキー
	private const string BGM_VOL_PREF_KEY = "BGM_VOL";
	private const float BGM_DEFAULT_VOL = 0.03f;		//BGM初期音量
    private const string SE_VOL_PREF_KEY = "SE_VOL";
    private const float SE_DEFAULT_VOL = 0.6f;			//SE初期音量
    private const string VOICE_VOL_PREF_KEY = "VOICE_VOL";
    private const float VOICE_DEFAULT_VOL = 0.85f;		//VOICE初期音量
    private const string VOICE_KEY_LOCAL_TITLE = "01_0001"; // ローカルタイトル音声利用時の音声キー

    /// <summary>
    /// BGM番号
    /// BGMListもこの順でAssetを設定すること。
    /// </summary>
    public enum BGM_ID
    {
        MYPAGE,
        BATTLE,
        QUEST,// バトルでないクエスト画面
        STAGE_BOSS,
        /// <summary>
        /// MAX is the upper bound that ChangeBGMById accepts. EXTRA is set by ChangeBGMByName for a
        /// clip from the downloaded bundle and has no BGMList entry.
        /// </summary>
        MAX,
        EXTRA,
    }

    /// <summary>
    /// SE番号
    /// SEListもこの順でAssetを設定すること。
    /// </summary>
    public enum SE_ID
    {
        /// <summary>
        /// CONFIRM and CANCEL are the ids after which PlaySeOneShot stops the SE source before the
        /// next one-shot starts.
        /// </summary>
        CONFIRM,
        CANCEL,
        QUEST_CLEAR,
        COUNTERATTACK,
    }

	[SerializeField]
    AudioClip[] BGMList;
    /// <summary>
    /// These static names end in the platform asset-bundle extension; the loaders in this class
    /// instead use the folder-prefixed paths from GetCacheBgmFileName and GetCacheSeFileName.
    /// </summary>
    public static string BGM_CACHE_BUNDLE = "bgm" + AppConfig.AssetBundleExtension;
    public static string SE_CACHE_BUNDLE = "se" + AppConfig.AssetBundleExtension;

    /// <summary>
    /// BGM設定記載ファイル
    /// </summary>
    private const string BGM_SETTING_SERVER_PATH = "json/bgm_url.json";
    /// <summary>
    /// LoadBgmUrlSetting strips ".json" from this path before calling Resources.Load, which takes
    /// paths without an extension.
    /// </summary>
    private const string BGM_SETTING_LOCAL_PATH = "Json/bgm_url.json";
	/// <summary>
	/// Playback position in seconds that UpdateBGM jumps to whenever the battle track wraps back to
	/// the start.
	/// </summary>
	private const float ROOP_BOSS_START_TIME = 3.054f;
	/// <summary>
	/// Chooses the table that GetBgmKeyNameInTableByURL searches: pageStart URLs for LoadStart,
	/// pageEnd URLs for LoadEnd.
	/// </summary>
	private enum BGM_URL_TYPE
	{
		LoadStart,
		LoadEnd,
	}
    /// <summary>
    /// ファイル名識別キー格納辞書
    /// </summary>
	private List<string> bgmLocalNames = new List<string>();
    /// <summary>
    /// BGM名を検索キーに進路画面URLリストを格納する辞書
    /// </summary>
    private Dictionary<string, List<string>> bgmUrlPageStartDictionary = new Dictionary<string, List<string>>();
    /// <summary>
    /// Keyed by JSON entry name: the pageEnd URL prefixes, the entry's fileName, and the top-level
    /// ignore list; LoadBgmUrlSetting clears and refills all four together.
    /// </summary>
    private Dictionary<string, List<string>> bgmUrlPageFinishDictionary = new Dictionary<string, List<string>>();
    private Dictionary<string, string> bgmFileTable = new Dictionary<string, string>();
    private List<string> bgmIgnoreList = new List<string>();
    /// <summary>
    /// Entry names that isQuest, isNormalBoss and isStageBoss read from the pageEnd table by
    /// indexer, so the loaded JSON needs these entries with pageEnd lists.
    /// </summary>
    const string BGM_URL_KEY_QUEST = "quest";
    const string BGM_URL_KEY_NORMAL_BOSS = "normalBoss";
    const string BGM_URL_KEY_STAGE_BOSS = "stageBoss";
	
    /// <summary>
    /// Downloaded BGM bundle state: the loader runs until UpdateBgmCacheLoader sees it done, then
    /// the bundle stays registered and its clips fill cacheBgmDic by clip name.
    /// </summary>
    AssetBundle cacheBgmBundle = null;
    IAssetLoader cacheBgmLoader = null;
    Dictionary<string, AudioClip> cacheBgmDic = new Dictionary<string, AudioClip>();

	[SerializeField]
	AudioClip[] SEList;
	/// <summary>
	/// Same arrangement as the BGM bundle, filled by UpdateSeCacheLoader.
	/// </summary>
	private AssetBundle cacheSeBundle = null;
	private IAssetLoader cacheSeLoader = null;
	private Dictionary<string, AudioClip> cacheSeDic = new Dictionary<string, AudioClip>();

	private AudioSource sourceBGM;
	private AudioSource sourceSE;
	private AudioSource sourceVoice;
    /// <summary>
    /// BGM level to return to after a voice; it is captured each time a voice starts and read back
    /// by StopVoice and ResumeVoiceBgmState.
    /// </summary>
    private float beforeBgmVolume = 0.2f;
    /// <summary>
    /// BGM mode of the voice now playing; it is reset to NONE when the voice ends or is stopped.
    /// </summary>
    private int voiceBgmState = VOICE_BGM_STATE_NONE;
    private bool isPlayingVoice = false;
    /// <summary>
    /// Loaded voices are kept by key until ClearVoiceCache, each holding its clip and bundle.
    /// voiceNoneKeyList holds keys whose load failed, so _LoadVoiceFromFile skips the
    /// streaming-assets attempt for them.
    /// </summary>
    private Dictionary<string, VoiceData> voiceCacheTable = new Dictionary<string, VoiceData>();
    private List<string> voiceNoneKeyList = new List<string>();
    /// <summary>
    /// voiceLoaderList waits on loaders and voiceDelayList waits for startTime. voiceWorkList is
    /// scratch space, so entries are removed after the enumeration rather than during it.
    /// </summary>
    private List<VoiceData> voiceLoaderList = new List<VoiceData>();
    private List<VoiceData> voiceDelayList = new List<VoiceData>();
    private List<VoiceData> voiceWorkList = new List<VoiceData>();

    /// <summary>
    /// Name of the clip last chosen; it is compared with new requests so the same track is not
    /// restarted, and UpdateBGM uses it to detect the battle track.
    /// </summary>
    private string playingBgmFileName = string.Empty;

    /// <summary>
    /// サーバ設定用Downloader
    /// </summary>
    private FileDownLoader bgmSettingDownloader;
    private bool isDownloadedBgmSetting;

    // 直前に再生したSE
    private int previousSEId = 99;
    //前に再生していたBGMのID番号
	private BGM_ID BGMId;
    /// <summary>
    /// Assigned at the end of Awake, so GetInstance returns null before then; if several Sound
    /// objects wake, it holds the last one.
    /// </summary>
    private static Sound Instance = null;
	//前に再生していたバトルBGMの時間パターン
	private static float previousBGMTime = 0;

    /// <summary>
    /// インスタンスを取得
    /// </summary>
    public static Sound GetInstance()
    {
        return Instance;
    }

    /// <summary>
    /// サウンドの状態取得(true:鳴ってる、false：消音中)
    /// </summary>
    public bool soundOn
    {
        // Read from the SOUND_ON pref in Awake, defaulting to on. When false, SE and voice
        // requests are dropped and BGM changes set the clip without playing it.
        get;
        private set;
    }

	/// <summary>
	/// Holds one voice request and, once loaded, its clip and bundle. The same object moves from
	/// voiceLoaderList into voiceCacheTable, and later plays of the key overwrite its volume, BGM
	/// mode and visibility.
	/// </summary>
	private class VoiceData
	{
		public VoiceData()
		{
			cacheName = string.Empty;
            isVisiblePlaying = true;
            assetBundle = null;
		}

        /// <summary>
        /// ClearVoiceCache calls this for each cached entry; it releases the bundle through
        /// ResourceManager and leaves the clip field as it is.
        /// </summary>
        public void Clear()
        {
            if (assetBundle != null)
            {
                ResourceManager.UnuseAssetBundleWithUnload(assetBundle);
                assetBundle = null;
            }
        }

		/// <summary>
		/// cacheName is the path the bundle is registered under with ResourceManager; startTime is
		/// the wall-clock time after which a delayed voice may play.
		/// </summary>
		public string cacheName;
		public string key;
		public IAssetLoader assetLoader;
		public AudioClip clip;
		public System.DateTime startTime;
		public float volumeScale;
		public int bgmState;
        public bool isVisiblePlaying;
        public AssetBundle assetBundle;
	}

    /// <summary>
    /// BGM loops while SE and voice do not, and each source takes its volume from its pref or the
    /// default.
    /// </summary>
    void Awake()
    {
        sourceBGM = gameObject.AddComponent<AudioSource>();
        sourceBGM.loop = true;
        sourceBGM.volume = SyterelPlayerPrefs.GetFloat(BGM_VOL_PREF_KEY, BGM_DEFAULT_VOL);

        sourceSE = gameObject.AddComponent<AudioSource>();
        sourceSE.loop = false;
        sourceSE.volume = SyterelPlayerPrefs.GetFloat(SE_VOL_PREF_KEY, SE_DEFAULT_VOL);

		sourceVoice = gameObject.AddComponent<AudioSource>();
        sourceVoice.loop = false;
		sourceVoice.volume = SyterelPlayerPrefs.GetFloat(VOICE_VOL_PREF_KEY, VOICE_DEFAULT_VOL);
		// A spatialBlend of 0 makes the voice fully 2D, so its loudness does not depend on
		// listener position.
		sourceVoice.spatialBlend = 0;
		
        //サウンドの初期状態
		soundOn = SyterelPlayerPrefs.GetInt(SOUND_ON, 1) == 1;

        //前のSEのID番号
        previousSEId = 99;

        // Loads the bundled URL table from Resources; UpdateBgmSetting later replaces it with the
        // server copy when one downloads.
        LoadBgmUrlSetting();

        Instance = this;
    }

    /// <summary>
    /// bgmLocalNames takes the clip names in BGMList order, which is BGM_ID order; ChangeBGMById
    /// and ChangeBGMByName rely on that order to map names to ids.
    /// </summary>
    void Start()
    {
        // ファイル名取得。拡張子を含まず先頭サブフォルダを含む。
        foreach (AudioClip audio in BGMList)
        {
            bgmLocalNames.Add(audio.name);
        }
        // Both loads start only if the bundle already exists in the cache, and Update finishes
        // them.
        ReloadBgmCache();
        ReloadSeCache();

        // Registers for AppConfig's server-setting callback, which can start the server BGM table
        // download.
        AppConfig.AddCallbackServerSetting(OnEndLoadServerSetting);
    }

    /// <summary>
    /// The order matters within a frame: a voice whose load finishes in UpdateVoiceLoader but is
    /// not yet due goes into voiceDelayList, and UpdateVoiceDelay checks it in the same frame.
    /// </summary>
    void Update()
    {
		UpdateBGM();
        UpdateBgmCacheLoader();
        UpdateBgmSetting();
        UpdateSeCacheLoader();
        UpdateVoiceLoader();
        UpdateVoiceDelay();
        UpdateVoicePlaying();
	}

	/// <summary>
	/// id indexes SEList, and out-of-range ids are ignored, as is any call while muted. PlayOneShot
	/// scales sourceSE.volume by volume, e.g. 0.5 × 0.6 = 0.3 with the default SE volume.
	/// </summary>
	public void PlaySeOneShot(int id, float volume)
	{
        if (soundOn == false)
        {
            return;
        }

		if(id >=0 && id < SEList.Length)
		{
			// Stopping the source cuts off one-shots still sounding on it, but only when the last
			// SE played was confirm or cancel.
			if(previousSEId == (int)SE_ID.CONFIRM || previousSEId == (int)SE_ID.CANCEL)
            {
				sourceSE.Stop();
			}

            // ユーザのSE設定を適用: sourceSE.volume already holds it, so here it only decides
            // whether to play. A result of 0 skips playback, and previousSEId stays unchanged.
            var seVol = SyterelPlayerPrefs.GetFloat(SE_VOL_PREF_KEY, SE_DEFAULT_VOL);

            if (volume * seVol > 0.0f)
            {
                sourceSE.PlayOneShot(SEList[id], volume);
                previousSEId = id;
            }
        }
    }

    /// <summary>
    /// Relative cache path of the downloaded BGM bundle, checked with ResourceManager.ExistsCache
    /// before loading.
    /// </summary>
    private string GetCacheBgmFileName()
    {
        return "bgm/bgm" + AppConfig.AssetBundleExtension;
    }

    public string GetCacheSeFileName()
    {
        return "se/se" + AppConfig.AssetBundleExtension;
    }

    /// <summary>
    /// ボイスデータ存在。
    /// </summary>
    public bool HasVoiceData()
    {
        // True when a voice directory exists in the cache, whatever files it holds.
        return ResourceManager.ExistsCacheDirectory("voice");
    }

    /// <summary>
    /// ボイスファイル存在の確認。
    /// </summary>
    /// <param name="voiceKey"></param>
    public bool HasVoiceFile(string voiceKey)
    {
        // Two layouts are accepted, voice/<key> and then voice/single/<key>; GetVoiceCacheName
        // checks them in the same order.
        var path = "voice/" + voiceKey + AppConfig.AssetBundleExtension; // 暗号化配布時にはここで拡張子を指定することとする。
        if (ResourceManager.ExistsCache(path))
        {
            return true;
        }

        var singlePath = "voice/single/" + voiceKey + AppConfig.AssetBundleExtension;
        return ResourceManager.ExistsCache(singlePath);
    }

    /// <summary>
    /// ボイスデータのキャッシュファイル名を取得。
    /// </summary>
    public string GetVoiceCacheName(string voiceKey)
    {
        var path = "voice/" + voiceKey + AppConfig.AssetBundleExtension;
        if (ResourceManager.ExistsCache(path))
        {
            return path;
        }

        // Falls back to the single-folder path without checking that it exists; _LoadVoiceFromFile
        // then calls ExistsCache on the result.
        return "voice/single/" + voiceKey + AppConfig.AssetBundleExtension;
    }

    /// <summary>
    /// ボイス再生中フラグ取得。
    /// </summary>
    /// <returns>true = 再生中</returns>
    public bool IsPlayingVoice()
    {
		return isPlayingVoice;
	}

    /// <summary>
    /// Drops the current clips and bundle, then starts loading again if the bundle is cached. Until
    /// UpdateBgmCacheLoader finishes, cacheBgmDic stays empty and ChangeBGMById plays the built-in
    /// clips.
    /// </summary>
    public void ReloadBgmCache()
    {
        cacheBgmDic.Clear();

        if (cacheBgmBundle != null)
        {
            ResourceManager.UnuseAssetBundleWithUnload(cacheBgmBundle);
            cacheBgmBundle = null;
        }

		var cacheName = GetCacheBgmFileName();
        if (ResourceManager.ExistsCache(cacheName))
        {
            // An earlier loader still running is destroyed first, so only one loader can fill
            // cacheBgmDic.
            if (cacheBgmLoader != null)
            {
                cacheBgmLoader.Destroy();
            }

            cacheBgmLoader = ResourceManager.LoadAsset(cacheName);
        }
    }

    /// <summary>
    /// Same sequence as ReloadBgmCache, applied to the SE bundle and cacheSeDic.
    /// </summary>
    public void ReloadSeCache()
    {
        cacheSeDic.Clear();

        if (cacheSeBundle != null)
        {
			ResourceManager.UnuseAssetBundleWithUnload(cacheSeBundle);
			cacheSeBundle = null;
        }

		var cacheName = GetCacheSeFileName();
		if (ResourceManager.ExistsCache(cacheName))
		{
			if (cacheSeLoader != null)
			{
				cacheSeLoader.Destroy();
			}

			cacheSeLoader = ResourceManager.LoadAsset(cacheName);
		}
    }

    /// <summary>
    /// Unloads every cached voice bundle and forgets failed keys, so the next PlayVoice for any key
    /// loads from file again; loads and delays already queued are left alone.
    /// </summary>
    public void ClearVoiceCache()
    {
        foreach (KeyValuePair<string, VoiceData> pair in voiceCacheTable)
        {
            VoiceData data = pair.Value;
            data.Clear();
        }
        
        voiceCacheTable.Clear();
        voiceNoneKeyList.Clear();
    }

    /// <summary>
    /// ボイスファイルを再生。
    /// </summary>
    /// <returns>true = 再生開始</returns>
	public bool PlayVoice(string voiceKey, float delay = 0.0f, float volumeScale = 1.0f, int bgmState = VOICE_BGM_STATE_SMALL, bool isVisiblePlaying = true)
    {
        // Returns false when muted, when the voice volume pref is zero or less, when the key is
        // already loading, or when no source is allowed. True means playback started or a delay or
        // load was queued, not that the voice is audible yet.
        var vol = SyterelPlayerPrefs.GetFloat(VOICE_VOL_PREF_KEY, VOICE_DEFAULT_VOL);

        if (soundOn == false || vol <= 0.0f)
        {
            return false;
        }
        
		//キャッシュされていたらファイルを再生。
		if (voiceCacheTable.ContainsKey(voiceKey))
		{
			_PlayVoiceForCache(voiceKey, delay, volumeScale, bgmState, isVisiblePlaying);
			return true;
        }

		return _LoadVoiceFromFile(voiceKey, delay, volumeScale, bgmState, isVisiblePlaying);
    }

    /// <summary>
    /// Playing settings are written into the cached VoiceData, which is shared, so a delayed
    /// request of the same key still waiting plays with the values of the latest call.
    /// </summary>
    private void _PlayVoiceForCache(string voiceKey, float delay = 0.0f, float volumeScale = 1.0f, int bgmState = VOICE_BGM_STATE_SMALL, bool isVisiblePlaying = true)
    {
        //ボイス再生。
        VoiceData data = voiceCacheTable[voiceKey];

        float vol = SyterelPlayerPrefs.GetFloat(VOICE_VOL_PREF_KEY, VOICE_DEFAULT_VOL);
        // The final voice volume is the pref times volumeScale, e.g. 0.85 × 0.5 = 0.425.
        float vs = vol * volumeScale;

        data.volumeScale = volumeScale;
        data.bgmState = bgmState;
        data.isVisiblePlaying = isVisiblePlaying;

        // A positive delay only queues the data; UpdateVoiceDelay later calls PlayVoice again with
        // delay 0.
        if (delay > 0)
        {
            //ディレイ。
            data.startTime = System.DateTime.Now.AddSeconds(delay);
            voiceDelayList.Add(data);
            return;
        }

        // When a voice interrupts another, any BGM fade is cancelled and the saved volume restored
        // first, so the beforeBgmVolume captured below is the pre-voice level, not the ducked one.
        if (isPlayingVoice)
        {
            iTween.Stop(gameObject);
            sourceBGM.volume = beforeBgmVolume;
			
			// The indicator left by the previous voice is hidden when the new voice will not show
			// it.
			if(!data.isVisiblePlaying)
			{
				Gui.LayoutManager.GetInstance().HidePlayingVoice();
			}
        }

        isPlayingVoice = true;
        voiceBgmState = bgmState;
        beforeBgmVolume = sourceBGM.volume;

        sourceVoice.Stop();
        sourceVoice.clip = data.clip;
        sourceVoice.volume = vs;
        sourceVoice.time = 0;
		if(data.isVisiblePlaying)
		{
			Gui.LayoutManager.GetInstance().ShowPlayingVoice();
		}
		
        switch (voiceBgmState)
        {
            case VOICE_BGM_STATE_NONE:
                sourceVoice.Play();
                break;
            case VOICE_BGM_STATE_SMALL:
                iTween.Stop(gameObject);
                // iTween sends each interpolated value to UpdateFadeBgmVolume through the onupdate
                // message name.
                iTween.ValueTo(gameObject, iTween.Hash("from", sourceBGM.volume, "to", VOICE_BGM_FADE_VOLUME,
				                                        "time", VOICE_BGM_FADE_SECONDS, "onupdate", "UpdateFadeBgmVolume"));
                // The voice starts once the fade has finished.
                sourceVoice.PlayDelayed(VOICE_BGM_FADE_SECONDS);
                break;
            case VOICE_BGM_STATE_OFF:
                sourceBGM.volume = 0;
                sourceVoice.Play();
                break;
            default:
                sourceVoice.Play();
                break;
        }
	}

	/// <summary>
	/// A cached bundle is preferred; otherwise streaming assets are tried unless an earlier load of
	/// the key failed. startTime is fixed now, so a load that takes longer than the delay plays as
	/// soon as it finishes.
	/// </summary>
	private bool _LoadVoiceFromFile(string voiceKey, float delay = 0.0f, float volumeScale = 1.0f, int bgmState = VOICE_BGM_STATE_SMALL, bool isVisiblePlaying = true)
	{
		// A request for a key that is still loading is rejected, not queued.
		if (IsLoadingVoiceFile(voiceKey))
		{
			return false;
		}

        VoiceData data;
		var cacheName = GetVoiceCacheName(voiceKey);
        if (ResourceManager.ExistsCache(cacheName))
		{
		    // キャッシュファイル
			var assetLoader = ResourceManager.LoadAsset(cacheName);
			data = new VoiceData();
			data.cacheName = cacheName;
			data.key = voiceKey;
			data.assetLoader = assetLoader;
			data.startTime = System.DateTime.Now.AddSeconds(delay);
			data.volumeScale = volumeScale;
			data.bgmState = bgmState;
            data.isVisiblePlaying = isVisiblePlaying;
            voiceLoaderList.Add(data);
            return true;
        }

        // ストリーミングアセット
        if (!voiceNoneKeyList.Contains(voiceKey))
        {
            // The streaming-assets path includes the platform folder name and also serves as the
            // name the bundle is registered under.
            var assetPath = AppConfig.GetPlatformFolderName() + "/voice/" + voiceKey + AppConfig.AssetBundleExtension;
            var assetLoader = ResourceManager.LoadStreamingAssets(assetPath);
            data = new VoiceData();
            data.cacheName = assetPath;
			data.key = voiceKey;
			data.assetLoader = assetLoader;
			data.startTime = System.DateTime.Now.AddSeconds(delay);
			data.volumeScale = volumeScale;
			data.bgmState = bgmState;
            data.isVisiblePlaying = isVisiblePlaying;
            voiceLoaderList.Add(data);
            return true;
        }

        return false;
	}

	/// <summary>
	/// Linear scan of the pending loads by key.
	/// </summary>
	private bool IsLoadingVoiceFile(string voiceKey)
	{
		foreach (var data in voiceLoaderList)
		{
			if(data.key.Equals(voiceKey))
			{
				return true;
			}
		}
		return false;
	}

    /// <summary>
    /// 現在再生中のボイスを停止。
    /// </summary>
	public void StopVoice()
	{
		// Restores BGM the same way ResumeVoiceBgmState does. If no voice is playing, only the
		// source is stopped. Voices still loading or waiting in voiceDelayList are not cancelled.
		sourceVoice.Stop();
		if (isPlayingVoice)
		{
			switch (voiceBgmState)
	        {
	            case VOICE_BGM_STATE_OFF:
	                sourceBGM.volume = beforeBgmVolume;
	                break;
	            case VOICE_BGM_STATE_SMALL:
	                iTween.Stop(gameObject);
	                // The fade back up starts from the duck level rather than from the current
	                // volume.
	                iTween.ValueTo(gameObject, iTween.Hash("from", VOICE_BGM_FADE_VOLUME ,"to",beforeBgmVolume,
	                         "time", VOICE_BGM_FADE_SECONDS,"onupdate","UpdateFadeBgmVolume"));
	                break;
	            default:
	                break;
	        }
	        isPlayingVoice = false;
	        Gui.LayoutManager.GetInstance().HidePlayingVoice();
	        voiceBgmState = VOICE_BGM_STATE_NONE;
		}
	}
	
	/// <summary>
	/// Replays queued data by key with zero delay, going through the cache lookup again.
	/// </summary>
	private bool PlayVoice(VoiceData data)
	{
		return PlayVoice(data.key, 0.0f, data.volumeScale, data.bgmState, data.isVisiblePlaying);
	}

    /// <summary>
    /// 起動画面ボイス再生。
    /// ランダムに選んだキャラのボイスを再生。
    /// もし失敗したらローカルのボイスデータ。
    /// </summary>
    /// <param name="delay">任意のディレイ。</param>
    public void PlayTitleVoice(float delay = 0.0f)
    {
        // Tries up to num/4 random characters, narrowing the range on each try. If none has a
        // voice file, it uses an id from 1 to VOICE_LOCAL_CHRACTER_MAX without checking the file.
        string title_key = string.Empty;
        int random_chracter = 0;
        int serif_id = 1;

        // 乱択を試みる。
        int num = VOICE_TITLE_CHRACTER_MAX;
        // With 12 characters div is 3, so there are three tries. Ids come from 1–12 first; then
        // num drops by 12/3 = 4 to 8 for ids 1–8; then it drops by 8/3 = 2 to 6 for ids 1–6.
        int div = num / 4;
        
        for (int i = div; i > 0; i--)
        { // 試行ごとに選出範囲を狭める。
            int chracterId = Random.Range(1, num + 1); // [1.num]
            // Keys look like 07_0001: a two-digit character id, an underscore and a four-digit
            // line id.
            title_key = string.Format("{0:D2}_{1:D4}", chracterId, serif_id);
            if (HasVoiceFile(title_key))
            { // ボイスファイルが存在するなら、キーを採用。
                random_chracter = chracterId;
                break;
            }
            num -= num / div;
        }
        
        if (random_chracter == 0)
        { // 乱択失敗後はローカルのキャラをロード。
            var chracterId = Random.Range(1, VOICE_LOCAL_CHRACTER_MAX + 1);
			title_key = string.Format("{0:D2}_{1:D4}", chracterId, serif_id);
        }
        
        // false keeps the playing-voice indicator hidden. The result is ignored, so if the load
        // fails nothing plays.
        PlayVoice(title_key, delay, 1.0f, VOICE_BGM_STATE_SMALL, false); // 起動画面はキャラ表示を抑制する。
    }

    /// <summary>
    /// BGMを再生する
    /// </summary>
    /// <param name="id">再生するBGMの番号</param>
	public void ChangeBGMById(BGM_ID id)
	{
		// Only ids below MAX are accepted, so EXTRA cannot be played through this method.
		if(id < 0 || BGM_ID.MAX <= id)
		{
			return;
		}
		
		// The built-in clip name is the comparison key even when a downloaded clip of that name is
		// played. If that name is still playing, the call returns and keeps the track's position;
		// a paused or stopped source restarts from 0.
		string keyName = bgmLocalNames[(int)id];
		// 既に再生中と同名のとき、再生し直さない
		if (keyName.Equals(playingBgmFileName) && sourceBGM.isPlaying)
		{
			return;
		}
		
		playingBgmFileName = keyName;
		
		// 再生するBGM音源の設定 
        sourceBGM.Stop();
        AudioClip ac = BGMList[(int)id];
        // A downloaded clip with the same name as the built-in one takes precedence.
        if (cacheBgmDic.Count > 0 && cacheBgmDic.ContainsKey(ac.name))
        {
            ac = cacheBgmDic[ac.name];
        }

        BGMId = id;
		sourceBGM.clip = ac;
        sourceBGM.time = 0;
        // While muted, the clip is still assigned, so SetEnable or PlaySound can start it later.
        if (soundOn)
        {
            // BGMを再生
            sourceBGM.Play();
            // ループBGM音源のみ途中ループ再生で使われるのでそれ以外は使用しない
            if (id == BGM_ID.BATTLE)
            {
                // Seeds UpdateBGM's wrap detection with the starting position.
                previousBGMTime = sourceBGM.time;
            }
        }
	}
	
	/// <summary>
	/// BGMを再生する
	/// </summary>
	/// <param name="bgmKeyName">BGM名</param>
	public void ChangeBGMByName(string bgmKeyName)
	{
		// Resolves a table entry name to its fileName. Names in BGMList go through ChangeBGMById;
		// any other name must be a clip in the downloaded bundle, and if it isn't there nothing
		// changes.
		string fileName = GetBgmFileName(bgmKeyName);
		if (string.IsNullOrEmpty(fileName))
		{
			return;
		}
		
		// ローカルのBGMを再生使用としているか
		if (bgmLocalNames.Contains(fileName))
		{
			// The index in bgmLocalNames equals the matching BGM_ID value; ChangeBGMById drops an
			// index of MAX or more.
			int localId = bgmLocalNames.FindIndex((listName) =>	{ return listName.Equals(fileName); });
			ChangeBGMById((BGM_ID)localId);
			return;
		}
		
		// 既に再生中と同名のとき、再生し直さない
		if (fileName.Equals(playingBgmFileName) && sourceBGM.isPlaying)
		{
			return;
		}
		
		// DLされてきたBGMがキャッシュにあるか
		AudioClip extraClip = null;
		if (cacheBgmDic.Count > 0 && cacheBgmDic.ContainsKey(fileName))
		{
			extraClip = cacheBgmDic[fileName];
		}
		
		if (extraClip != null)
		{
			playingBgmFileName = fileName;
			BGMId = BGM_ID.EXTRA;
			sourceBGM.Stop();
			sourceBGM.clip = extraClip;
			sourceBGM.time = 0;
			if (soundOn)
			{
				sourceBGM.Play();
			}
		}
		
		return;
	}
	
    /// <summary>
    /// バトルBGMのループ再生の処理
    /// </summary>
    public void UpdateBGM()
    {
        // 再生するBGMがバトルのものでないなら処理を行わない
        if (!playingBgmFileName.Equals(bgmLocalNames[(int)BGM_ID.BATTLE]))
        {
            return;
        }
        // 再生するIDが違うなら処理を飛ばす
        if (BGMId != BGM_ID.BATTLE)
        {
            return;
        }

		// 以前の時間と比べて巻き戻っていたらループしたので
		if (sourceBGM.time < previousBGMTime)
		{
			// 音源のループポイントへ切り替える
			sourceBGM.time = ROOP_BOSS_START_TIME;
		}
        // AudioSource loops the clip back to 0, so a time below last frame's means it wrapped and
        // was moved to ROOP_BOSS_START_TIME above. E.g. if the last frame was at 95.2 s and this
        // one at 0.03 s, the time becomes 3.054 s. The time is stored every frame, including right
        // after the jump.
        previousBGMTime = sourceBGM.time;
    }

    /// <summary>
    /// BGM設定更新
    /// </summary>
    public void UpdateBgmSetting()
    {
        // When the download ends, a successful one reloads the table with useCache, which reads
        // BGM_SETTING_SERVER_PATH from the cache if present. Either way the downloader is
        // disposed, so DownloadBgmSetting can start another.
        if (bgmSettingDownloader != null && bgmSettingDownloader.IsDone)
        {
            if (!bgmSettingDownloader.IsError)
            {
                LoadBgmUrlSetting(useCache:true);
                isDownloadedBgmSetting = true;
            }

            bgmSettingDownloader.Dispose();
            bgmSettingDownloader = null;
        }
    }

    /// <summary>
    /// On success the bundle is registered with ResourceManager and kept, and every clip is stored
    /// by name. An error or a non-bundle result leaves cacheBgmDic empty. The loader is destroyed
    /// in every case.
    /// </summary>
    public void UpdateBgmCacheLoader()
    {
        if (cacheBgmLoader != null && cacheBgmLoader.IsDone)
        {
            if (!cacheBgmLoader.IsError)
            {
                var assetBundle = cacheBgmLoader.GetAsset as AssetBundle;
                if (assetBundle != null)
                {
                    ResourceManager.UseAssetBundle(cacheBgmLoader.Name, assetBundle);
                    cacheBgmBundle = assetBundle;
                    var clips = cacheBgmBundle.LoadAllAssets<AudioClip>();
                    foreach (var clip in clips)
                    {
                        cacheBgmDic.Add(clip.name, clip);
                    }
                }
            }
			
			cacheBgmLoader.Destroy();
			cacheBgmLoader = null;
        }
    }

    /// <summary>
    /// Mirror of UpdateBgmCacheLoader, filling cacheSeBundle and cacheSeDic.
    /// </summary>
    public void UpdateSeCacheLoader()
    {
        if (cacheSeLoader != null && cacheSeLoader.IsDone)
        {
            if (!cacheSeLoader.IsError)
            {
                var assetBundle = cacheSeLoader.GetAsset as AssetBundle;
                if (assetBundle != null)
                {
                    ResourceManager.UseAssetBundle(cacheSeLoader.Name, assetBundle);
                    cacheSeBundle = assetBundle;
                    var clips = cacheSeBundle.LoadAllAssets<AudioClip>();
                    foreach (var clip in clips)
                    {
                        cacheSeDic.Add(clip.name, clip);
                    }
                }
            }

			cacheSeLoader.Destroy();
			cacheSeLoader = null;
        }
    }

    /// <summary>
    /// Finished loads are collected into voiceWorkList and removed after the loop, because
    /// voiceLoaderList cannot be changed while it is being enumerated.
    /// </summary>
    public void UpdateVoiceLoader()
    {
        voiceWorkList.Clear();
        foreach (VoiceData data in voiceLoaderList)
        {
            IAssetLoader loader = data.assetLoader;
            if (loader.IsDone)
            {
				data.assetLoader = null;
                if (loader.IsError)
                {
                    //404だったら記憶。
                    if (!voiceNoneKeyList.Contains(data.key))
                    {
                        // A failed key is remembered once, so later requests skip the
                        // streaming-assets attempt.
                        voiceNoneKeyList.Add(data.key);
                    }
                }
                else
                {
                    AssetBundle ab = loader.GetAsset as AssetBundle;
                    if (ab != null)
                    {
						//キャッシュ。
						data.assetBundle = ab;
                        ResourceManager.UseAssetBundle(data.cacheName, data.assetBundle);
                        AudioClip[] clips = ab.LoadAllAssets<AudioClip>();
                        if (clips != null)
                        {
                            // Only the first clip of each voice bundle is used.
                            data.clip = clips[0];
                            voiceCacheTable.Add(data.key, data);
                        }
                    }
                }
                
				loader.Destroy();
				data.assetLoader = null;
                voiceWorkList.Add(data);
            }
        }

        foreach (VoiceData data in voiceWorkList) 
        {
            // Entries with no clip are just removed. If startTime has already passed, the voice
            // plays at once through the cache path; otherwise the data waits in voiceDelayList.
            if (data.clip != null)
            {
				if(data.startTime < System.DateTime.Now)
				{
                	PlayVoice(data);
				}
				else
				{
					voiceDelayList.Add(data);
				}
            }
            voiceLoaderList.Remove(data);
        }
        voiceWorkList.Clear();
    }

    /// <summary>
    /// Due entries are played, then removed in a second pass. PlayVoice on a cached key passes
    /// delay 0, so it never adds back to voiceDelayList during this loop.
    /// </summary>
    void UpdateVoiceDelay()
    {
        voiceWorkList.Clear();
        
        foreach (VoiceData data in voiceDelayList) 
        {
            if (data.startTime < System.DateTime.Now)
            {
                PlayVoice(data);
                voiceWorkList.Add(data);
            }
        }

        foreach(VoiceData data in voiceWorkList)
        {
            voiceDelayList.Remove(data);
        }
    }
    
    /// <summary>
    /// A voice has ended on its own when isPlayingVoice is still set but the source is no longer
    /// playing.
    /// </summary>
    void UpdateVoicePlaying()
    {
        if (isPlayingVoice == false || sourceVoice == null)
        {
            return;
        }
        
        if (!sourceVoice.isPlaying)
        {
            ResumeVoiceBgmState();
        }
    }

    /// <summary>
    /// Undoes the BGM change for the ending voice's mode, hides the indicator and clears the voice
    /// state; StopVoice repeats these steps.
    /// </summary>
    void ResumeVoiceBgmState()
    {
        switch (voiceBgmState)
        {
            case VOICE_BGM_STATE_OFF:
                sourceBGM.volume = beforeBgmVolume;
                break;
            case VOICE_BGM_STATE_SMALL:
                iTween.Stop(gameObject);
                iTween.ValueTo(gameObject, iTween.Hash("from", VOICE_BGM_FADE_VOLUME ,"to",beforeBgmVolume,
                                                       "time", VOICE_BGM_FADE_SECONDS,"onupdate","UpdateFadeBgmVolume"));
                break;
            default:
                break;
        }
        isPlayingVoice = false;
        Gui.LayoutManager.GetInstance().HidePlayingVoice();
        voiceBgmState = VOICE_BGM_STATE_NONE;
    }

    /// <summary>
    /// Receives each interpolated value from iTween.ValueTo, for the duck fade and the restore fade
    /// alike.
    /// </summary>
    void UpdateFadeBgmVolume(float vol)
    {
        if (sourceBGM != null)
        {
            sourceBGM.volume = vol;
        }
    }

    /// <summary>
    /// BGM再生中断
    /// </summary>
    public void PauseBGM()
    {
        // Pause and resume are skipped while muted.
        if (soundOn)
        {
            sourceBGM.Pause();
        }
    }

    /// <summary>
    /// BGM再生再開
    /// </summary>
    public void ResumeBGM()
    {
        if (soundOn)
        {
            sourceBGM.Play();
        }
    }
	
	/// <summary>
	/// 音量を初期化する
	/// </summary>
	public void ResetVolume()
	{
		// Each setter also saves its pref and sends its cookie.
		SetVolumeBGM(BGM_DEFAULT_VOL);
		SetVolumeSE(SE_DEFAULT_VOL);
		SetVolumeVoice(VOICE_DEFAULT_VOL);
	}

    /// <summary>
    /// BGMの音量を設定
    /// </summary>
    /// <param name="vol">音量(0.0～1.0)</param>
    public void SetVolumeBGM(float vol)
    {
        // The value is applied to the source, saved, and then sent as an integer cookie on a 0–100
        // scale.
        sourceBGM.volume = vol;
        SyterelPlayerPrefs.SetFloat(BGM_VOL_PREF_KEY, vol);
        SyterelPlayerPrefs.Save();

        // タグ埋め込み用のクッキーを設定
        vol += 0.001f; // 例 0.11 を 10 に切って捨てない為に誤差で嵩増し。
        // E.g. 0.6 becomes (int)(0.601 × 100) = 60, and 0.03 becomes 3.
        int ivol = (int)(vol * 100.0f);
        Gui.LayoutManager.GetInstance().PutCookie("sr-bgmvol=" + ivol);
    }

    /// <summary>
    /// SEの音量を設定
    /// </summary>
    /// <param name="vol">音量(0.0～1.0)</param>
    public void SetVolumeSE(float vol)
    {
        sourceSE.volume = vol;
        SyterelPlayerPrefs.SetFloat(SE_VOL_PREF_KEY, vol);
        SyterelPlayerPrefs.Save();

        // タグ埋め込み用のクッキーを設定
        vol += 0.001f; // 例 0.11 を 10 に切って捨てない為に誤差で嵩増し。
        int ivol = (int)(vol * 100.0f);
        Gui.LayoutManager.GetInstance().PutCookie("sr-sevol=" + ivol);
    }
	/// <summary>
	/// Works like the other setters, but PlayVoice later overwrites sourceVoice.volume with the
	/// pref times volumeScale, and a pref of zero makes PlayVoice refuse to play.
	/// </summary>
	public void SetVolumeVoice(float vol)
	{
		sourceVoice.volume = vol;
        SyterelPlayerPrefs.SetFloat(VOICE_VOL_PREF_KEY, vol);
        SyterelPlayerPrefs.Save();

        // タグ埋め込み用のクッキーを設定
        vol += 0.001f; // 例 0.11 を 10 に切って捨てない為に誤差で嵩増し。
        int ivol = (int)(vol * 100.0f);
        Gui.LayoutManager.GetInstance().PutCookie("sr-voicevol=" + ivol);
	}

    /// <summary>
    /// サウンドオン/オフを切り替え
    /// </summary>
    /// <param name="enable">切り替えるサウンドの状態</param>
    public void SetEnable(bool enable)
    {
        // The volumes are reapplied from their prefs, so the three volume cookies are sent again
        // along with sr-sound.
        soundOn = enable;
        SyterelPlayerPrefs.SetInt(SOUND_ON, soundOn ? 1 : 0);
        SyterelPlayerPrefs.Save();

        sendStateCookie(soundOn);

		// 消音切り替え時はBGM・SE・ボイスの各音量を維持する
		float toBeVol = SyterelPlayerPrefs.GetFloat(BGM_VOL_PREF_KEY, BGM_DEFAULT_VOL);
		SetVolumeBGM(toBeVol);
		toBeVol = SyterelPlayerPrefs.GetFloat(SE_VOL_PREF_KEY, SE_DEFAULT_VOL);
		SetVolumeSE(toBeVol);
		toBeVol = SyterelPlayerPrefs.GetFloat(VOICE_VOL_PREF_KEY, VOICE_DEFAULT_VOL);
		SetVolumeVoice(toBeVol);
        
        // Turning sound on plays the current clip; because off uses Stop rather than Pause, it
        // starts again from the beginning.
        if (soundOn)
        {
            sourceBGM.Play();
        }
        else
        {
            sourceBGM.Stop();
        }
    }

    /// <summary>
    /// サウンドを鳴らす
    /// </summary>
    public void PlaySound()
    {
        // Like SetEnable(true), but without reapplying the volumes or resending their cookies.
        soundOn = true;
        SyterelPlayerPrefs.SetInt(SOUND_ON, 1);
        SyterelPlayerPrefs.Save();

        sendStateCookie(true);

        sourceBGM.Play();
    }

    /// <summary>
    /// サウンドを消す
    /// </summary>
    public void StopSound()
    {
        // Like SetEnable(false), but without reapplying the volumes or resending their cookies.
        soundOn = false;
        SyterelPlayerPrefs.SetInt(SOUND_ON, 0);
        SyterelPlayerPrefs.Save();
        
        sendStateCookie(false);

        sourceBGM.Stop();
    }

    /// <summary>
    /// Static, so the sound state can be reported without an instance; the cookie value is 1 for on
    /// and 0 for off.
    /// </summary>
    public static void sendStateCookie(bool ison)
    {
        int iOn = (ison) ? 1 : 0;
        Gui.LayoutManager.GetInstance().PutCookie("sr-sound=" + iOn);
    }

    /// <summary>
    /// Empty, "0" and null URLs are ignored. The scheme-and-domain prefix is stripped so table
    /// entries can be written as paths. Only the pageStart table is consulted, with no fallback by
    /// URL pattern.
    /// </summary>
    public void ChangeBGMOnPageStart (string url)
    {
        if (url == string.Empty || url == "0" || url == null)
        {
            return;
        }

        string http = AppConfig.GetHttp() + AppConfig.GetDomain();
        if (url.StartsWith(http))
        {
            url = url.Replace(http, string.Empty);
        }
		
		string bgmName = GetBgmKeyNameInTableByURL(BGM_URL_TYPE.LoadStart, url);
		if (!string.IsNullOrEmpty(bgmName))
		{
			ChangeBGMByName(bgmName);
			return;
		}
    }

    /// <summary>
    /// Checks run in order: the ignore list, the pageEnd table, then fixed URL patterns. The first
    /// matching branch decides, so a URL containing "menu" takes the quest branch and never reaches
    /// the stage-boss check.
    /// </summary>
    public void ChangeBGMOnPageFinish(string url)
    {
        if (url == string.Empty || url == "0")
        {
            return;
        }

        string http = AppConfig.GetHttp() + AppConfig.GetDomain();
        if (url.StartsWith(http))
        {
            url = url.Replace(http, string.Empty);
        }

        if(hasBgmIgnoreUrl(url))
        {
            return;
        }

		
		string bgmKeyName = GetBgmKeyNameInTableByURL(BGM_URL_TYPE.LoadEnd, url);
		if (!string.IsNullOrEmpty(bgmKeyName))
		{
			ChangeBGMByName(bgmKeyName);
			return;
		}

        if (url.Contains("/menu/notice"))
        { // みんなにお知らせ＋捕捉フック
            ChangeBGMById(BGM_ID.MYPAGE);
        }
        else if (url.Contains(BGM_URL_KEY_QUEST) || url.Contains("buildup") || url.Contains("gacha") || url.Contains("menu"))
        {
            //フィールドBoss出撃前はクエストBGMへ切り替えない
            if (!url.Contains("quest-area-boss"))
            {
                ChangeBGMById(BGM_ID.QUEST);
            }
            // Both calls in this branch can run: a normal-boss URL switches to QUEST and then to
            // BATTLE in the same call, leaving BATTLE playing.
            if (!url.Contains("/help") && isNormalBoss(url))
            {
                ChangeBGMById(BGM_ID.BATTLE);
            }
        }
        else if (!url.Contains("/help") &&isStageBoss(url))
        {
            ChangeBGMById(BGM_ID.STAGE_BOSS);
        }
        else if (!url.Contains("/help") && isNormalBoss(url))
        {
            ChangeBGMById(BGM_ID.BATTLE);
        }
        else if (BGMId == BGM_ID.BATTLE || isQuest(url))
        {
            // Any URL not matched above switches to the quest track when BGMId still holds BATTLE,
            // so leaving a battle page returns to quest music.
            ChangeBGMById(BGM_ID.QUEST);
        }
        else if (url.Contains("mypage") || url.StartsWith("/?"))
        {
            // After the domain has been stripped, "/?" at the start matches the site root with a
            // query string.
            ChangeBGMById(BGM_ID.MYPAGE);
        }
		else if (url.Contains ("prologue"))
		{
			ChangeBGMById(BGM_ID.MYPAGE);
		}
    }

	/// <summary>
	/// BGM名からファイル名を取得
	/// </summary>
	/// <returns>ファイル名。見つからなければempty</returns>
	/// <param name="bgmName">BGM名</param>
	private string GetBgmFileName(string bgmName)
	{
		// Returns empty when the name has no fileName in the table, which ChangeBGMByName treats
		// as no change.
		if(bgmFileTable.ContainsKey(bgmName))
		{
			return bgmFileTable[bgmName];
		}
		return string.Empty;
	}

	/// <summary>
	/// URLからBGM名を取得。
	/// </summary>
	/// <returns>keyName。見つからなければempty</returns>
	/// <param name="url"></param>
	private string GetBgmKeyNameInTableByURL(BGM_URL_TYPE type, string url)
	{
		// Returns the first entry with a prefix that starts the URL, unless the next character is
		// '-' or '_'. E.g. the prefix /quest matches /quest/list but not /quest-area-boss. Entries
		// are visited in dictionary enumeration order, so overlapping prefixes in different
		// entries have no defined priority.
		Dictionary<string, List<string>> dic = null;
		if (type == BGM_URL_TYPE.LoadStart)
		{
			dic = bgmUrlPageStartDictionary;
		}
		else
		{
			dic = bgmUrlPageFinishDictionary;
		}
		
		//URLの部分一致していたらtrue
		foreach(var key in dic.Keys)
		{
			var urlList = dic[key];
			foreach(var link in urlList)
			{
				if (url.StartsWith(link))
				{
					var tailUrl = url.Substring(link.Length);
					if (tailUrl.StartsWith("-") || tailUrl.StartsWith("_"))
					{
						continue;
					}

					return key;
				}
			}
		}
		
		return string.Empty;
	}
	
	/// <summary>
	/// BGM切り替えを無視するURLか
	/// </summary>
	/// <returns>true:ある、false:ない</returns>
	private bool hasBgmIgnoreUrl(string url)
	{
		// An ignore prefix applies only when the rest of the URL has no further '/'. E.g. /help/
		// matches /help/faq?x but not /help/faq/2.
		foreach(var link in bgmIgnoreList)
		{
			if (url.StartsWith(link))
			{
				var tailUrl = url.Substring(link.Length);
				if (tailUrl.IndexOf("/") == -1)
				{
					return true;
				}
			}
		}
		
		return false;
	}

    /// <summary>
    /// 戦闘シーンに入ればtrue
    /// </summary>
    /// <returns></returns>
    private bool isNormalBoss(string url)
    {
        // Matches a link anywhere in the URL, unlike the prefix matching in
        // GetBgmKeyNameInTableByURL. The normalBoss entry is read by indexer, so it must exist in
        // the pageEnd table.
        if (bgmUrlPageFinishDictionary != null)
        {
            var urlList = bgmUrlPageFinishDictionary[BGM_URL_KEY_NORMAL_BOSS];
            foreach (var link in urlList)
            {
                if (url.Contains(link))
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// ステージボスならtrue
    /// </summary>
    /// <returns></returns>
    private bool isStageBoss(string url)
    {
        // Same substring test against the stageBoss entry, which must exist in the pageEnd table.
        if (bgmUrlPageFinishDictionary != null)
        {
            var urlList = bgmUrlPageFinishDictionary[BGM_URL_KEY_STAGE_BOSS];
            foreach (var link in urlList)
            {
                if (url.IndexOf(link) != -1)
                {
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// クエスト画面ならtrue
    /// </summary>
    /// <param name="url"></param>
    /// <returns></returns>
    private bool isQuest(string url)
    { 
        // Same substring test against the quest entry, which must exist in the pageEnd table.
        if (bgmUrlPageFinishDictionary != null)
        {
            var urlList = bgmUrlPageFinishDictionary[BGM_URL_KEY_QUEST];
            foreach (var link in urlList)
            {
                if (url.Contains(link))
                {
                    return true;
                }
            }
        }
        return false;
    }

    private void OnEndLoadServerSetting()
    {
        // Called by AppConfig once the server settings have loaded; the BGM table downloads only
        // when the server enables it.
        if (AppConfig.IsEnabledSettingBgmServer)
        {
            DownloadBgmSetting();
        }
    }

    private void LoadBgmUrlSetting(bool useCache = false)
    {
        // The copy under Resources is read when useCache is false or no cached server file exists.
        // The JSON is an object whose "ignore" key holds a URL array and whose other keys hold
        // objects with optional fileName, pageStart and pageEnd arrays.
        string bgmText = null;
        if (useCache && ResourceManager.ExistsCache(BGM_SETTING_SERVER_PATH))
        {
            bgmText = ResourceManager.LoadCacheText(BGM_SETTING_SERVER_PATH);
        }
        else
        {
            var path = BGM_SETTING_LOCAL_PATH.Replace(".json", string.Empty);
            var textData = Resources.Load(path, typeof(TextAsset)) as TextAsset;
            if (textData != null)
            {
                bgmText = textData.text;
            }
        }

        if (!string.IsNullOrEmpty(bgmText))
        {
            var json = MiniJSON.Json.Deserialize(bgmText) as Dictionary<string, object>;
            if (json != null)
            {
                // Existing tables are cleared only after the new text parses, so a bad download
                // keeps the old mapping.
                bgmUrlPageStartDictionary.Clear();
                bgmUrlPageFinishDictionary.Clear();
				bgmFileTable.Clear();
                bgmIgnoreList.Clear();

                foreach (var key in json.Keys)
                {
					// item is null for non-object values, which are skipped unless the key is
					// "ignore".
					var item = json[key] as IDictionary;
                    
                    if (key.Equals("ignore"))
                    {
                        //スルーするURLリスト
                        var ignoreJson = json["ignore"] as List<object>;
                        if (ignoreJson != null)
                        { 
                            foreach(var ignoreUrl in ignoreJson)
                            {
                                bgmIgnoreList.Add(ignoreUrl.ToString());
                            }
                        }
                    }
                    else if (item != null)
                    {
                        string fileName = string.Empty;
						if (item.Contains("fileName"))
						{
							fileName = item["fileName"].ToString();
						}
						
                        //画面開始イベント
                        if (item.Contains("pageStart"))
                        {
                            var pageStartJson = item["pageStart"] as List<object>;
                            if (pageStartJson != null)
                            {
                                var pageStartedUrls = new List<string>();
                                foreach (var item_url in pageStartJson)
                                {
                                    string url = item_url.ToString();
                                    pageStartedUrls.Add(url);
                                }
                                // Keys come from one parsed object and the tables were just
                                // cleared, so each key is added once.
                                bgmUrlPageStartDictionary.Add(key, pageStartedUrls);
                            }
                        }

                        //画面終了イベント
                        if (item.Contains("pageEnd"))
                        {
                            var pageStartJson = item["pageEnd"] as List<object>;
                            if (pageStartJson != null)
                            {
                                var pageFinishedUrl = new List<string>();
                                foreach (var item_url in pageStartJson)
                                {
                                    string url = item_url.ToString();
                                    pageFinishedUrl.Add(url);
                                }
                                bgmUrlPageFinishDictionary.Add(key, pageFinishedUrl);
                            }
                        }
						
						// An entry without a fileName can still map URLs to its name, but
						// ChangeBGMByName then finds no file and changes nothing.
						if(!string.IsNullOrEmpty(fileName))
						{
							bgmFileTable.Add(key, fileName);
						}
                    }
                }
            }
        }
    }

    /// <summary>
    /// サーバのBGM更新用ファイルをダウンロード
    /// </summary>
    private void DownloadBgmSetting()
    {
		// 更新中は再度とらない
		if (bgmSettingDownloader != null)
		{
			return;
		}
		
        // Only one download runs at a time; UpdateBgmSetting clears the downloader once it is
        // done.
        bgmSettingDownloader = ResourceManager.DownloadNativeFile(BGM_SETTING_SERVER_PATH, null, false);
    }
}
