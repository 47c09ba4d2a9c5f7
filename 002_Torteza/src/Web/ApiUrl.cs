/*
 * Turns an API_ID into a URL by using the enum value as an index into ApiAddress and joining that
 * path to a domain. GetUrl takes the domain and HTTP prefix from Torteza.AppConfig. GetConnectUrl
 * and GetApiConnectUrl take the domain from RalviVo.ConnectPlatform for the current build target.
 * Any entry that already contains the configured HTTP prefix is returned unchanged by all three.
 */
using System;


namespace Web
{
    public static class ApiUrl
    {
        public enum API_ID
        {
            NONE = 0,
            SEPHI_SESSION_INFO,
            SEPHI_RECOVERY_INFO,
            SEPHI_NOTICEBOARD_INFO,
            SEPHI_BOOT,

            CONNECT_LOGIN,
            CONNECT_NEWLOGIN,
            CONNECT_EXISTLOGIN,
            CONNECT_DEBUGLOGIN,
            CONNECT_REGIST_NOTIFICATION,
            CONNECT_REGIST_NOTIFICATION_AMAZON,
            CONNECT_TOUCH_NOTIFICATION,
            CONNECT_GET_PROFILE,
            CONNECT_EDIT_PROFILE,
            CONNECT_CREATE_MIGRATION_KEY,
            CONNECT_GET_MIGRATION_DATA,
            CONNECT_TWITTER_POST,
            CONNECT_TWITTER_IS_EXITS,
            CONNECT_TWITTER_FETCH,

            IMAGE_TWITTER_POST,
            NOTICE_INFO_GET,

            CATALOG_LIST,
            CATALOG_CARD_IMAGE,
            CATALOG_CARD_DETAIL,
            FOOTER_BADGE,

            QUEST_EXECUTE,
            EVENT_RAID_BOSS_DUNGEON_EXECUTE,
            EVENT_DUNGEON_EXECUTE,
            EVENT_MISSION_EXECUTE,

            BOX_GACHA,

            END,
        }

        /// <summary>
        /// Each entry sits at its API_ID's numeric value, 31 in all from NONE (0) to END (30),
        /// which maps to "agreement.json". An enum member added without an entry at the same
        /// position shifts every later id onto the wrong path. NONE and CONNECT_EXISTLOGIN have
        /// empty entries.
        /// </summary>
        private static readonly string[] ApiAddress = new string[]{
			string.Empty,
            "session-info-api",
            "recovery-info-api",
            "noticeboard-info-api",
            "native-app/boot-api",

			"ja/index.php?branchId=Relay&leafId=EncodeAuth",
            "ja/index.php?branchId=Relay&leafId=ManualRegisterFromApplication",
            string.Empty,
            "ja/index.php?branchId=Relay&leafId=AuthForApplication",
            "index_api.php?branchId=ApplicationApi&leafId=PushRegister",
            "index_api.php?branchId=ApplicationApi&leafId=PushRegisterForAdm",
            "index_api.php?branchId=SurveyLoggerApi&leafId=Push",
            "index_api.php?branchId=ConnectApi&leafId=GetProfile",
            "index_api.php?branchId=ConnectApi&leafId=EditProfile",
            "index_api.php?branchId=ConnectApi&leafId=CreateMigrationKey",
            "index_api.php?branchId=ConnectApi&leafId=GetMigrationData",
            "index_api.php?branchId=OS_TwitterApi&leafId=PostFeedApp",
            "index_api.php?branchId=OS_TwitterApi&leafId=ExistsAccessToken",
            "ja/index.php?branchId=Cooperate&leafId=CooperateStartTwitter",
            "web-service_twitter-api/post",
            "native-app/notice-api",

            "unity-api_catalog/info",
            "unity-api_catalog/card-image",
            "unity-api_catalog/card-detail",
            "unity-api_info/badge",

            "unity-api_quest/execute",
            "unity-api_event-quest/raidboss",
            "unity-api_event-quest/dungeon",
            "unity-api_event-quest/mission",

            "unity-api_gacha/box-gacha",


            "agreement.json",
        };


        public static string GetUrl(API_ID apiID)
        {
            string result = string.Empty;

            // The cast gives the array index directly, so an id outside 0 to 30 throws
            // IndexOutOfRangeException.
            string url = ApiAddress[(int)apiID];

            // IndexOf finds the prefix anywhere in the entry, not only at its start; -1 means it
            // is absent, so the domain is added in front.
            if (-1 == url.IndexOf(Torteza.AppConfig.GetHttp()))
            {
                string domain = Torteza.AppConfig.GetDomain();

                // Example: CATALOG_LIST gives GetHttp() + GetDomain() + "/unity-api_catalog/info".
                result = Torteza.AppConfig.GetHttp() + domain + "/" + url;
            }
            else
            {
                result = url;
            }

            return result;
        }

        public static string GetConnectUrl(API_ID apiID)
        {
            string result = string.Empty;

            string url = ApiAddress[(int)apiID];

            if (-1 == url.IndexOf(Torteza.AppConfig.GetHttp()))
            {
                // The domain comes from ConnectDomainList for the current BuildTarget, passed
                // through GetConnectDomain; unlike GetUrl, no HTTP prefix is added here.
                string domain = RalviVo.ConnectPlatform.GetConnectDomain(Torteza.AppConfig.ConnectDomainList[Torteza.AppConfig.BuildTarget]);

                result = domain + "/" + url;
            }
            else
            {
                result = url;
            }

            return result;
        }

        public static string GetApiConnectUrl(API_ID apiID)
        {
            string result = string.Empty;

            string url = ApiAddress[(int)apiID];

            if (-1 == url.IndexOf(Torteza.AppConfig.GetHttp()))
            {
                // Same as GetConnectUrl, except that the domain comes from GetApiConnectDomain.
                string domain = RalviVo.ConnectPlatform.GetApiConnectDomain(Torteza.AppConfig.ConnectDomainList[Torteza.AppConfig.BuildTarget]);

                result = domain + "/" + url;
            }
            else
            {
                result = url;
            }
            
            return result;
        }
    }
}
