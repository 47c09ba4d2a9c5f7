/*
 * Parses an app command link into parameters and acts on them in the game client. The constructor
 * strips one of four accepted scheme prefixes, rewrites a few bare underscore commands into
 * key=value form, then splits the body on "&". Recognised keys fill a keyword table; every key,
 * known or not, also lands in a name-keyed table that is handed to native scenes. Execute then
 * reads the keyword table through the getters and dispatches on state, page, input and
 * native_scene. It finishes with the BGM, SE and voice steps, which run for every command.
 */
using UnityEngine;
using System.Collections.Generic;
using Torteza;
using Torteza.Resource;
using Web;
using RalviVo;

namespace Gui
{
    /// <summary>
    /// One instance holds the parameters of a single link, so a caller builds a new AppCommand per
    /// link and then calls Execute or ExecuteForButton on it.
    /// </summary>
    public class AppCommand
    {
        /// <summary>
        /// Typed names for the recognised parameters; CmdKeyTable maps the link's parameter names
        /// onto these values, and the getters look values up by them.
        /// </summary>
        public enum KEYWORD : int
        {
            LAYOUT,
            URL,
            LOCAL_URL,
            SUB_MAIN_URL,
            PAGE,
            STATE,
            INPUT,
            BUTTON,
            POINT,
            USER_ID,
            TUTORIAL_STEP,
            SALES_ITEM_ID,
            SALES_ITEM_CNT,
            PRODUCT_ID,
            PRODUCT_TYPE,
            PRODUCT_TYPE_ID,
            JS_TARGET,
            JS_COMMAND,  
            CONNECT_ID,              //連結コード
            CONNECT_SESSION_ID,      //連結セッションID
            CONNECT_ACCOUNT_ID,      //連結アカウントID
            CONNECT_ACCOUNT_PW,      //連結アカウントPW
            HP_RECOVERED,            //HP回復時刻
            AP_RECOVERED,            //AP回復時刻
            MIGRATION_KEY,           //[引継ぎ]引継ぎID
            ACCOUNT_TRANSFER,
            TIME_START,              //MaintenanceTime用、Start
            TIME_END,                //MaintenanceTime用、End
            LOCALPUSH,                  //プッシュ通知スイッチ
            REMOTEPUSH,                  //プッシュ通知スイッチ
            PUSH_SOUND,             //プッシュ通知サウンド
            MESSAGE,                 //明示的にメッセージ
            MOVIE,                   // ムービーの再生
            PLAY_VOICE,              // ボイス再生
            DELAY,                   // ディレイ(param in milli second)
            VOLUME,                  // ボリューム
            DOWNLOAD_VOICE,          // ボイスダウンロード
            DELETE_VOICE,            // ボイス削除
            VOLUME_VOICE,            // ボイス再生音量
            BGM_STATE,               // 再生完了後のボイスBGM状態
            IS_LOCAL,                // ローカルファイルからの再生
            PACK_COUNT,              // 補充ボイスのパック数
            WITH_DL,                 // ダウンロードしながらボイス補充するか
            DOWNLOAD_BGM,            // BGMダウンロード
            DOWNLOAD_SE,            // SEダウンロード
            DIFF,                    // 差分ダウンロードを行うかどうか
            PLAY_BGM,                // BGM再生
            CALLBACK_URL,            // コネクト終了時に指定するCallback
            CLIP_TEXT,               // クリップボードにコピーするテキスト

            CLIP_TYPE,            // クリップボードから貼り付けるタイプ(default 0)
            NATIVE_SCENE,            // 開くネイティブシーン
        }

        
        /// <summary>
        /// Prefixes are tried in the order of the Scheme array, and the first one the link starts
        /// with is removed.
        /// </summary>
        private static readonly string SCHEME_DEFAULT = "appcommand://";
        private static readonly string SCHEME_HTTP_0 = "http://sr.appcommand.localhost/?";
        private static readonly string SCHEME_HTTP_1 = "http://sr.appcommand.localhost/";
        private static readonly string SCHEME_HTTP_2 = "http://sr.appcommand.localhost?";

        /// <summary>
        /// SCHEME_HTTP_0 ("/?") comes before SCHEME_HTTP_1 ("/") so a link of the form
        /// ".../?state=x" loses the "?" as well; with the shorter prefix first the body would begin
        /// with "?state", and that key would not match the table.
        /// </summary>
        private static readonly string[] Scheme = new string[] { 
			SCHEME_DEFAULT, 
			SCHEME_HTTP_0, 
			SCHEME_HTTP_1, 
			SCHEME_HTTP_2, 
		};

        /// キーワード => ValueType
        private Dictionary<KEYWORD, string> CmdKeywordHash = new Dictionary<KEYWORD, string>();

        /// パラメータ名 => Value
        private Dictionary<string, string> CmdKeywordParams = new Dictionary<string, string>();
        
        /// <summary>
        /// appCommand のパラメータ名と KEYWORD の対応表
        /// </summary>
        private static Dictionary<string, KEYWORD> CmdKeyTable = new Dictionary<string, KEYWORD>() 
        {   
            { "layout", KEYWORD.LAYOUT },   
            { "url", KEYWORD.URL },
            { "localurl", KEYWORD.LOCAL_URL },
            { "page", KEYWORD.PAGE },
            { "state", KEYWORD.STATE },
            { "input", KEYWORD.INPUT },    
            { "button", KEYWORD.BUTTON },    
            { "point", KEYWORD.POINT },    
            { "userid", KEYWORD.USER_ID },    
            { "tutorialstep", KEYWORD.TUTORIAL_STEP },    
            { "salesitemid", KEYWORD.SALES_ITEM_ID },    
            { "salesitemcnt", KEYWORD.SALES_ITEM_CNT },    
            { "productid", KEYWORD.PRODUCT_ID },    
            { "productType", KEYWORD.PRODUCT_TYPE },    
            { "producttypeid", KEYWORD.PRODUCT_TYPE_ID },    
            { "jstarget", KEYWORD.JS_TARGET },
            { "jscommand", KEYWORD.JS_COMMAND },
            { "connectid", KEYWORD.CONNECT_ID },    
            { "connectsessionid", KEYWORD.CONNECT_SESSION_ID },
            { "connectaccountid", KEYWORD.CONNECT_ACCOUNT_ID },    
            { "connectaccountpw", KEYWORD.CONNECT_ACCOUNT_PW },
            { "hprecoveredat" , KEYWORD.HP_RECOVERED },
            { "aprecoveredat" , KEYWORD.AP_RECOVERED },
            { "migrationkey" , KEYWORD.MIGRATION_KEY },
            { "message" , KEYWORD.MESSAGE },
            { "account_transfer" , KEYWORD.ACCOUNT_TRANSFER },
            { "timestart", KEYWORD.TIME_START },    
            { "timeend", KEYWORD.TIME_END }, 
            { "localpush", KEYWORD.LOCALPUSH },
            { "remotepush" , KEYWORD.REMOTEPUSH },
            { "push_sound_number" , KEYWORD.PUSH_SOUND },
            { "movie", KEYWORD.MOVIE },
            { "play_voice", KEYWORD.PLAY_VOICE},         
            { "delay", KEYWORD.DELAY},                    
            { "volume", KEYWORD.VOLUME},
            { "download_voice", KEYWORD.DOWNLOAD_VOICE},  
            { "delete_voice", KEYWORD.DELETE_VOICE},
            { "volume_voice", KEYWORD.VOLUME_VOICE},
            { "bgm_state", KEYWORD.BGM_STATE},            
            { "is_local", KEYWORD.IS_LOCAL},              
            { "packcount", KEYWORD.PACK_COUNT},           
            { "with_dl", KEYWORD.WITH_DL},                 
            { "download_bgm", KEYWORD.DOWNLOAD_BGM},       
            { "download_se", KEYWORD.DOWNLOAD_SE},       
            { "diff", KEYWORD.DIFF},                       
            { "play_bgm", KEYWORD.PLAY_BGM},      
            { "callback", KEYWORD.CALLBACK_URL},    
            { "clip_text", KEYWORD.CLIP_TEXT},    
            { "clip_type", KEYWORD.CLIP_TYPE},  
            { "native_scene", KEYWORD.NATIVE_SCENE},
        };

        /// <summary>
        /// アンダーバー付きのコマンドを key=value 形式のパラメータに置き換える。
        /// </summary>
        /// <param name="prm"></param>
        /// <returns></returns>
        private string ReplaceUnderCommand(string prm)
        {
            // Each check tests the already rewritten string, so the steps act in sequence. For
            // example, "sound_3_50" becomes "state=sound_3_50", which starts with "state=" and so
            // passes the later checks untouched.
            if(prm.StartsWith("sound_")) prm = "state=" + prm;
            // "play_voice_abc" becomes "play_voice=abc"; Replace removes every occurrence of
            // "play_voice_", not only the leading one.
            if(prm.StartsWith("play_voice_")) prm = "play_voice=" + prm.Replace("play_voice_", string.Empty);
            // The whole body is replaced, so anything after "stop_voice" (for example "&delay=10")
            // is dropped.
            if(prm.StartsWith("stop_voice")) prm = "state=voice_stop";
            if(prm.StartsWith("screen_full_on")) prm = "state=screen_full_on";
            if(prm.StartsWith("screen_full_off")) prm = "state=screen_full_off";
            return prm;
        }
        
        
        /// <summary>
        /// Leaves both tables empty when no scheme matches. In that case Execute finds no state,
        /// page or input, and its sound and voice steps find nothing to do.
        /// </summary>
        public AppCommand(string str)
        {
            // A null textBody marks "no scheme matched"; an empty body after a matching prefix
            // stays non-null and is parsed into zero parameters.
            string textBody = null;
            for (int i = 0; i < Scheme.Length; ++i)
            {
                if (str.StartsWith(Scheme[i]))
                {
                    // Replace removes every occurrence of the scheme text, not only the leading
                    // prefix.
                    textBody = str.Replace(Scheme[i], string.Empty);
                    break;
                }
            }
            
            if (textBody == null)
            {
                return;
            }
            // Must run before the split, because the underscore forms carry no "=" and would
            // otherwise be skipped as parameters.
            textBody = ReplaceUnderCommand(textBody); // アンダーバー付きの 問題解決まで　仮対応

            string[] split = new string[] { "&" };            
			// StringSplitOptions.None keeps empty segments, for example from "a=1&&b=2". They
			// contain no "=" and are ignored by the loop below.
			string[] paramList = textBody.Split(split, System.StringSplitOptions.None);
			
            // Starts parsing from an empty keyword table.
            this.CmdKeywordHash.Clear();
            foreach (string s in paramList)
            {
                // Only the first "=" splits key from value, so "message=a=b" gives the key
                // "message" and the value "a=b". Segments without any "=" are dropped.
                int idx = s.IndexOf('=');
                if (idx >= 0)
                {      
					string key = s.Substring(0, idx);
					string value = string.Empty;
                    // A segment ending in "=", such as "url=", keeps an empty value, not null.
                    // GetValueString then returns "" and the IsNullOrEmpty checks in Execute treat
                    // it as absent.
                    if (idx < s.Length - 1)
                    {
                        value = s.Substring(idx + 1, s.Length - (idx + 1)); // = 文字 skip
                        if (!value.EndsWith("url"))
                        {
                            string tmp = WWW.UnEscapeURL(value);
                            if (!tmp.Equals(value)) 
                            {
                                value = tmp;
                            }
                        }
                    }  
                
                    // Keys are matched with exact case, so "productType" has to arrive in
                    // camelCase. Unknown keys are kept only as raw parameters for a native
                    // scene (its "u", "webUrl", "qi", ...).
                    if (CmdKeyTable.ContainsKey(key))
                    {
                        KEYWORD k = CmdKeyTable[key];
                        // Also copies the value under its original key into CmdKeywordParams, so
                        // recognised keys reach native scenes too. A repeated key keeps its last
                        // value.
                        AddValue(k, value, key);
                    }
                    else
                    {
                        // Indexer assignment overwrites, so for a repeated unknown key the last
                        // value wins, as it does for known keys.
                        CmdKeywordParams[key] = value;
                    }
                }
            }
        }

        /// <summary>
        /// The state branches exclude one another, but the page, input, native scene and media
        /// steps each run independently. One link can therefore, say, switch a page and play a
        /// voice at once.
        /// </summary>
        public void Execute()
        {
            LayoutManager lm = LayoutManager.GetInstance();

            string state = this.GetValueString(KEYWORD.STATE);
            if (state != null)
            {
                // Contains, not a prefix test, so any state with "sound" anywhere ("togglesound",
                // "push-sound", "soundvol_80") goes to ExecuteForSound. It takes precedence over
                // the later "voice" and "connect" prefixes.
                if (state.Contains("sound")){
                    ExecuteForSound();
                }
                else if(state.IndexOf("voice") == 0){
                    ExecuteStateForVoice();
                }
                else if (state.IndexOf("connect") == 0){
                    ExecuteForConnect();
                }
                else if (state.IndexOf("platform_") == 0)
                {
                    ExecuteForPlatform();
                }
                else if (state.Contains("migration")){
                    // Also a substring test, so "createmigrationkey" and "getmigrationdata" both
                    // match; any state containing "migration" that is not one of those two does
                    // nothing.
                    ExecuteForMigration();
                }
                else if (state.CompareTo("url") == 0){
                    string url = this.GetValueString(KEYWORD.URL);
                    string localUrl = this.GetValueString(KEYWORD.LOCAL_URL);
                    if(localUrl != null){
                        // localurl is decoded a second time here, unless its value ended in "url",
                        // in which case this is the first decode.
                        localUrl = WWW.UnEscapeURL(localUrl);
                        localUrl = LocalUrl.GetLocalUrlByString(localUrl);
                    }
                    // A local address wins over url. If LocalUrl.GetLocalUrlByString returns null,
                    // the method falls back to the url parameter through LayoutUrl.GetUrl, and
                    // that parameter is null when the link has none.
                    if (localUrl != null) {
                        lm.OpenMainView(localUrl);
                    }
                    else {
                        lm.OpenMainView(LayoutUrl.GetUrl(url));
                    }
                }
                else{
                    ExecuteForOther();
                }
            }

            string page = this.GetValueString(KEYWORD.PAGE);
            if (page != null)
            {
                ExecuteForPage();
            }

            // アラート画面からの入力 ("retry" / "end")
            string input = this.GetValueString(KEYWORD.INPUT);
            if (input != null)
            {
                // Stored for the alert screen to pick up; the value is passed through unchecked.
                lm.WebViewInput = input;
            }

            string nativeScene = this.GetValueString(KEYWORD.NATIVE_SCENE);
            // An empty native_scene (for example "native_scene=") is treated like an absent one.
            if(!string.IsNullOrEmpty(nativeScene))
            {
                // Passes the link's parameters to the scene, keyed by their names in the link:
                // the recognised ones and the others (a scene's own "u", "webUrl", "qi", ...).
                lm.OpenNativeScene(nativeScene, CmdKeywordParams);
            }

            // These three run on every Execute call; each does nothing unless its own parameters
            // are present.
            ExecuteForBgmCommand();
            ExecuteForSeCommand();
            ExecuteForVoiceCommand();
        }

        /// <summary>
        /// Reached for any state containing "sound". The branches test prefixes or exact text, so
        /// an unmatched text such as "xsoundx" does nothing.
        /// </summary>
        private void ExecuteForSound()
        {
            LayoutManager lm = LayoutManager.GetInstance();

            string state = this.GetValueString(KEYWORD.STATE);
            if (state.StartsWith("sound_"))
            {
                // "sound_3_50" yields "3_50"; Replace removes every "sound_", not only the prefix.
                string strSound = state.Replace("sound_", string.Empty);             
                if (strSound != string.Empty)
                {
                    string[] split = new string[] { "_" };          
                    // For "3_50" soundParam is ["3","50"], and for "3" it is ["3"]. Split always
                    // returns at least one element, so the Length >= 1 guard below always holds.
                    string[] soundParam = strSound.Split(split, System.StringSplitOptions.None);
                    float vol = 1f;
                    int idx = 1;
                    if (soundParam.Length >= 2)
                    {
                        // Percent to a 0..1 scale with a small offset. "50" gives (50 + 0.01) /
                        // 100 = 0.5001. float.Parse throws on non-numeric text.
                        vol = (float.Parse(soundParam[1]) + 0.01f) / 100;
                    }

                    if (soundParam.Length >= 1)
                    {
                        // short.Parse throws on text that is not a number in the 16-bit range.
                        // With "3_50" this plays SE 3 at volume 0.5001, and without a second part
                        // the volume stays 1.
                        idx = short.Parse(soundParam[0]);
                        Sound.GetInstance().PlaySeOneShot(idx, vol);
                    }
                }
            }
            else if (string.Compare(state, "togglesound") == 0)
            {
                // Flips the current sound setting, then reloads the settings menu so it shows the
                // new state.
                Sound.GetInstance().SetEnable(!Sound.GetInstance().soundOn);
                lm.OpenMainView(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.MENU_SETTING));
            }
            else if (string.Compare(state, "soundoff") == 0)
            {
                // "soundoff" and "soundpause" both pause BGM; "soundon" and "soundresume" both
                // resume it.
                Sound.GetInstance().PauseBGM();
            }
            else if (string.Compare(state, "soundon") == 0)
            {
                Sound.GetInstance().ResumeBGM();
            }
            else if (string.Compare(state, "soundpause") == 0)
            {
                Sound.GetInstance().PauseBGM();
            }
            else if (string.Compare(state, "soundresume") == 0)
            {
                Sound.GetInstance().ResumeBGM();
            }
            else if (state.IndexOf("soundvol_") == 0)
            {
                // "soundvol_80" gives "80", a BGM volume of (80 + 0.01) / 100 = 0.8001, followed
                // by a reload of the settings menu.
                string strSDVol = state.Replace("soundvol_", string.Empty);

                if (strSDVol != string.Empty)
                {
                    float vol = (float.Parse(strSDVol) + 0.01f) / 100;
                    Sound.GetInstance().SetVolumeBGM(vol);
                    lm.OpenMainView(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.MENU_SETTING));
                }
            }
            else if (state.IndexOf("soundsevol_") == 0)
            {
                string strSDVol = state.Replace("soundsevol_", string.Empty);

                if (strSDVol != string.Empty)
                {
                    // Same scale as the BGM volume, applied to sound effects: "soundsevol_25"
                    // gives 0.2501.
                    float vol = (float.Parse(strSDVol) + 0.01f) / 100;
                    Sound.GetInstance().SetVolumeSE(vol);
                    lm.OpenMainView(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.MENU_SETTING));
                }
            }
            else if (string.Compare(state, "push-sound") == 0)
            {
                // Without push_sound_number the state does nothing. int.Parse throws on a value
                // that is not an integer.
                if (this.CmdKeywordHash.ContainsKey(KEYWORD.PUSH_SOUND))
                {
                    int pushSoundNumber = int.Parse(this.GetValueString(KEYWORD.PUSH_SOUND));
                    AppNotificationConfigs.soundNumber = pushSoundNumber;
                    // Sends the notification state after the sound number is set, so the new
                    // number is included.
                    AppLocalNotification.sendStateCookie();
                }
            }
        }

        private void ExecuteStateForVoice()
        {
            string state = this.GetValueString(KEYWORD.STATE);
            // Only these two exact states act; any other state starting with "voice" is ignored.
            if(string.Compare(state, "voice_stop") == 0)
            {
                Sound.GetInstance().StopVoice();
            }
            else if(string.Compare(state, "voice_download_finish") == 0)
            {
                // Sets a flag on GameManager; nothing here clears it.
                GameManager.isFinishedVoiceDownload = true;
            }

        }
        /// <summary>
        /// All parameters are read before branching; absent ones become null (product id, type id),
        /// 0 (productType) or "" (callback, jscommand).
        /// </summary>
        private void ExecuteForConnect()
        {
            LayoutManager lm = LayoutManager.GetInstance();
            string state = this.GetValueString(KEYWORD.STATE);
            string productId = this.GetValueString(KEYWORD.PRODUCT_ID);
            string typeId = this.GetValueString(KEYWORD.PRODUCT_TYPE_ID);
            // Reads the camelCase "productType" key. A value that is present but not an integer
            // gives -1, not the default 0, because of how GetValueInt works.
            int type = this.TryGetValueInt( KEYWORD.PRODUCT_TYPE, 0);
            
            string urlString = this.TryGetValueString(KEYWORD.CALLBACK_URL, string.Empty);
            string jsString = this.TryGetValueString(KEYWORD.JS_COMMAND, string.Empty);

            // 決済
            if (string.Compare(state, "connectpayment") == 0)
            {
                lm.OpenConnectPayment(productId, type, typeId, urlString, jsString);
            }
            // 決済終了のトリガー
            else if (string.Compare(state, "connectpaymentfinish") == 0)
            {
                lm.CloseConnectPayment();
            }
            // リストアした時のトリガー
            else if (string.Compare(state, "connectrestore") == 0)
            {
                // Restore reuses the payment screen with fixed placeholder arguments ("restore",
                // 0, "0") in place of a product.
                lm.OpenConnectPayment("restore", 0, "0", urlString, jsString);
            }
        }
        
        public void ExecuteForPlatform()
        {
            LayoutManager lm = LayoutManager.GetInstance();
            string state = this.GetValueString(KEYWORD.STATE);
            // clipboardへのコピー //
            if (string.Compare(state, "platform_clipboard_copy") == 0)
            {
                string copyText = this.TryGetValueString( KEYWORD.CLIP_TEXT, string.Empty);
                // An empty or absent clip_text leaves the clipboard untouched.
                if(!string.IsNullOrEmpty(copyText))
                {
                    lm.CopyTextToClipboard(copyText);
                }
            }
            // clipboardからの貼り付け //
            else if(string.Compare(state, "platform_clipboard_paste") == 0)
            {
                // Defaults to type 0 when clip_type is absent.
                int clipType = this.TryGetValueInt( KEYWORD.CLIP_TYPE, 0);
                lm.RequestTextFromClipboard(clipType);
            }
        }

        public void ExecuteForMigration()
        {
            string state = this.GetValueString(KEYWORD.STATE);
            if(string.Compare(state, "createmigrationkey") == 0)
            {
                string targetUrl = this.GetValueString(KEYWORD.URL);
                string url = null;
                // Always false, so the key request is made with is_post set to false.
                bool is_post = false;

                if(targetUrl != null){
                    url = targetUrl;   
                }
                // The url parameter is decoded again here, a second decode unless its value ended
                // in "url".
                url = WWW.UnEscapeURL(url); 

                ConnectMigrationController.GetInstance().RequestCreateMigrationKey(url, is_post, true);
            }
            else if(string.Compare(state, "getmigrationdata") == 0)
            {
                string key = this.GetValueString(KEYWORD.MIGRATION_KEY);
                // Without a migration key no request is made.
                if(!string.IsNullOrEmpty(key))
                {
                    ConnectMigrationController.GetInstance().RequestGetMigrationData(key, true);
                }
            }
        }

        /// <summary>
        /// Matches exact page names only; unknown pages do nothing.
        /// </summary>
        private void ExecuteForPage()
        {
            LayoutManager lm = LayoutManager.GetInstance();

            string page = this.GetValueString(KEYWORD.PAGE);

            if (string.Compare(page, "relogin") == 0)
            {
                // ログイン画面表示
                lm.OpenMainView( LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.EMPTY) );
                // "relogin" and "migration" do the same thing: clear to the empty layout, then
                // return the main step to LOGIN.
                GameManager.changeMainStep(GameManager.MAINSTEP.LOGIN);
            }
            else if (string.Compare(page, "migration") == 0)
            {
                // 引き継ぎ画面表示
                lm.OpenMainView( LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.EMPTY) );
                GameManager.changeMainStep(GameManager.MAINSTEP.LOGIN);
            }
            else if (string.Compare(page, "title") == 0)
            {
                lm.OpenMainView(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.TOP));
            }
            else if (string.Compare(page, "versionup") == 0)
            {
                lm.OpenMainView(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.UPGRADE));
            }
            else if (string.Compare(page, "maintenance") == 0)
            {
                // "maintenance" opens the same top layout as "title".
                lm.OpenMainView(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.TOP));
            }
        }

        /// <summary>
        /// Playing and downloading are independent, so one link can request both.
        /// </summary>
        private void ExecuteForBgmCommand()
        {
            var play_bgm = GetValueString(KEYWORD.PLAY_BGM);
            if (!string.IsNullOrEmpty(play_bgm))
            {
                Sound.GetInstance().ChangeBGMByName(play_bgm);
            }
            
            var download_bgm = GetValueString(KEYWORD.DOWNLOAD_BGM);
            // The diff parameter is shared by the BGM, SE and voice downloads; any value above 0
            // turns it on.
            bool diff = TryGetValueInt(KEYWORD.DIFF, 0) > 0;
            if (!string.IsNullOrEmpty(download_bgm))
            {
                System.Action<bool, string> end = GameManager.OnEndBgmDownload;
                // The path is "bgm/" + name + the asset bundle extension.
                // GameManager.OnEndBgmDownload receives the result; the 0 here is the value that
                // the voice download fills with pack_count.
                ResourceManager.DownloadNativeFile("bgm/" + download_bgm + AppConfig.AssetBundleExtension, end , true, 0, diff);
            }

        }

        private void ExecuteForSeCommand()
        {
            var download_se = GetValueString(KEYWORD.DOWNLOAD_SE);
            bool diff = TryGetValueInt(KEYWORD.DIFF, 0) > 0;
            if (!string.IsNullOrEmpty(download_se))
            {
                System.Action<bool, string> end = GameManager.OnEndSeDownload;
                // Same pattern as BGM under the "se/" folder, with its own completion handler.
                ResourceManager.DownloadNativeFile("se/" + download_se + AppConfig.AssetBundleExtension, end, true, 0, diff);
            }
        }

        /// <summary>
        /// Handles up to four independent voice actions in order: play, pack download, volume,
        /// delete.
        /// </summary>
        private void ExecuteForVoiceCommand()
        {
            // ボイス再生
            var play_voice = GetValueString(KEYWORD.PLAY_VOICE);
            if(!string.IsNullOrEmpty(play_voice))
            {
                float delay = 0;
                float volume = 1;

                int delay_param = TryGetValueInt(KEYWORD.DELAY, 0);
                // delay is in milliseconds: 1500 becomes 1.5 seconds. Zero, negative or
                // unparseable values (-1) keep 0.
                if(delay_param > 0) delay = delay_param / 1000.0f;                    

                int volume_param = TryGetValueInt(KEYWORD.VOLUME, 1);
                // Used as the multiplier itself, not a percentage: volume=1 gives 1.0. Zero, a
                // negative number or an unparseable value keeps the default of 1.
                if(volume_param > 0) volume = volume_param;

                int bgm_state = TryGetValueInt(KEYWORD.BGM_STATE, 0);
                // Any non-zero with_dl counts as true; an unparseable value gives -1, so it also
                // counts as true.
                bool with_dl = TryGetValueInt(KEYWORD.WITH_DL, 0) != 0;

                // When the voice file is not local and with_dl is set, the voice is downloaded and
                // GameManager.OnEndVoiceSingleDownloadWithPlay receives the result, so playback is
                // left to that handler.
                if(with_dl && !Sound.GetInstance().HasVoiceFile(play_voice))
                {
                    string file_name = "voice/single/"+play_voice + AppConfig.AssetBundleExtension;
                    // Skips starting a second download of the same single-voice file.
                    if(!ResourceManager.IsDownloadingNativeFile(file_name))
                        ResourceManager.DownloadNativeFile(file_name, GameManager.OnEndVoiceSingleDownloadWithPlay, true, 0, false);
                }
                else
                {
                    Sound.GetInstance().PlayVoice(play_voice, delay, volume, bgm_state, true);
                }
            }

            // ボイスダウンロード
            var download_voice = GetValueString(KEYWORD.DOWNLOAD_VOICE);
            bool diff = TryGetValueInt(KEYWORD.DIFF, 0) > 0;
            if(!string.IsNullOrEmpty(download_voice))
            {
                int pack_count = TryGetValueInt(KEYWORD.PACK_COUNT, 0); // パックの数
                System.Action<bool, string> end = GameManager.OnEndVoiceDownload;
                // Voice packs are ".zip" files under "voice/", not asset bundles. pack_count
                // (default 0) is passed on to the downloader.
                ResourceManager.DownloadNativeFile("voice/"+download_voice+".zip", end, true, pack_count, diff);
            }

            // volumeチェンジ
            int voice_volume = TryGetValueInt(KEYWORD.VOLUME_VOICE, -1);
            if(voice_volume >= 0)
            {
                // Percent to a 0..1 scale without the offset used for BGM and SE: 80 gives 0.8.
                float vol = ((float)voice_volume) / 100;
                Sound.GetInstance().SetVolumeVoice(vol);
                LayoutManager.GetInstance().OpenMainView(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.MENU_SETTING));
            }

            // ボイス削除
            var delete_voice = GetValueString(KEYWORD.DELETE_VOICE);
            // Any non-empty value triggers the delete. It clears the stored voice files, the sound
            // cache and the download info list, then shows a confirmation dialog.
            if(!string.IsNullOrEmpty(delete_voice))
            {
                StorageCache.DeleteByType(StorageCache.TYPE_VOICE);
                Sound.GetInstance().ClearVoiceCache();
                FileDownLoadInfoList.RemoveVoiceFileInfo();
                NativeDialogBox.MessageBox(string.Empty,"ボイスファイル削除しました");
            }

        }
        /// <summary>
        /// Handles every state not claimed by Execute's earlier tests. The state is matched exactly
        /// or by prefix, and unknown states do nothing.
        /// </summary>
        private void ExecuteForOther()
        {
            LayoutManager lm = LayoutManager.GetInstance();

            string state = this.GetValueString(KEYWORD.STATE);
           
            if (string.Compare(state, "webnetworkerror") == 0)
            {
                // ネットワーク接続エラー表示
                lm.OpenAlert(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.NETWORK_ERROR));
            }
            // 開発用コマンド
            else if (string.Compare(state, "cacheclear") == 0)
            {
                // キャッシュ
                lm.OpenIndicator();
                // Clears the web cache and the stored card files, then drops the "card/" size
                // entries and saves the table so it stays in step with the deleted files.
                lm.ClearWebCache();
                StorageCache.DeleteByType(StorageCache.TYPE_CARD);
                FileImageSizeTable.PartialMatchDel("card/");
                FileImageSizeTable.Save();

                // The confirmation dialog appears only when message is a positive integer.
                int message = this.TryGetValueInt( KEYWORD.MESSAGE , 0 );
                if (message > 0)
                {
                    NativeDialogBox.MessageBox(string.Empty, "キャッシュクリアしました");
                }
                 
            }
            else if (string.Compare(state, "pushreject") == 0)
            {
                // localpush=0 sets isLocalReject to 1, and any other integer sets it to 0. A
                // non-integer value makes int.Parse throw.
                if (this.CmdKeywordHash.ContainsKey(KEYWORD.LOCALPUSH))
				{
					int state2int = int.Parse(this.GetValueString(KEYWORD.LOCALPUSH));

					int reciveNotification;

					if (state2int == 0)
					{
						reciveNotification = 1;
					}
					else
					{
						reciveNotification = 0;
					}

					AppNotificationConfigs.isLocalReject = reciveNotification;
				}

                // Runs whether or not localpush was given, so the current settings are always sent
                // before the reload.
                AppLocalNotification.sendStateCookie();

                lm.Reload();
            }
            else if (string.Compare(state, "capture") == 0)
            {
                // # カメラ呼び出し
                LayoutManager.ReceiveCapture();
            }

            else if (string.Compare(state, "movie") == 0)
            {
                // ムービー再生
                lm.HideBackButton();
                // Hides the back button before the movie starts.
                Movie.playMovie();
            }
            else if (string.Compare(state, "download_clear") == 0)
            {
                // ダウンロードコンテンツ全破棄
                StorageCache.DeleteAll();
            }
            
            
            else if (state.IndexOf("layout_mode_") == 0)
            {
                string question = this.GetValueString(KEYWORD.URL);

                // "layout_mode_2" gives mode 2; text that is not an integer leaves the layout
                // unchanged.
                string strMode = state.Replace("layout_mode_", string.Empty);                  
                int mode = 0;
					
				if (int.TryParse(strMode,out mode))
				{
                    // # メニュー画面からのレイアウト変更
                    if (!string.IsNullOrEmpty(question) && question.Equals("menu"))
                    {
                        lm.ChangeViewModeDelay(mode, 0.2f, LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.MENU_SETTING));
                    }
                    // # それ以外からのレイアウト変更
					else
					{
						lm.ChangeViewModeDelay(mode, 0.2f);
					}
				}
            }

            // # アカウント連結画面を開く
            else if (string.Compare(state, "account_browser") == 0)
            {
                // The values are appended without escaping, so they must already be valid in a
                // URL.
                string url = "http://sr.browserto.localhost:" + AppConfig.GetDomain();
                url += "/account_bridge?platform=" + AppConfig.GetPlatformFolderName();
                url += "&domain=" + AppConfig.GetShareDomain();
                url += "&opensocial_viewer_id=" + Controller.LoginID;
                url += "&connect_session_token=" + Controller.ConnectSessionID;
                url += "&uuid=" + NativeSystemInfo.GetInstance().GetUUID();
                lm.OpenMainView(url);
            }
            else if (string.Compare(state, "open_indicator") == 0)
            {
                lm.OpenIndicator();
            }
            else if (string.Compare(state, "close_indicator") == 0)
            {
                lm.CloseIndicator();
            }
            else if (string.Compare(state, "native_dialog") == 0)
            {
                string jsonString = this.GetValueString(KEYWORD.MESSAGE);

                // A new GameObject is created on each call, and its NativeDialogController parses
                // the JSON carried in the message parameter.
                GameObject obj = new GameObject();
                NativeDialogController ndc = obj.AddComponent<NativeDialogController>();
                ndc.parse(jsonString);
            }
            else if (string.Compare(state, "togglehardaccel") == 0)
            {
                AndroidHal.GetInstance().Toggle();
                // Reopens the settings menu so it shows the toggled state.
                lm.OpenMainView(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.MENU_SETTING));
            }
            else if (state.IndexOf("screen_full_") == 0)
            {
                // save starts from the current mode, so "screen_full_save" alone stores the
                // present setting.
                int save = Screen.fullScreen ? 1 : 0;
                // Searches the whole state text: "screen_full_on_save" turns full screen on and
                // also saves.
                if (state.IndexOf("_on") != -1)
                {
                    Screen.fullScreen = true;
                    save = 1;
                    // The cookie mirrors the new mode to the web view.
                    lm.PutCookie("sr-hardscreenfull=1");
                }
                else if (state.IndexOf("_off") != -1)
                {
                    Screen.fullScreen = false;
                    save = 0;
                    lm.PutCookie("sr-hardscreenfull=0");
                }
                if (state.IndexOf("_save") != -1)
                {
                    // Stores 1 or 0 under "Screen_Full", saves it, then refreshes the view mode
                    // with the settings menu.
                    SyterelPlayerPrefs.SetInt("Screen_Full", save);
                    SyterelPlayerPrefs.Save();
                    lm.UpdateViewModeDefaultDelay(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.MENU_SETTING));
                }
            }
                

        }

        /// <summary>
        /// Dispatches on the button parameter and is called separately from Execute. An absent
        /// button matches nothing: string.Compare treats null as smaller than any text, so none of
        /// the equality tests hold.
        /// </summary>
        public void ExecuteForButton()
        {
            LayoutManager lm = LayoutManager.GetInstance();

            string button = this.GetValueString(KEYWORD.BUTTON);
                
            if (string.Compare( button, "url") == 0)
            {
                //リアルタイムスロットのみの不正対策
                string bridgeKey = GameManager.bridgeKey;
                // Removes "?bk=<bridgeKey>" and "&bk=<bridgeKey>" from the target URL. For
                // example, "a?bk=K&x=1" with key K becomes "a&x=1".
                string redirectUrl = this.GetValueString(KEYWORD.URL).Replace("?bk="+bridgeKey,string.Empty).Replace("&bk="+bridgeKey,string.Empty);
                
                SephiNguiFooter.CloseSubMenu();
                // Closes the footer submenu and toggles the layout submenu before opening the new
                // page.
                lm.ToggleSubMenu();
                lm.OpenMainView(LayoutUrl.GetUrl(redirectUrl));
            }
            else if (button != null && button.StartsWith("footer_menu_"))
            {
                // The button name itself, for example "footer_menu_x", is mapped to a URL. An
                // empty result opens nothing.
                string footerMenuUrl = SephiNguiFooter.GetFooterMenuUrl(button);
                if (!string.IsNullOrEmpty(footerMenuUrl))
                {
                    lm.OpenMainView(LayoutUrl.GetUrl(footerMenuUrl));
                }
            }
            else if (string.Compare(button, "goback") == 0)
            {
                lm.GoBack();
            }
            else if (string.Compare(button, "ApplicationQuit") == 0)
            {
                Application.Quit();
            }
            else if (string.Compare(button, "ha_on") == 0)
            {
                // The three "ha_" buttons set the hardware acceleration state directly, in
                // contrast to the togglehardaccel state, which flips it.
                AndroidHal.GetInstance().On();
            }
            else if (string.Compare(button, "ha_off") == 0)
            {
                AndroidHal.GetInstance().Off();
            }
            else if (string.Compare(button, "ha_nonsupport") == 0)
            {
                AndroidHal.GetInstance().Nonsupport();
            }

        }

        //---
        // Value
        //---

        public bool GetValueBool(KEYWORD word)
        {
            // Only the exact text "1" is true; "true", "yes" or "2" all give false, as does an
            // absent key.
            if (!this.CmdKeywordHash.ContainsKey(word))
            {
                return false;
            }

            string value = this.CmdKeywordHash[word];

            if (value.CompareTo("1") == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        public bool TryGetValueBool(KEYWORD word, bool defaultValue)
        {
            // The default applies only when the key is absent; a present value other than "1"
            // still gives false.
            if (!this.CmdKeywordHash.ContainsKey(word))
            {
                return defaultValue;
            }

            return this.GetValueBool(word);
        }

        /// <summary>
        /// Returns -1 both for an absent key and for an unparseable value, so callers cannot tell
        /// these apart from a real -1.
        /// </summary>
        public int GetValueInt(KEYWORD word)
        {
            if (!this.CmdKeywordHash.ContainsKey(word))
            {
                return - 1;
            }

            string value = this.CmdKeywordHash[word];

            int result;
            if (int.TryParse(value, out result))
            {
                return result;
            }
            else 
            {
                return -1;
            }
        }
		public int TryGetValueInt(KEYWORD word, int defaultValue)
		{
			// The default applies only when the key is absent. "delay=abc" returns -1, not the
			// default, which is why callers test for > 0 or >= 0.
			if (!this.CmdKeywordHash.ContainsKey(word))
			{
				return defaultValue;
			}
			
			return this.GetValueInt(word);
		}

        public string GetValueString(KEYWORD word)
        {
            // Null means absent; a key given as "key=" returns "".
            if (!this.CmdKeywordHash.ContainsKey(word))
            {
                return null;
            }

            return this.CmdKeywordHash[word];
        }
		public string TryGetValueString(KEYWORD word, string defaultValue)
		{
			if (!this.CmdKeywordHash.ContainsKey(word))
			{
				return defaultValue;
			}
			
			return this.GetValueString(word);
		}

        private void AddValue(KEYWORD word, string val, string keyStr = null)
        {
            // Overwrites any earlier value, so for a repeated key the last value wins.
            if (this.CmdKeywordHash.ContainsKey(word))
            {
                this.CmdKeywordHash.Remove(word);

            }
            this.CmdKeywordHash.Add(word, val);

            // Mirrors the value under the link's own key name so native scenes receive recognised
            // parameters as well; a null or empty keyStr skips the mirror.
            if (!string.IsNullOrEmpty(keyStr))
            {
                if (this.CmdKeywordParams.ContainsKey(keyStr))
                {
                    this.CmdKeywordParams.Remove(keyStr);
                }
                this.CmdKeywordParams.Add(keyStr, val);
            }
        }
    }
}
