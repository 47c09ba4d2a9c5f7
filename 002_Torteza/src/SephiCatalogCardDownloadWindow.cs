/*
 * Runs a catalogue card-image download window as a small state machine. Open reads a saved flag to
 * label the start button as a first download or a re-download, and resets the visible controls.
 * Pressing start requests the card image list from the game API. Its callback then ends at once,
 * fails, or starts a multi-part download through ResourceManager. While downloading, Update
 * refreshes the file counter, status text and progress bar. OnEndDownload disposes the downloader,
 * saves the finish flag on success and switches to the end or error state. Each To…State method
 * sets which controls are shown.
 */
using UnityEngine;
using MiniJSON;
using System.Collections;
using System.Collections.Generic;
using Torteza.Resource;

// 図鑑オンラインダウンロードウィンドウ
public class SephiCatalogCardDownloadWindow : SephiNguiBaseWindow {
	
	// ダウンロード完了を保持するキー
	private const string DOWNLOAD_FINISH_KEY = "CatalogDataDownloadFinish";

	// カードダウンロードの状態
	private enum State {
		/// <summary>
		/// Only Downloading does per-frame work; the other states wait for a button or callback.
		/// </summary>
		DownloadWaitStart,
		ApiPlaying,
		Downloading,
		DownloadEnd,
		Error,
	}

	// スタートボタン
	public UISprite startButton;

	// スタートボタンのラベル
	public UILabel startLabel;

	// ダウンロード終了後にクローズボタンの横に表示するボタン
	public UISprite endButton;

	// クローズボタン
	public UISprite closeButton;

	// ダウンロード中のオブジェクト
	public GameObject downloadBarObj;

	// ダウンロード状況のラベル
	public UILabel downloadLabel;

	// ダウンロード状況ゲージ
	public UISprite downloadBarSprite;

	// ダウンロードゲージ横の％表示ラベル
	public UILabel percentLabel;

	// 進行中のラベル
	public UILabel playingLabel;

	// エラーラベル
	public UILabel errorLabel;

	// gameCardList用
	private IDictionary cardInfo;
	
	// キー保持用
	private List<string> cardInfoKeys = new List<string>();

	// ダウンローダー
	private FileDownLoader downloader = null;

	// ダウンロードの進行状態
	private State state;

	// 初めてのダウンロードであるかどうか
	private bool isFirstDownlaod = true;

	// 絵柄違いを抜いた図鑑画像のパッケージ数
	private int cardPackCount = 8;
	
	private void Start() {
		// 初期化
		Initialize();
	}
	
	// ウィンドウ表示
	public override void Open(EventDelegate eventDelegate = null) {
		
		// プレーヤーが理ダウンロードカード画像のダウンロードが済んでいるかを保存しているキーからの値を所得して済んでいたら非初回にする
		this.isFirstDownlaod = SyterelPlayerPrefs.GetInt(DOWNLOAD_FINISH_KEY, 0) == 0;

		// The start button reappears on every Open, including after an error, which is the only
		// way to retry.
		this.startButton.gameObject.SetActive(true);
		// 初回だったらボタン名
		if (this.isFirstDownlaod) {
			this.startLabel.text = "ダウンロード開始";
		// 非初回だったらボタン名
		} else {
			this.startLabel.text = "再ダウンロード";
		}


		this.endButton.gameObject.SetActive(false);
		this.closeButton.gameObject.SetActive(true);
		this.downloadBarObj.SetActive(false);
		this.playingLabel.gameObject.SetActive(false);
		this.errorLabel.gameObject.SetActive(false);

		// Waits here until OnDownloadStart is called.
		this.state = State.DownloadWaitStart;
	}

	// 更新処理
	private void Update() {

		this.UpdateBase();

		switch (this.state) {

		case State.DownloadWaitStart:
			// ダウンロードスタートを待っている状態
			break;

		case State.ApiPlaying:
			// Apiが処理中
			break;
			
		case State.Downloading:
			// ダウンロード処理
			this.UpdateDownloading();
			break;
			
		case State.DownloadEnd:
			// ダウンロードが終了している状態
			break;

		case State.Error:
			// エラー
			break;
		}
	}

	// ダウンロード進行度の表示更新
	private void UpdateDownloading() {
		
		// ダウンローダーがない場合は非表示
		if (this.downloader == null) {
			return;
		}
		
		// ファイル数の表示
		string fileCountStr = "ファイル " + this.downloader.GetCurrentMultiNumber() + "/" + this.downloader.GetMultiCount() + " ";

		// ダウンローダーのポーセンテージ
		float n = 0f;

		// 展開中
		if (this.downloader.ProgressUnpack > 0) {
			// Unpack progress takes priority over download progress. Values are read as 0–100; for
			// example, 42.7 shows "42%" and fills the bar to 0.427. When both are 0, the labels
			// keep their last text and the bar empties.
			n = this.downloader.ProgressUnpack;
			this.downloadLabel.text = fileCountStr + "展開中";
			this.percentLabel.text = ((int)n).ToString() + "%";

		// ダウンロード中
		} else if (this.downloader.ProgressDownload > 0) {
			n = this.downloader.ProgressDownload;
			this.downloadLabel.text = fileCountStr + "ダウンロード中";
			this.percentLabel.text = ((int)n).ToString() + "%";
		}
		
		this.downloadBarSprite.fillAmount = n / 100f;
	}

	// ダウンロード開始ボタンが押された
	public void OnDownloadStart() {

		// 状態を切り替え
		this.ToApiPlayingState();
	}


	// 閉じるボタンが押された
	public void OnClose() {
		// 閉じる演出開始(終了後にOnCloseFinishが呼ばれる)
		this.Close(null);
	}

	// 閉じるエフェクト終了通知
	public void OnCloseFinish() {
		// ウィンドウを隠す
		gameObject.SetActive(false);
	}

	// 図鑑Apiの終了コールバック
	private void OnEndImageApi(bool result, string jsonStr) {

		// 通信成功
		if (result) {
			IDictionary json = Json.Deserialize(jsonStr) as IDictionary;
			// Results from an earlier request are cleared first.
			this.cardInfo = null;
			this.cardInfoKeys.Clear();
			bool hasDownloadTarget = true;

			// A present "gameCardList" that is not a dictionary counts as nothing to download and
			// ends at once. A body without that key leaves cardInfo null and leads to the error
			// state.
			if (json != null && json.Contains("gameCardList")) {
				this.cardInfo = json["gameCardList"] as IDictionary;
				if (this.cardInfo == null) {
					hasDownloadTarget = false;
				}
			}
			// パッケージ数
			if (json != null && json.Contains ("zipCount")) {
				this.cardPackCount = int.Parse (json ["zipCount"].ToString ());
			}
			// ダウンロード対象が0だった場合の処理
			if (hasDownloadTarget == false) {
				this.ToEndState();

			// ダウンロード対象がある場合
			} else {
				if (this.cardInfo != null) {
					foreach (string key in this.cardInfo.Keys) {
						this.cardInfoKeys.Add(key);
					}

					this.ToDownloadState();

				} else {
					this.ToErrorState();
				}
			}

		// 通信エラー
		} else {
			this.ToErrorState();
		}
	}

	// ダウンロード終了コールバック
	private void OnEndDownload(bool success, string fileName) {

		// The finish flag is saved only for a successful download, and only while a downloader
		// exists, so a repeated callback does nothing extra.
		if (this.downloader != null) {
			// Clearing the reference makes UpdateDownloading return early from now on.
			this.downloader.Dispose();
			this.downloader = null;

			// ダウンロード完了を保持
			if (success) {
				this.isFirstDownlaod = false;
				SyterelPlayerPrefs.SetInt(DOWNLOAD_FINISH_KEY, 1);
				SyterelPlayerPrefs.Save();
			}
		}

		// メモリ回収
		System.GC.Collect();
		Resources.UnloadUnusedAssets();

		// 状態を切り替え
		if (success) {
			this.ToEndState();
		} else {
			this.ToErrorState();
		}
	}


	// Api処理中の切り替え処理
	private void ToApiPlayingState() {
		this.startButton.gameObject.SetActive(false);
		this.endButton.gameObject.SetActive(false);
		this.closeButton.gameObject.SetActive(false);
		this.downloadBarObj.gameObject.SetActive(false);
		this.playingLabel.gameObject.SetActive(true);
		this.errorLabel.gameObject.SetActive(false);
		
		// All buttons, including close, stay hidden until the API callback changes state.
		SephiGameApi.RequestCardImage(OnEndImageApi);
		this.state = State.ApiPlaying;
	}

	// ダウンロード中の切り替え処理
	private void ToDownloadState() {
		this.startButton.gameObject.SetActive(false);
		this.endButton.gameObject.SetActive(false);
		this.closeButton.gameObject.SetActive(false);
		this.downloadBarObj.gameObject.SetActive(true);
		this.downloadBarSprite.fillAmount = 0f;
		this.playingLabel.gameObject.SetActive(false);
		this.errorLabel.gameObject.SetActive(false);

		// The part count comes from cardPackCount; the counter and bar read their progress from
		// this downloader.
		this.downloader = ResourceManager.DownloadNativeFile("card/48x64png/48x64_.zip", this.OnEndDownload,false,cardPackCount);

		this.state = State.Downloading;
	}

	// ダウンロード終了状態の切り替え処理
	private void ToEndState() {
		this.startButton.gameObject.SetActive(false);
		// Only the end and close buttons remain; a new download needs another Open.
		this.endButton.gameObject.SetActive(true);
		this.closeButton.gameObject.SetActive(true);
		this.downloadBarObj.gameObject.SetActive(false);
		this.downloadBarSprite.fillAmount = 0f;
		this.playingLabel.gameObject.SetActive(false);
		this.errorLabel.gameObject.SetActive(false);

		this.state = State.DownloadEnd;
	}

	// エラー状態の切り替え処理
	private void ToErrorState() {
		this.startButton.gameObject.SetActive(false);
		this.endButton.gameObject.SetActive(false);
		// Only close and the error label remain visible.
		this.closeButton.gameObject.SetActive(true);
		this.downloadBarObj.gameObject.SetActive(false);
		this.playingLabel.gameObject.SetActive(false);
		this.errorLabel.gameObject.SetActive(true);

		this.state = State.Error;
	}
}
