/*
 * Runs an on-screen debug menu drawn with immediate-mode OnGUI, where guiMenu picks which of four
 * screens draws each frame. Start hides the footer, reapplies any saved server domain and sizes
 * buttons from the screen. Buttons switch servers through SetDebugDomain, start downloads, open
 * test scenes and dialogs, or clear stored data. beforeLog is a status line shared by the screens
 * and emptied by ChangeMenu on every menu switch. Update watches isStartGame to hand control to
 * the game and brings the menu back once a test dialog's added prefab is gone.
 */
using Gui;
using Ionic.Zip;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Torteza;
using Torteza.Resource;

/// <summary>
/// デバッグメニュー.
/// </summary>
public class SceneDebugSetting : MonoBehaviour
{
	/// <summary>
	/// Preference keys written together by SetDebugDomain and read back in Start; the HTTPS flag is
	/// stored as 1 or 0.
	/// </summary>
	private static string KEY_DOMAIN = "NativeDebug_Domain";
	private static string KEY_DOMAIN_HTTPS = "NativeDebug_DomainHttps";
	public Font guiFont = null;

	/// <summary>
	/// Filled in Start from the screen size, for example 1920x1080 gives 576 wide, 108 high and
	/// 75.6 for the small height.
	/// </summary>
	private float BUTTON_WIDTH_BASE;
	private float BUTTON_HEIGHT_BASE;
	private float BUTTON_HEIGHT_SMALL;

	/// <summary>
	/// Set by the GameStart button; OnGUI stops drawing at once, and the next Update destroys this
	/// object and advances the main step.
	/// </summary>
	private bool isStartGame;
	private MenuGui guiMenu;
	private LayoutManager lm;

	//ダイアログ
	public GameObject[] dialogPrefabs = null;
	/// <summary>
	/// Index into dialogPrefabs, wrapped at both ends by the arrow buttons.
	/// </summary>
	private int dialog_select;
	private GameObject dialogClone;
	/// <summary>
	/// Kept after a test dialog opens so Update can tell when its added prefab has gone and show
	/// the menu again.
	/// </summary>
	private SephiDialogBase m_SephiDialogBase = null;
	
	//シーン
	public string[] sceneName;
	/// <summary>
	/// Read with the same index as sceneName, so both arrays must line up entry by entry.
	/// </summary>
	public string[] debug_url;
	private int scene_select;


	//ボタンスタイル.
	private GUIStyle buttonStyle;

	/// <summary>
	/// Gui メニュー種別.
	/// </summary>
	private enum MenuGui
	{
		Main,
		Donwload,
		WarningDialog,
		ApiTest
	}
	//警告
	private MenuGui warningBackGui;
	/// <summary>
	/// Return menu, message and OK action for the warning screen, all set by OpenWarningDialog.
	/// </summary>
	private string warningMessage = string.Empty;
	private Action warningCallbackOk;
	
	/// <summary>
	/// File of the last download seen in progress, so "Complete" can be shown after the list
	/// empties.
	/// </summary>
	private string lastDownloadFile = string.Empty;
	private string beforeLog = string.Empty;
	/// <summary>
	/// False while a test scene or dialog is open, so OnGUI draws nothing over it.
	/// </summary>
	private bool isShowGui = true;
	//デバック用.
	private GUIStyle labelStyle = new GUIStyle();

	// Use this for initialization
	void Start()
	{
		lm = LayoutManager.GetInstance();
		lm.CloseIndicator();
		SephiNguiFooter.SetVisible(false);

		// Called with the build target before SetDebugDomain, which uses the parameterless
		// GetInstance.
		NativeSystemInfo.GetInstance(AppConfig.BuildTarget);
		string debugDomain = SyterelPlayerPrefs.GetString(KEY_DOMAIN);
		if (!string.IsNullOrEmpty(debugDomain))
		{
			// The saved domain is reapplied without saving it again, over HTTPS if it was chosen
			// with it.
			SetDebugDomain(debugDomain, false, SyterelPlayerPrefs.GetInt(KEY_DOMAIN_HTTPS, 0) == 1);
		}


		// Button sizes are fixed here, so a later change in screen size does not resize them.
		BUTTON_WIDTH_BASE = Screen.width * 0.3f;
		BUTTON_HEIGHT_BASE = Screen.height * 0.1f;
		BUTTON_HEIGHT_SMALL = Screen.height * 0.07f;
	}
	// Update is called once per frame
	void Update()
	{
		// The footer hidden in Start is shown again before the object is destroyed and the main
		// step changes.
		if (isStartGame)
		{
			SephiNguiFooter.SetVisible(true);
			Destroy(this.gameObject);
			GameManager.changeMainStep(GameManager.MAINSTEP.START_GAME);
		}
		else
		{
			// A movie started from the main menu is pumped here every frame while it plays.
			if (Movie.IsPlaying)
			{
				Movie.Update();
			}

			if (m_SephiDialogBase != null && !isShowGui && m_SephiDialogBase.GetAddPrefab() == null)
			{
				isShowGui = true;
			}
		}
	}

	/// <summary>
	/// Sends the domain to the native info, AppConfig and the login controller, and clears current
	/// login data so the next login targets the new server. Start passes isSave false, which
	/// reapplies the stored values without writing them again or setting the status message.
	/// </summary>
	private void SetDebugDomain(string domain, bool isSave = true, bool isHttps = false)
	{
		NativeSystemInfo.GetInstance().SetDebugGameDomain(domain);
		AppConfig.SetDebugDomain(domain);
		AppConfig.IsHttps = isHttps;
		RalviVo.Controller.ClearCurrentLoginData();
		RalviVo.Controller.SetDebugDomain(domain);
		if (isSave)
		{
			SyterelPlayerPrefs.SetString(KEY_DOMAIN, domain);
			SyterelPlayerPrefs.SetInt(KEY_DOMAIN_HTTPS, isHttps ? 1 : 0);
			SyterelPlayerPrefs.Save();
			beforeLog = "サーバーを変更しました";
		}
	}

	void OnGUI()
	{
		if (isStartGame || !isShowGui)
		{ return; }
		// Built lazily because GUI.skin can only be read inside OnGUI; font size uses integer
		// division, 1080 / 35 = 30.
		if (buttonStyle == null)
		{
			buttonStyle = new GUIStyle(GUI.skin.button);
			buttonStyle.fontSize = (Screen.height / 35);
		}

		switch (guiMenu)
		{
			case MenuGui.Main:
				OnGuiMain();
				break;
			case MenuGui.Donwload:
				OnGuiDownload();
				break;
			case MenuGui.WarningDialog:
				OnGuiWarningDialog();
				break;
			case MenuGui.ApiTest:
				OnGuiApiTest();
				break;
		}

		{//画面モード替え.
			// Drawn under every screen, bottom right: the first button at x = 0.7w, the second at
			// 0.4w, each 0.3w by 0.05h. Each sends a save command and then a layout mode command.
			if (GUI.Button(new Rect(Screen.width - Screen.width * 0.3f, Screen.height - Screen.height * 0.05f * 1, Screen.width * 0.3f, Screen.height * 0.05f), "screen full on"))
			{
				AppCommand appCommand = new AppCommand("appcommand://state=screen_full_on_save");
				appCommand.Execute();
				appCommand = new Gui.AppCommand("appcommand://state=layout_mode_0");
				appCommand.Execute();
			}
			else if (GUI.Button(new Rect(Screen.width - Screen.width * 0.3f * 2, Screen.height - Screen.height * 0.05f * 1, Screen.width * 0.3f, Screen.height * 0.05f), "screen full off"))
			{
				AppCommand appCommand = new AppCommand("appcommand://state=screen_full_off_save");
				appCommand.Execute();
				appCommand = new Gui.AppCommand("appcommand://state=layout_mode_1");
				appCommand.Execute();
			}
		}
	}

	private void OnGuiMain()
	{
		labelStyle.richText = true;
		// Integer division, so a 1080 high screen gives size 36.
		int fontSmallSize = Screen.height / 30;
		GUI.Label(
			new Rect(0, Screen.height * 0.92f, 0, 0),
			"<size=" + fontSmallSize + "><color=#ff44ff>Ver:1.9.25 (build:" + Application.unityVersion + ")</color></size>",
			labelStyle
		);

		GUI.Label(
			new Rect(0, Screen.height * 0.95f, 0, 0),
			"<size=" + fontSmallSize + "><color=#ffff00>" + beforeLog + "</color></size>",
			labelStyle
		);

		//サーバ選択.
		GUI.Label(
			new Rect(Screen.width * 0.025f, Screen.height * 0.02f, 0, 0),
			"<size=" + (Screen.height / 40) + "><color=#ffff00>アプリ側デバッグメニュー</color></size>",
			labelStyle
		);

		GUI.Label(
			new Rect(Screen.width * 0.025f, Screen.height * 0.1f, 150, 0.02f),
		"<size=" + (Screen.height / 45) + "><color=#00ffff>サーバー選択\n" + AppConfig.GetDomain() + "</color></size>",
			labelStyle
		);

		// Each server button saves its choice; only the dev1 button passes true for HTTPS, and the
		// other two fall back to false.
		if (GUI.Button(new Rect(Screen.width * 0.025f, Screen.height * 0.2f, Screen.width * 0.3f, BUTTON_HEIGHT_BASE), "testing", buttonStyle))
		{
			SetDebugDomain("test-app.example");
		}
		else if (GUI.Button(new Rect(Screen.width * 0.35f, Screen.height * 0.2f, Screen.width * 0.3f, BUTTON_HEIGHT_BASE), "dev1", buttonStyle))
		{
			SetDebugDomain("test-app-dev1.example", true, true);
		}
		else if (GUI.Button(new Rect(Screen.width * 0.675f, Screen.height * 0.2f, Screen.width * 0.3f, BUTTON_HEIGHT_BASE), "dev2", buttonStyle))
		{
			SetDebugDomain("test-app-dev2.example");
		}

		if (GUI.Button(new Rect(Screen.width * 0.1f, Screen.height * 0.38f, Screen.width * 0.8f, BUTTON_HEIGHT_BASE), "ムービー再生", buttonStyle))
			{
				Movie.playMovie();
			}
		// ChangeMenu already sets guiMenu and clears the log before the repeated assignment.
		if (GUI.Button(new Rect(Screen.width * 0.1f, Screen.height * 0.5f, Screen.width * 0.8f, BUTTON_HEIGHT_BASE), "ダウンロードメニュー", buttonStyle))
		{
			ChangeMenu(MenuGui.Donwload);
			guiMenu = MenuGui.Donwload;
		}
		if (GUI.Button(new Rect(Screen.width * 0.1f, Screen.height * 0.62f, Screen.width * 0.8f, BUTTON_HEIGHT_BASE), "APIテスト", buttonStyle))
		{
			ChangeMenu(MenuGui.ApiTest);
			guiMenu = MenuGui.ApiTest;
		}

		if (GUI.Button(
			new Rect(Screen.width * 0.25f, Screen.height * 0.75f, Screen.width * 0.5f, Screen.height * 0.12f),
			"GameStart",
			buttonStyle
		))
		{
			isStartGame = true;
		}

		int fontSize = (Screen.height / 40);
		GUI.Label(
			new Rect(Screen.width * 0.3f, Screen.height * 0.875f, 0, 0),
			"<size=" + fontSize + "><color=#00ff00>※GameStartでアプリ開始</color></size>",
			labelStyle
		);

		// Goes through the warning screen. The callback calls ChangeMenu first, which clears
		// beforeLog, so the status message has to be set last to stay visible.
		if (GUI.Button(new Rect(Screen.width * 0.675f, Screen.height * 0.02f, Screen.width * 0.325f, BUTTON_HEIGHT_SMALL), "ｱｶｳﾝﾄ削除", buttonStyle))
		{
			OpenWarningDialog("本当にアカウント削除しても良いですか？", () =>
			{
				ChangeMenu(MenuGui.Main);
				RalviVo.Controller.DeleteLoginData();
				SyterelPlayerPrefs.DeleteAll();

				lm.ClearWebCache();
				beforeLog = "アカウントを削除しました";
			});
		}
		// Acts at once with no confirmation, and unlike the account path it calls Save after
		// DeleteAll.
		if (GUI.Button(new Rect(Screen.width * 0.675f, Screen.height * 0.09f, Screen.width * 0.325f, BUTTON_HEIGHT_SMALL), "ｱﾌﾟﾘ内ﾌﾗｸﾞ削除", buttonStyle))
		{
			SyterelPlayerPrefs.DeleteAll();
			SyterelPlayerPrefs.Save();
			SyterelPlayerInfo.Clear();
			lm.ClearWebCache();
			beforeLog = "ｱﾌﾟﾘ内ﾌﾗｸﾞ削除";
		}
	}

	void OnGuiDownload()
	{
		float margin = Screen.width * 0.01f;

		// X position of the right column, for example 1920 - 576 - 19.2 = 1324.8.
		float width = Screen.width - BUTTON_WIDTH_BASE - (Screen.width * 0.01f);
		GUI.Label(new Rect(margin, Screen.height * 0.05f, 0, 0),
			"<size=" + (Screen.height / 40) + "><color=#ffff00>ダウンロードメニュー</color></size>",
			labelStyle
		);

		if (GUI.Button(new Rect(margin, Screen.height * 0.1f, BUTTON_WIDTH_BASE, BUTTON_HEIGHT_BASE), "Voice:Tutorial", buttonStyle))
		{
			ResourceManager.DownloadNativeFile("voice/boot.zip");
		}
		else if (GUI.Button(new Rect(margin, Screen.height * 0.23f, BUTTON_WIDTH_BASE, BUTTON_HEIGHT_BASE), "Voice:SSR Pack", buttonStyle))
		{
			ResourceManager.DownloadNativeFile("voice/aiword_pack_s.zip", null, true, 6);
		}
		else if (GUI.Button(new Rect(margin, Screen.height * 0.36f, BUTTON_WIDTH_BASE, BUTTON_HEIGHT_BASE), "BGM", buttonStyle))
		{
			AppCommand appCommand = new Gui.AppCommand("appcommand://download_bgm=bgm");
			appCommand.Execute();
		}
		else if (GUI.Button(new Rect(margin, Screen.height * 0.49f, BUTTON_WIDTH_BASE, BUTTON_HEIGHT_BASE), "SE", buttonStyle))
		{
			AppCommand appCommand = new Gui.AppCommand("appcommand://download_se=se");
			appCommand.Execute();
		}

		if (GUI.Button(new Rect(width, Screen.height * 0.1f, BUTTON_WIDTH_BASE, BUTTON_HEIGHT_BASE), "Delete Files", buttonStyle))
		{
			AppCommand appCommand = new Gui.AppCommand("appcommand://state=download_clear");
			appCommand.Execute();
		}

		// Only the first queued downloader is reported; unpack progress wins over download
		// progress, and when both are 0 the previous message stays.
		List<FileDownLoader> downloadFileList = ResourceManager.GetDownloadList();
		if (downloadFileList.Count > 0)
		{
			FileDownLoader downloader = downloadFileList[0];
			string downloadFileName = downloader.GetFilePath();
			if (downloader.ProgressUnpack > 0)
			{
				beforeLog = downloadFileName + " Unpack : " + downloader.ProgressUnpack + "%";
			}
			else if (downloader.ProgressDownload > 0)
			{
				beforeLog = downloadFileName + " Download : " + downloader.ProgressDownload + "%";
			}
			lastDownloadFile = downloadFileName;
		}
		else if (!string.IsNullOrEmpty(lastDownloadFile))
		{
			// Repeats every frame once the queue is empty, until ClearLog resets lastDownloadFile.
			beforeLog = lastDownloadFile + " Complete";
		}
		GUI.Label(new Rect(margin, Screen.height * 0.8f, 0, 0),
			"<size=" + (Screen.height / 40) + "><color=#ffff00>Log:" + beforeLog + "</color></size>",
			labelStyle
		);

		//戻る.
		if (GUI.Button(new Rect(margin, Screen.height * 0.85f, Screen.width * 0.2f, Screen.height * 0.12f), "Back", buttonStyle))
		{
			ChangeMenu(MenuGui.Main);
		}
	}

	/// <summary>
	/// ログを削除.
	/// </summary>
	private void ClearLog()
	{
		// Resetting lastDownloadFile as well keeps a stale "Complete" from coming back on the next
		// visit to the download menu.
		beforeLog = string.Empty;
		lastDownloadFile = string.Empty;
	}

	/// <summary>
	/// メニュー変更時.
	/// </summary>
	private void ChangeMenu(MenuGui menu)
	{
		guiMenu = menu;
		ClearLog();
	}

	/// <summary>
	/// 警告ダイアログCO.
	/// </summary>
	private void OnGuiWarningDialog()
	{
		GUI.Label(new Rect(Screen.width * 0.1f, Screen.height * 0.40f, 0, 0),
			"<size=" + (Screen.height / 35) + "><color=#ff0000>「警告」\n" + warningMessage + "</color></size>",
			labelStyle
		);
		// With a callback set, OK leaves the menu change to the callback itself; the account
		// deletion callback switches to Main.
		if (GUI.Button(new Rect(Screen.width * 0.1f, Screen.height * 0.55f, Screen.width * 0.35f, BUTTON_HEIGHT_BASE), "OK", buttonStyle))
		{
			if (this.warningCallbackOk != null)
			{
				warningCallbackOk.Invoke();
			}
			else
			{
				ChangeMenu(warningBackGui);
			}
		}
		else if (GUI.Button(new Rect(Screen.width * 0.55f, Screen.height * 0.55f, Screen.width * 0.35f, BUTTON_HEIGHT_BASE), "キャンセル", buttonStyle))
		{
			ChangeMenu(warningBackGui);
		}
	}

	private void OpenWarningDialog(string _message, Action callbackOk)
	{
		// The current menu is stored before ChangeMenu switches away, so Cancel returns to the
		// screen that opened the dialog.
		this.warningBackGui = guiMenu;
		this.warningMessage = _message;
		this.warningCallbackOk = callbackOk;
		ChangeMenu(MenuGui.WarningDialog);
	}

	/// <summary>
	/// api接続テスト.
	/// </summary>
	private void OnGuiApiTest()
	{
		float margin = Screen.width * 0.01f;

		GUI.Label(new Rect(margin, Screen.height * 0.05f, 0, 0),
			"<size=" + (Screen.height / 40) + "><color=#ffff00>APIテストメニュー</color></size>",
			labelStyle
		);

		// height is a vertical cursor moved down row by row; interval is 1.01 button widths, for
		// example 576 gives 581.76.
		float height = Screen.height * 0.1f;
		float interval = BUTTON_WIDTH_BASE + (BUTTON_WIDTH_BASE * 0.01f);
		float intervalheight = Screen.height * 0.01f;


		if (GUI.Button(new Rect(margin, height, BUTTON_WIDTH_BASE, BUTTON_HEIGHT_BASE), "Login", buttonStyle))
		{
			RalviVo.Controller.StartLoginNewAccount();
		}

		if (GUI.Button(new Rect(margin + interval, height, BUTTON_WIDTH_BASE, BUTTON_HEIGHT_BASE), "BridgeKey", buttonStyle))
		{
			SephiGameApi.RequestBridgeKey();
		}

		if (GUI.Button(new Rect(margin + (interval * 2), height, BUTTON_WIDTH_BASE, BUTTON_HEIGHT_BASE), "CacheClear", buttonStyle))
		{
			AppCommand appCommand = new AppCommand("appcommand://state=cacheclear&message=1");
			appCommand.Execute();
		}

		height += BUTTON_HEIGHT_BASE + intervalheight;

		GUI.Label(new Rect(margin, height, 0, 0),
			"<size=" + (Screen.height / 40) + "><color=#ffff00>シーンテストメニュー</color></size>",
			labelStyle
		);

		// Adds the label's integer font size, 1080 / 40 = 27, plus the row gap.
		height += Screen.height / 40 + intervalheight;

		// The selection wraps from the first entry to the last and back.
		if (GUI.Button(new Rect(margin, height, 60, BUTTON_HEIGHT_BASE), "←", buttonStyle))
		{
			scene_select--;
			if (scene_select < 0)
			{
				scene_select = sceneName.Length - 1;
			}
		}
		if (GUI.Button(new Rect(margin + 60, height, BUTTON_WIDTH_BASE + 100, BUTTON_HEIGHT_BASE), "" + sceneName[scene_select], buttonStyle))
		{
			// The scene is loaded with parameters built from its debug URL plus the current bridge
			// key, and the menu is hidden.
			SephiNguiRoot.LoadScene(sceneName[scene_select], Web.LayoutUrl.GetHttpGetParams(debug_url[scene_select] + "&bk=" + GameManager.bridgeKey));
			isShowGui = false;
		}
		if (GUI.Button(new Rect(margin + 60 + BUTTON_WIDTH_BASE + 100, height, 60, BUTTON_HEIGHT_BASE), "→", buttonStyle))
		{
			scene_select++;
			if (scene_select >= sceneName.Length)
			{
				scene_select = 0;
			}
		}

		height += BUTTON_HEIGHT_BASE + intervalheight;
		GUI.Label(new Rect(margin, height, 0, 0),
			"<size=" + (Screen.height / 40) + "><color=#ffff00>ダイアログテスト</color></size>",
			labelStyle
		);
		height += Screen.height / 40 + intervalheight;

		if (GUI.Button(new Rect(margin, height, 60, BUTTON_HEIGHT_BASE), "←", buttonStyle))
		{
			dialog_select--;
			if (dialog_select < 0)
			{
				dialog_select = dialogPrefabs.Length - 1;
			}
		}

		// The prefab clone is kept in dialogClone, and the close handler is looked up by name as
		// "debug_" plus the prefab name, so each prefab needs a public method with that name, such
		// as debug_TextViewer.
		if (GUI.Button(new Rect(margin + 60, height, BUTTON_WIDTH_BASE + 100, BUTTON_HEIGHT_BASE), "" + dialogPrefabs[dialog_select].name, buttonStyle))
		{
			GameObject go = SephiNguiRoot.getDialogBase();
			m_SephiDialogBase = go.GetComponent<SephiDialogBase>();
			dialogClone = m_SephiDialogBase.AddPrefab(dialogPrefabs[dialog_select]);
			m_SephiDialogBase.Open(512, new EventDelegate(this, "debug_" + dialogPrefabs[dialog_select].name));
			isShowGui = false;
		}
		if (GUI.Button(new Rect(margin + 60 + BUTTON_WIDTH_BASE + 100, height, 60, BUTTON_HEIGHT_BASE), "→", buttonStyle))
		{
			dialog_select++;
			if (dialog_select >= dialogPrefabs.Length)
			{
				dialog_select = 0;
			}
		}

		height += BUTTON_HEIGHT_BASE + intervalheight;
		if (GUI.Button(new Rect(margin + interval, height, BUTTON_WIDTH_BASE, BUTTON_HEIGHT_BASE), "NativeDialogController", buttonStyle))
		{
			AppCommand appCommand = new Gui.AppCommand("appcommand://state=native_dialog&message=%7B%22subject%22%3A%22%E3%83%AC%E3%83%93%E3%83%A5%E3%83%BC%E3%81%AE%E3%81%8A%E9%A1%98%E3%81%84%22%2C%22body%22%3A%22%E3%81%BB%E3%81%92%E3%81%BB%E3%81%92%22%2C%22OK%22%3A%22%E3%83%AC%E3%83%93%E3%83%A5%E3%83%BC%E3%81%99%E3%82%8B%22%2C%22NO%22%3A%22%E4%BB%8A%E3%81%AF%E3%81%97%E3%81%AA%E3%81%84%22%2C%22url%22%3A%22http%3A%2F%2Fgoogle.co.jp%22%7D");
			appCommand.Execute();
		}

		GUI.Label(
			new Rect(margin, Screen.height * 0.8f, 0, 0),
			"<size=" + (Screen.height / 40) + "><color=#ffff00>Login:" + RalviVo.Controller.CheckLogin(true) + "," + RalviVo.Controller.LoginID + "\nBridgeKey:" + GameManager.bridgeKey + "</color></size>",
			labelStyle
		);

		//戻る.
		if (GUI.Button(new Rect(margin, Screen.height * 0.85f, Screen.width * 0.2f, Screen.height * 0.12f), "Back", buttonStyle))
		{
			// Leaving the API screen drops the test login and bridge key before returning to Main.
			RalviVo.Controller.ClearCurrentLoginData();
			GameManager.bridgeKey = string.Empty;
			ChangeMenu(MenuGui.Main);
		}
	}

	//-----------------ダイアログ表示.
	public void debug_TextViewer()
	{
		// Reached through the dialog's EventDelegate and reads the clone stored by the last dialog
		// opened.
		SephiDialogTextViewer viewer = dialogClone.GetComponent<SephiDialogTextViewer>();
		viewer.StartViewer("test\ntest\ntest\ntest\ntest\ntest\ntest\ntest\ntest\ntest\ntest\ntest\ntest\ntest\ntest\ntest\ntest\ntest\ntest\ntest\ntest\ntest\ntest\n");
	}

	public void debug_InheritingDialog()
	{
		// Works like debug_TextViewer, on the clone of a prefab with the matching name.
		SephiDialogInheriting dialog = dialogClone.GetComponent<SephiDialogInheriting>();
		dialog.StartDialog();
	}
}
