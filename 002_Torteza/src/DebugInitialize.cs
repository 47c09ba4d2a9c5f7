/*
 * Holds a named content UI object hidden until login and a bridge key are ready, then shows it
 * with the footer. Start reapplies any debug domain stored in preferences. It then either treats
 * the session as already logged in (checkSessionOut) or starts a new-account login, and sends
 * full-screen and layout app commands. Update polls each frame until a key is set in the inspector
 * or GameManager, then removes this component.
 */
using UnityEngine;
using RalviVo;
using Gui;

public class DebugInitialize : MonoBehaviour 
{	
	public bool isFullScreen;
    public bool checkSessionOut;

	public string loadSceneName = string.Empty;
	public string loadUrl = string.Empty;
    public string bridgeKey = string.Empty;

	static string KEY_DOMAIN = "NativeDebug_Domain";

	LayoutManager lm;
	Transform makeObject;
	bool isLogin;

	void Awake()
	{
		// Awake runs before any Start, so the object is hidden before the first frame is drawn.
		makeObject = SephiNguiRoot.GetContentUIRoot().FindChild(loadSceneName);
		makeObject.gameObject.SetActive(false);
	}

	void Start () 
	{
		lm = LayoutManager.GetInstance();

		lm.CloseIndicator();
		SephiNguiFooter.SetVisible(false);

		NativeSystemInfo.GetInstance(Torteza.AppConfig.BuildTarget);

		string domain = SyterelPlayerPrefs.GetString(KEY_DOMAIN, null, false);
		if(!string.IsNullOrEmpty(domain)) {
			// Passing false applies the stored domain without writing it back.
			SetDebugDomain(domain, false);
		}

        if (checkSessionOut)
        {
            isLogin = true;
        }
        else
        {
            Controller.StartLoginNewAccount();
        }

        if (isFullScreen)
        {
            AppCommand command = new AppCommand("appcommand://state=screen_full_on_save");
            command.Execute();

            command = new AppCommand("appcommand://state=layout_mode_0");
            command.Execute();
        }
        else
        {
            AppCommand command = new AppCommand("appcommand://state=screen_full_off_save");
            command.Execute();

            command = new AppCommand("appcommand://state=layout_mode_1");
            command.Execute();
        }
	}
	
	void Update () 
	{
        if (string.IsNullOrEmpty(bridgeKey))
        {
            if (isLogin)
            {
                makeObject.gameObject.SetActive(true);
                SephiNguiFooter.SetVisible(true);

                Destroy(this);
            }
            else if (Controller.CheckLogin(true))
            {
                // Until GameManager.bridgeKey is filled, a key request is sent on every Update.
                if(string.IsNullOrEmpty(GameManager.bridgeKey))
                {
                    SephiGameApi.RequestBridgeKey();
                }
                else
                {
                    // The next Update takes the isLogin branch and reveals the object.
                    isLogin = true;
                }
            }
        }
        else
        {
            // A key set in the inspector skips login polling and is copied into GameManager.
            GameManager.bridgeKey = bridgeKey;
            makeObject.gameObject.SetActive(true);
            SephiNguiFooter.SetVisible(true);

            // Destroying only this component stops the polling; the GameObject stays.
            Destroy(this);
        }
	}

	void SetDebugDomain(string domain, bool isSave = true)
	{
		NativeSystemInfo.GetInstance().SetDebugGameDomain(domain);

		Torteza.AppConfig.SetDebugDomain(domain);

		Controller.ClearCurrentLoginData();
		Controller.SetDebugDomain(domain);

		if(isSave) {
			SyterelPlayerPrefs.SetString(KEY_DOMAIN, domain, false);
			SyterelPlayerPrefs.Save();
		}
	}
}
