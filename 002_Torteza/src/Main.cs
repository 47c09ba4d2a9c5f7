/*
 * Runs the Main scene: each frame it first polls the registered processes, removing those that
 * report completion, then advances GameManager's main step by one tick. UpdateMainStep reads
 * GameManager.MainStep and SubStep. In each step the START sub-step issues its request once and
 * calls nextSubStep, and later frames only poll for the result. processList and isGoTitle are
 * static, so other code can register work or ask to start before this component exists. The steps
 * drive LayoutManager's indicator and main view, and the main view opens the top page once the
 * boot API is done.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Torteza;
using Torteza.Net;
using Torteza.Resource;
using Gui;
using Web;

/// <summary>
/// Mainシーンのルート.
/// 毎フレーム登録された処理を回し、GameManagerのメインステップ(タイトル→ログイン→ブリッジキー→回復情報→起動API→ゲーム)を進める.
/// </summary>
public class Main : MonoBehaviour
{
	/// <summary>
	/// 前回起動時のアプリバージョン保存用KEY
	/// </summary>
	private const string KEY_APP_VERSION = "App_Version";

	/// <summary>
	/// 毎フレーム呼ぶ処理. trueを返したら外す.
	/// </summary>
	private static List<Func<bool>> processList = new List<Func<bool>>();
	/// <summary>
	/// タイトルからの開始要求 (Main起動前に来ることもある).
	/// </summary>
	private static bool isGoTitle = false;

	/// <summary>
	/// One ApiConnect is reused; BOOT_API calls Init on it each time that step starts.
	/// </summary>
	private ApiConnect bootApi = new ApiConnect();
	/// <summary>
	/// Becomes true once MigrationChecker.process returns true; after that, GAMEUPDATE does
	/// nothing.
	/// </summary>
	private bool isMigrationChecked = false;

	/// <summary>
	/// 処理登録
	/// </summary>
	public static void RegistProceses(Func<bool> process)
	{
		// Adding the same delegate twice is ignored, so each process runs at most once per frame.
		if (!processList.Contains(process))
		{
			processList.Add(process);
		}
	}

	/// <summary>
	/// 処理削除
	/// </summary>
	public static void DeleteProceses(Func<bool> process)
	{
		processList.Remove(process);
	}

	/// <summary>
	/// タイトルからゲーム開始
	/// </summary>
	public static void GoTitle()
	{
		// The flag is static, so a request made before Main exists is kept; TOP moves on in the
		// first frame that sees it set.
		isGoTitle = true;
	}

	void Awake()
	{
		Application.targetFrameRate = AppConfig.FrameRate;
		NativeSystemInfo.GetInstance(AppConfig.BuildTarget).Initialize();
		Http.Init();
		if (AppConfig.EnableStorageCache)
		{
			StorageCache.Init(AppConfig.StorageCacheSize);
		}
		if (AppConfig.EnableMemoryCache)
		{
			MemoryCache.Init(AppConfig.MemoryCacheSize);
		}
		FileDownLoadInfoList.Initialize();
		SyterelPlayerInfo.Initialize();
		AppConfig.LoadServerSetting();

		// 開発ビルドはデバッグメニューから始める
		GameManager.changeMainStep(Debug.isDebugBuild ? GameManager.MAINSTEP.DEBUG_MENU : GameManager.MAINSTEP.TOP);
	}

	void Update()
	{
		// 実行中に登録されても良いように複製して回す
		foreach (Func<bool> process in processList.ToArray())
		{
			// A process that returns true is taken out of the live list while the loop continues
			// over the copy.
			if (process())
			{
				processList.Remove(process);
			}
		}
		// ムービー再生後に画面の向きを戻す
		if (Movie.IsPlaying)
		{
			Movie.Update();
		}
		// The step machine runs after the processes, so a process that finishes this frame is
		// already seen by the current step.
		UpdateMainStep();
	}

	void OnApplicationPause(bool pause)
	{
		if (pause)
		{
			SyterelPlayerInfo.Pause();
		}
		else
		{
			SyterelPlayerInfo.Active();
		}
	}

	private void UpdateMainStep()
	{
		LayoutManager lm = LayoutManager.GetInstance();
		// The sub-step is read once per frame, before any step changes it within this tick.
		bool isStart = GameManager.SubStep == GameManager.SUBSTEP.START;
		switch (GameManager.MainStep)
		{
			case GameManager.MAINSTEP.TOP:
				if (isGoTitle)
				{
					GameManager.changeMainStep(GameManager.MAINSTEP.TITLE);
				}
				break;

			case GameManager.MAINSTEP.TITLE:
				GameManager.changeMainStep(GameManager.MAINSTEP.START_GAME);
				break;

			case GameManager.MAINSTEP.START_GAME:
				lm.OpenIndicator();
				CheckUpdatedApplication();
				GameManager.changeMainStep(GameManager.MAINSTEP.SELECTHAL);
				break;

			case GameManager.MAINSTEP.SELECTHAL:
				// This step waits frame by frame until CheckFirstBoot returns true.
				if (AndroidHal.GetInstance().CheckFirstBoot())
				{
					GameManager.changeMainStep(GameManager.MAINSTEP.LOGIN);
				}
				break;

			case GameManager.MAINSTEP.LOGIN:
				if (isStart)
				{
					// A non-null session id means a re-login; otherwise a new account is created,
					// and its result is kept in newAccount for NEWGAME.
					if (RalviVo.Controller.ConnectSessionID != null)
					{
						// 再ログイン
						RalviVo.Controller.StartLogin();
					}
					else
					{
						// アカウントが無ければ新規作成
						GameManager.newAccount = RalviVo.Controller.StartLoginNewAccount();
					}
					GameManager.nextSubStep();
				}
				else if (GameManager.SubStep == GameManager.SUBSTEP.PROCESS && RalviVo.Controller.CheckLogin(true))
				{
					// This is polled only in the PROCESS sub-step, until CheckLogin(true) returns
					// true. On error the top page opens and nextSubStep moves past PROCESS, where
					// LOGIN has no branch, so the step idles.
					if (RalviVo.Controller.GetLoginErrorState() == RalviVo.Controller.LOGIN_ERROR_STATE_NONE)
					{
						GameManager.changeMainStep(GameManager.MAINSTEP.REQUEST_BRIDGEKEY);
					}
					else
					{
						// ログイン失敗: page=relogin で再開
						lm.CloseIndicator();
						lm.OpenMainView(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.TOP));
						GameManager.nextSubStep();
					}
				}
				break;

			case GameManager.MAINSTEP.REQUEST_BRIDGEKEY:
				if (isStart)
				{
					// The key is cleared first so an earlier key cannot be taken as this request's
					// answer.
					GameManager.bridgeKey = string.Empty;
					SephiGameApi.RequestBridgeKey();
					GameManager.nextSubStep();
				}
				else if (!string.IsNullOrEmpty(GameManager.bridgeKey))
				{
					GameManager.changeMainStep(GameManager.MAINSTEP.NEWGAME);
				}
				else if (!SephiGameApi.IsPlaying)
				{
					// 取れずに終わったら取れるまで要求し直す
					SephiGameApi.RequestBridgeKey();
				}
				break;

			case GameManager.MAINSTEP.NEWGAME:
				// Player info is cleared only for an account created in LOGIN, and the flag is
				// reset so it happens once.
				if (GameManager.newAccount)
				{
					// 新規アカウントはプレイ情報を初期化
					SyterelPlayerInfo.Clear();
					GameManager.newAccount = false;
				}
				GameManager.changeMainStep(GameManager.MAINSTEP.REQUEST_RECOVERY_INFO);
				break;

			case GameManager.MAINSTEP.REQUEST_RECOVERY_INFO:
				if (isStart)
				{
					// startRecoveryInfo runs once, then processRecoveryInfo is polled each frame
					// until it returns true.
					GameManager.startRecoveryInfo(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.TOP), true);
					GameManager.nextSubStep();
				}
				else if (GameManager.processRecoveryInfo())
				{
					GameManager.changeMainStep(GameManager.MAINSTEP.BOOT_API);
				}
				break;

			case GameManager.MAINSTEP.BOOT_API:
				if (isStart)
				{
					// The calls run in the order Init, then the connectId parameter, then Start;
					// on later frames Process is called until IsDone.
					bootApi.Init(ApiUrl.API_ID.SEPHI_BOOT, true);
					bootApi.AddGetParam("connectId", RalviVo.Controller.LoginID);
					bootApi.Start();
					GameManager.nextSubStep();
				}
				else
				{
					bootApi.Process();
					if (bootApi.IsDone)
					{
						// The indicator opened in START_GAME closes here, together with showing
						// the top page and the footer.
						lm.CloseIndicator();
						lm.OpenMainView(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.TOP));
						SephiNguiFooter.SetVisible(true);
						GameManager.changeMainStep(GameManager.MAINSTEP.GAMEUPDATE);
					}
				}
				break;

			case GameManager.MAINSTEP.GAMEUPDATE:
				if (!isMigrationChecked)
				{
					isMigrationChecked = MigrationChecker.process();
				}
				break;
		}
	}

	/// <summary>
	/// 前回起動時からアプリが更新されていれば更新時の処理を行う.
	/// </summary>
	private void CheckUpdatedApplication()
	{
		// A missing key gives an empty string, as on a first launch, and skips the update
		// handling. Otherwise a stored string that differs from bundleVersion is passed to
		// OnUpdatedApplication as the old version.
		string version = SyterelPlayerPrefs.GetString(KEY_APP_VERSION, string.Empty);
		if (!string.IsNullOrEmpty(version) && version != AppConfig.bundleVersion)
		{
			GameManager.OnUpdatedApplication(new Version(version));
		}
		// The current version is written on every start, so the next launch compares against it.
		SyterelPlayerPrefs.SetString(KEY_APP_VERSION, AppConfig.bundleVersion);
		SyterelPlayerPrefs.Save();
	}
}
