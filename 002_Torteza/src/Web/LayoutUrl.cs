/*
 * Turns screen ids and relative paths into full URLs, and takes URLs apart again. LayoutUrl.GetUrl
 * looks an id up in networkUrlList and adds the configured HTTP prefix and domain; an id missing
 * there is passed to LocalUrl. LocalUrl maps such ids to Android asset pages, cached HTML files or
 * relative view paths, each with a .html suffix. The controller, action and GET-parameter helpers
 * parse only URLs that start with the configured HTTP prefix and give empty results for any other
 * URL. RecoveryInfoApiUrl checks a URL against a fixed list of path fragments.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Web
{
    public static class LayoutUrl
    {
        /// <summary>
        /// GetUrl resolves an id through networkUrlList first and LocalUrl's table second, so an id
        /// needs an entry in one of them.
        /// </summary>
        public enum PARTS_URL
        {
            TOP,

            MYPAGE,
            QUEST_AREA_LIST,
            PARTHER,
            GACHA,
            COMMUNITY,

            MENU,

            FOOTER_BANNER,

            MAINTENANCE,
            UPGRADE,
            SERVER_ERROR,

            ACHIEVEMENT,
            MYPAGE_PARTNER_ACTION_AND_GREETING,
            SHOP_POINT_ITEM_LIST,
            INFO,
            MENU_SETTING,
            ACCOUNT_TRANSFER_PREPARE,

            INDICATOR,

            CONNECT_PAYMENT,

            DEBUG_PAYMENT_RESULT,

            CONNECT_ERROR,
            CONNECT_MAINTENANCE,
            CONNECT_VERSIONUP,
            CONNECT_UNLAWFULACCESS,
            CONNECT_SESSIONERROR,

            API_TIMEOUT,
            NETWORK_ERROR,

            CAPTURE_IOS_OK,
            CAPTURE_IOS_ERROR,
            CAPTURE_ANDROID_OK,
            CAPTURE_ANDROID_ERROR,

            MIGRATION_OK,
            MIGRATION_ERROR,

            EMPTY,
            DIRECT,

            TUTORIAL_DOWNLOAD_VOICE,

            HELP_CATALOG,

            STORY,
            PROFILE,
            MONTYLY,
        }

        /// <summary>
        /// Holds paths relative to the configured domain; GetUrl adds the leading slash when an
        /// entry lacks one.
        /// </summary>
        private static Dictionary<PARTS_URL, string> networkUrlList = new Dictionary<PARTS_URL, string>()
        {
            {PARTS_URL.TOP,                                 "top"},

            {PARTS_URL.MYPAGE,                              "mypage" },
            {PARTS_URL.QUEST_AREA_LIST,                     "quest/area-list"},
            {PARTS_URL.PARTHER,                             "card"},
            {PARTS_URL.GACHA,                               "gacha"},
            {PARTS_URL.COMMUNITY,                           "topic"},

            {PARTS_URL.FOOTER_BANNER,                       "menubanner"},

            {PARTS_URL.MAINTENANCE,                         "maintenance"},
            {PARTS_URL.UPGRADE,                             "error/upgrade"},
            {PARTS_URL.SERVER_ERROR,                        "error/error"},

            {PARTS_URL.ACHIEVEMENT,                         "achievement"},
            {PARTS_URL.MYPAGE_PARTNER_ACTION_AND_GREETING,  "mypage/partner-action-and-greeting"},
            {PARTS_URL.SHOP_POINT_ITEM_LIST,                "shop/point-item-list" },
            {PARTS_URL.INFO,                                "info"},
            {PARTS_URL.MENU_SETTING,                        "menu/setting"},
            {PARTS_URL.ACCOUNT_TRANSFER_PREPARE,            "account_transfer-prepare"},

            {PARTS_URL.TUTORIAL_DOWNLOAD_VOICE,             "native-app/download-tutorial-voice"},

            {PARTS_URL.HELP_CATALOG,                        "help/catalog2" },
            {PARTS_URL.STORY,                               "story/collect"},
            {PARTS_URL.PROFILE,                             "profile/show"},

            {PARTS_URL.MONTYLY,                             "monthly/index"},
        };

        /// <summary>
        /// 作業用Dictionary
        /// </summary>
        private static Dictionary<string, string> workGetParams = new Dictionary<string, string>();

        /// <summary>
        /// フルURL取得
        /// </summary>
        public static string GetUrl(PARTS_URL id)
        {
            string url = null;

            string urlConst = null;

            // Checking ContainsKey before indexing avoids the KeyNotFoundException a missing id
            // would raise; for an id only LocalUrl knows, urlConst stays null.
            if (networkUrlList.ContainsKey(id)) urlConst = networkUrlList[id];

            if (urlConst == null)
            {
                // Local ids such as INDICATOR come back as a .html page path from LocalUrl, not as
                // a web address.
                url = LocalUrl.GetLocalUrl(id);
            }
            else
            {
                string domain = Torteza.AppConfig.GetDomain();
                string http = Torteza.AppConfig.GetHttp();
                // An entry that doesn't start with the prefix is treated as relative. Example:
                // QUEST_AREA_LIST "quest/area-list" becomes GetHttp() + GetDomain() +
                // "/quest/area-list".
                if (urlConst.IndexOf(http) != 0)
                {
                    if (urlConst.IndexOf("/") != 0)
                    {
                        urlConst = "/" + urlConst;
                    }
                    url = http + domain + urlConst;
                }
                else
                {
                    url = urlConst;
                }
            }

            return url;
        }

        /// <summary>
        /// フルURL取得
        /// </summary>
        public static string GetUrl(string url)
        {
            string fullUrl = string.Empty;

            // Percent-escapes are decoded first, so an escaped path such as "%2Fmypage" is checked
            // as "/mypage".
            url = WWW.UnEscapeURL(url);

            string domain = Torteza.AppConfig.GetDomain();
            string http = Torteza.AppConfig.GetHttp();
            // Only a prefix at the very start counts; anything else is treated as a path on the
            // configured domain, so "mypage" becomes GetHttp() + GetDomain() + "/mypage".
            if (url.IndexOf(http) == 0)
            {
                fullUrl = url;
            }
            else
            {
                if(url.IndexOf("/") != 0)
                {
                    url = "/" + url;
                }
                fullUrl = http + domain + url;
            }

            return fullUrl;
        }

        /// <summary>
        /// サーバー側コントローラ名取得
        /// </summary>
        public static string GetServerControllerName(string url)
        {
            if (string.IsNullOrEmpty(url)) return string.Empty;

            string domain = Torteza.AppConfig.GetDomain();
            string http = Torteza.AppConfig.GetHttp();

            if (url.IndexOf(http) == 0)
            {
                string api_server = http + domain + "/";

                // Replace removes every occurrence of the scheme-and-domain prefix, leaving for
                // example "quest/execute?x=1".
                string api_name = url.Replace(api_server, string.Empty);

                int par_idx = api_name.IndexOf('/');
                if (0 <= par_idx)
                {
                    // The controller is the first path segment: "quest/execute?x=1" gives "quest".
                    api_name = api_name.Substring(0, par_idx);
                    return api_name;
                }

                // Without a slash the name ends at the query: "mypage?x=1" gives "mypage", and a
                // bare "mypage" is returned whole.
                int par_idx2 = api_name.IndexOf('?');
                if (0 <= par_idx2)
                {
                    api_name = api_name.Substring(0, par_idx2);
                }
                return api_name;

            }

            // A URL that doesn't start with the configured prefix gives an empty name.
            return string.Empty;
        }

        /// <summary>
        /// サーバー側アクション名を取得
        /// </summary>
        public static string GetServerActionName(string url)
        {
            if (string.IsNullOrEmpty(url)) return string.Empty;

            string domain = Torteza.AppConfig.GetDomain();
            string http = Torteza.AppConfig.GetHttp();

            if (url.IndexOf(http) == 0)
            {
                string api_server = http + domain + "/";

                string api_name = url.Replace(api_server,string.Empty);

                // The action is the segment after the controller: "quest/execute?x=1" gives
                // "execute".
                int par_idx = api_name.IndexOf('/');
                if (0 <= par_idx)
                {
                    api_name = api_name.Substring(par_idx + 1);
                    // The action ends at the next '/' or '?', so "quest/execute/3" also gives
                    // "execute".
                    int end_idx = api_name.IndexOfAny(new char[] { '/', '?' });
                    if (0 <= end_idx)
                    {
                        api_name = api_name.Substring(0, end_idx);
                    }
                    return api_name;
                }

                // When the URL has no slash after the domain, its only segment is returned as the
                // action: "mypage?x=1" gives "mypage".
                int par_idx2 = api_name.IndexOf('?');
                if (0 <= par_idx2)
                {
                    api_name = api_name.Substring(0,par_idx2);
                }
                return api_name;

            }

            return string.Empty;
        }

        /// <summary>
        /// 指定URLに含まれているHTTPのGETパラメータ情報を取得する
        /// </summary>
        public static Dictionary<string, string> GetHttpGetParams(string url)
        {
            // Every call clears, refills and returns the same shared dictionary, so an earlier
            // result changes on the next call; copy it if it must be kept.
            workGetParams.Clear();

            if (string.IsNullOrEmpty(url)) return workGetParams;

            if (url.IndexOf(Torteza.AppConfig.GetHttp()) == 0)
            {
                // Only the text between the first '?' and any later '?' is parsed.
                var urlSplit0 = url.Split(new char[] { '?' });
                if (urlSplit0.Length > 1)
                {
                    var getParamSplit0 = urlSplit0[1].Split(new char[] { '&' });

                    foreach (string gp in getParamSplit0)
                    {
                        var getParamSplit1 = gp.Split(new char[] { '=' });

                        // A pair must split into exactly two parts, so "flag" and "a=b=c" are
                        // dropped; values are not unescaped.
                        if (getParamSplit1.Length == 2)
                        {
                            // On a repeated key the first value wins: "?a=1&b=2&a=3" gives a=1 and
                            // b=2.
                            if (!workGetParams.ContainsKey(getParamSplit1[0]))
                            {
                                workGetParams.Add(getParamSplit1[0], getParamSplit1[1]);
                            }
                        }
                    }
                }
            }

            return workGetParams;
        }
    }

    /// <summary>
    /// Holds the ids that LayoutUrl.GetUrl falls back to when networkUrlList has no entry.
    /// </summary>
    public static class LocalUrl
    {
        /// <summary>
        /// Paths starting "assets/" become Android asset pages; the "view/" paths match neither
        /// rewrite in GetLocalUrlByString and stay relative.
        /// </summary>
        private static Dictionary<LayoutUrl.PARTS_URL, string> localUrlList = new Dictionary<LayoutUrl.PARTS_URL, string>
        {
            {LayoutUrl.PARTS_URL.INDICATOR,                     "view/indicator"},
            {LayoutUrl.PARTS_URL.CONNECT_PAYMENT,               "view/connectpayment"},
            {LayoutUrl.PARTS_URL.CONNECT_ERROR,                 "assets/connect_error"},
            {LayoutUrl.PARTS_URL.CONNECT_MAINTENANCE,           "assets/maintenance"},
            {LayoutUrl.PARTS_URL.CONNECT_VERSIONUP,             "assets/versionup"},
            {LayoutUrl.PARTS_URL.CONNECT_UNLAWFULACCESS,        "assets/unlawful_access_title"},
            {LayoutUrl.PARTS_URL.CONNECT_SESSIONERROR,          "assets/session_error"},
            {LayoutUrl.PARTS_URL.NETWORK_ERROR,                 "assets/network_error"},
            {LayoutUrl.PARTS_URL.CAPTURE_IOS_OK,                "assets/capture_ios_ok"},
            {LayoutUrl.PARTS_URL.CAPTURE_IOS_ERROR,             "assets/capture_ios_error"},
            {LayoutUrl.PARTS_URL.CAPTURE_ANDROID_OK,            "assets/capture_android_ok"},
            {LayoutUrl.PARTS_URL.CAPTURE_ANDROID_ERROR,         "assets/capture_android_error"},
            {LayoutUrl.PARTS_URL.MIGRATION_OK,                  "assets/migration_ok"},
            {LayoutUrl.PARTS_URL.MIGRATION_ERROR,               "assets/migration_error"},
            {LayoutUrl.PARTS_URL.API_TIMEOUT,                   "assets/api_timeout"},
            {LayoutUrl.PARTS_URL.EMPTY,                         "assets/empty"},
        };


        /// <summary>
        /// ローカルUrl取得
        /// </summary>
        public static string GetLocalUrl(LayoutUrl.PARTS_URL id)
        {
            string url = null;

            if (localUrlList.ContainsKey(id)) url = localUrlList[id];

            url = GetLocalUrlByString(url);

            return url;
        }

        /// <summary>
        /// ローカルUrlを指定して取得
        /// </summary>
        public static string GetLocalUrlByString(string urlString)
        {
            //パスを取得
            string localPath = Torteza.Resource.ResourceManager.GetCachePath();

            //共通部分の設定
            urlString = urlString.Replace("assets/", "file:///android_asset/");

            urlString = urlString.Replace("html/", "file://"+localPath+"html/");

            // The suffix is always added, so callers pass names without .html.
            urlString += ".html";

            return urlString;
           
        }
    }
        
    public static class RecoveryInfoApiUrl
    {
        /// <summary>
        /// ぷるぷる通信を判定する対象URL
        /// </summary>
        private static string[] matchUrlList = new string[]
        {
            "/quest/execute",
            "/levelup/level-up-animation",
            "/quest-area-boss/execute",
            "/event_raid-boss/execute-battle",
            "/raid-boss/battle-animation",
            "/recovery/execute",
            "/event_dungeon/execute",
            "/event_raid-boss-dungeon/execute",
            "/event_raid-boss/execute-battle",
            "/event_team-raid-boss-dungeon/execute",
            "/event_team-raid-boss/execute-battle",
            "/event_mission/execute",
            "/event_mission/execute-battle",
            "/account_transfer",
            "/recovery/result",
            "/extra-ability",
            "/gather/effect-harvest",
            "/gather/harvest-get",
            "/present",
            "/mypage",
            "/invite",
            "/affiliate_hakuoki",
            "/quest",
            "/buildup",
            "/story/play",
        };

        /// <summary>
        /// ぷるぷる通信のURLかどうか
        /// </summary>
        public static bool IsRecoveryUrl(string url)
        {
            // Matching is by substring anywhere in the URL, and the first hit returns true. So
            // "/quest" alone matches "/quest/execute" and "/quest-area-boss/execute", and
            // "/mypage" matches "/mypage/partner-action-and-greeting".
            foreach (var urlStr in matchUrlList)
            {
                if (url.Contains(urlStr))
                {
                    return true;
                }
            }
            // A URL containing none of the fragments, including an empty one, returns false.
            return false;
        }
    }
}
