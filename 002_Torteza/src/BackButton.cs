/*
 * Keeps a stack of requested URLs and a back URL, and turns the Android Escape key into either a
 * back navigation or a quit dialog. decideBackURL runs on each URL request: it chooses backURL,
 * clears the history unless the target is a help subpage, then pushes the URL with its bk
 * parameters stripped. GoBack opens backURL in the main web view and pops the newest entry. Update
 * polls the key each frame and calls GoBack only in the GAMEUPDATE step, when the main view is
 * idle.
 */
using System.Collections.Generic;
using Gui;
using UnityEngine;
using Torteza;

public class BackButton
{
    // Swiffy遷移時に記録しないようにする。
    public bool isSwiffyContents = false;
    /// <summary>
    /// Used as a stack: the last element is the most recently requested URL, so during a request it
    /// still holds the page being left.
    /// </summary>
    public List<string> historyUrlStack = new List<string>();

    // 戻る先URL。戻る先がない場合はnullが入る。
    public string backURL { get; private set; }

    /// <summary>
    /// Read by Update for loading state and the last URL; GoBack instead calls
    /// LayoutManager.GetInstance().
    /// </summary>
    private LayoutManager lm = null;


    // 戻り先URLを制御
    // $本来の使用方針： URL記録用の不定長配列を用意しておき、 　　                       …①
    //                   　　　　　　　　　　　　　　URL要求の度に配列に積んでいき、  …②
    //                   　　　　　　　　　　　　　　「戻る」押下のたびにpopし、       …③
    //                   　　　　　　　　　　　　　　画面遷移を繰り返し遡っていく。   …④
    public void decideBackURL(string url)
    {
        // Reset on every request, so a back target never carries over unless one of the branches
        // below sets it again.
        backURL = string.Empty;

        // わざわざ戻り先を決めるタグのパラムがあるならそれを採用
        var appBackParam = this.GetAppBackParam(url);

        // Help表示は特殊なので、開くために引数に与えられてきたurlが
        // アップ指定であろうと、委譲によるbk指定であろうとすべて無効にし
        // ひとつ前に戻る
        if (HasHelpUrl(url))
        {
            // For a help subpage the top entry is the page the help was opened from, because the
            // help URL itself is pushed only after this branch.
            if (historyUrlStack.Count > 0)
            {
                backURL = historyUrlStack[historyUrlStack.Count - 1];
            }
            else
            {
                backURL = string.Empty;
            }
        }
        else if(!string.IsNullOrEmpty(appBackParam))
        {
            // An explicit app_back value wins and also drops the history, so later help pages
            // count back from this page only.
            backURL = appBackParam;
            this.historyUrlStack.Clear();
        }
        else
        {
            this.historyUrlStack.Clear();
        }

        string cleanURL = RemoveBkParam(url);
        // Pushed after the back target is chosen, so the top of the stack is always the current
        // page once this returns.
        historyUrlStack.Add(cleanURL);
    }

    public void GoBack()
    {
        if (string.IsNullOrEmpty(this.backURL) == false)
        {
            LayoutManager.GetInstance().OpenMainView(backURL, false, null);
        }

        // Pops even when backURL is empty, keeping the stack in step with each Escape press.
        if(historyUrlStack.Count >= 1)
        {
            historyUrlStack.RemoveAt(historyUrlStack.Count - 1);
        }
    }

    public BackButton(LayoutManager lm){
        this.lm = lm;
    }

    /// <summary>
    /// Checked in array order and the first prefix match wins; a path equal to an entry counts as
    /// already at the top.
    /// </summary>
    static private readonly string[] backPath =
        new string[] {
        "/menu/setting", 
        "/help",
        "/special",
        "/treasure", 
        "/shop", 
        "/present", 
        "/card", 
        "/gather", 
        "/raid-boss", 
        "/partner/list-partner", 
        "/catalog", 
        "/quest",
        "/buildup", 
        "/gacha",
        "/mypage"};

    /// <summary>
    /// Exact-path overrides that searchParentPath checks before the prefix list, e.g.
    /// "/warehouse/list" gives "/gather".
    /// </summary>
    static private readonly Dictionary<string, string> backPathIrregular =
        new Dictionary<string, string> {
        { "/info/admin-info", "/top" },
        { "/info/", "/top" },
        { "/name-change/top", "/menu/setting" },
        { "/warehouse/list", "/gather" },
        { "/warehouse/help", "/gather" },
        { "/warehouse", "/gather" },
        { "/shop/buy-confirm", "/gacha" }
    };

        
    public void Update() 
    {
		if (Input.GetKeyDown(KeyCode.Escape)) 
        {
			if(GameManager.MainStep == GameManager.MAINSTEP.GAMEUPDATE)
            {
				if (lm.IsLoading (WebView.WEBVIEW_MAIN)) 
					return;

                // The top page or an unfinished tutorial has nowhere to go back to, so Escape
                // offers to quit instead.
                if (lm.GetLastRequestedUrl(WebView.WEBVIEW_MAIN).Contains("/mypage?") || GameManager.isTutorialFinished == false)
                {
					NativeDialogBox.OpenApplicationQuitDialog();
				}
                else
                {
                    this.GoBack();
				}
			}
		}
    }

    // privates:

    // 上位パスを求める非常に雑なロジック
    private string searchParentPath(string url){
        // Without a '?' query the URL is not treated as a page request, and Swiffy content never
        // gets a parent.
        if(url == null || !url.Contains("?") || this.isSwiffyContents){
            return string.Empty;
        }
        string res = string.Empty;

        // 環境に依存したunityのurl
        var absoluteDomRoot = AppConfig.GetDomain();

        // ステータスをはずして
        url = url.Substring ( 0, url.LastIndexOf ("?") );

        // タグのルートになる文字列の位置
        int domSpaceStart = url.IndexOf(AppConfig.GetDomain());

        if (domSpaceStart < 0)
        {
            return string.Empty;
        }

        // DOMのパスだけを取り出す
        string pathName = url.Substring(domSpaceStart + absoluteDomRoot.Length);

        string irregular;
        if(backPathIrregular.TryGetValue(pathName, out irregular)){
            res = irregular;
            return res;
        }

        // E.g. "/shop/item" matches "/shop" and returns it; "/shop" alone returns empty.
        foreach(string aPath in backPath){
            if(pathName.StartsWith(aPath)){

                res = aPath;
                // /questは一覧で途切れるので一覧が
                if(aPath == "/quest"){
                    // Quest pages end at the area list: the list itself has no parent, every other
                    // quest page returns to it.
                    if(pathName.Contains("/quest/area-list")){
                        return string.Empty;
                    } else {
                        res = "/quest/area-list";
                    }
                }
                // 上が見つかるなら…
                else if(pathName == aPath){
                    return string.Empty;
                }
                
                return res;

            }
        }

        return string.Empty;
    }

    private bool HasHelpUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
            return false;

        var absoluteDomRoot = Torteza.AppConfig.GetDomain();

        // Unlike searchParentPath, a URL with no query is still checked.
        int queryIndex = url.LastIndexOf("?");
        if (queryIndex >= 0)
            url = url.Substring(0, queryIndex);
        int domSpaceStart = url.IndexOf(Torteza.AppConfig.GetDomain());

        if (domSpaceStart < 0)
        {
            return false;
        }

        string pathName = url.Substring(domSpaceStart + absoluteDomRoot.Length);

        if (pathName.StartsWith("/help") == true)
        {
            // Only pages below /help count, e.g. "/help/faq" gives true and "/help" gives false.
            if (pathName != "/help")
                return true;
        }
        return false;
    }

    private string GetAppBackParam(string url)
    {
        var constParam = "app_back=";
        var paramIndex = url.IndexOf(constParam);
        if( paramIndex >= 0)
        {
            // app_back=~~ の切り出しと、
            string realUrl = url.Substring(paramIndex).Replace(constParam, string.Empty);
            // 終端があるなら切り捨て、
            var endPoint = realUrl.IndexOf("&");
            if (endPoint >= 0)
            {
                realUrl = realUrl.Substring(0, endPoint);
            }
            // url encodeされて入っている要素のデコード
            return WWW.UnEscapeURL(realUrl, System.Text.Encoding.UTF8);
         }
        return string.Empty; 
    }

    private string RemoveBkParam(string url)
    {
        string ret = url;

        // remove  &bk=
        int index = ret.IndexOf("&bk=");
        if (index >= 0)
        {
            string bk = ret.Substring(index);

            // The search starts at 1 to skip the segment's own leading '&', so "a?x=1&bk=2&y=3"
            // becomes "a?x=1&y=3".
            int terminator = bk.IndexOf("&", 1);
            if (terminator > 0)
            {
                bk = bk.Substring(0, terminator);
            }

            // Replace removes every copy of the matched segment, not only the first.
            ret = ret.Replace(bk, "");
        }

        // remove ?bk=
        index = ret.IndexOf("?bk=");
        if (index >= 0)
        {
            string bk = ret.Substring(index);

            int terminator = bk.IndexOf("&", 1);
            if (terminator > 0)
            {
                bk = bk.Substring(0, terminator);
            }

            ret = ret.Replace(bk, "");
        }

        return ret;
    }
}
