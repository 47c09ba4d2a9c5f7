/*
 * Runs the title screen: it starts the ads coroutine, loads the Main scene additively in the
 * background, and 1.5 s later starts the title and background fades by itself. When EndFadeOut
 * reports the fade finished, the next Update destroys the title objects and this component and
 * unloads unused assets. The buttons open the inheriting or terms dialog on the shared dialog
 * base, or issue a cache-clear command, and the terms text is handed to its viewer once its
 * download finishes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Torteza;
using Torteza.Resource;
using MiniJSON;
using Gui;

public class SceneTitle : MonoBehaviour {
	
	private AdvertiseCall			AdvCall;
	
	[SerializeField, Header("バージョン情報")]
	public UILabel				versionStr;

	[SerializeField, Header("Title画面")]
	public Transform			nguiTitleRoot;
	public TweenAlpha				titleAplha;

	[SerializeField, Header("背景画面")]
	public Transform			backGround;
	public TweenAlpha				backGroundAplha;
	
	[SerializeField, Header("Dialogに追加するもの")]
	public GameObject			textViewer;
	public GameObject				inheritingDialog;
	
	[SerializeField, Header("フッター")]
	public GameObject			footerPanel;

	[SerializeField, Header("エフェクト")]
	public GameObject			titleEffect;

	[SerializeField, Header("etc")]
	public TweenAlpha				overPanelAplha;

	[Multiline]
	public string					errText = "";
	
	GameObject dialogBase;
	SephiDialogBase m_SephiDialogBase;
	SephiDialogTextViewer m_SephiDialogTextViewer;
	SephiDialogInheriting m_SephiDialogInheriting;
	
	FileDownLoader	m_FileDownLoader;
	private bool isPlayingFade = false;

	// ***** MonoBehaviour *****

	void Start() {
		AdvCall = new AdvertiseCall();
		StartCoroutine( AdvCall.StartAds() );
		
		dialogBase = SephiNguiRoot.getDialogBase ();
		m_SephiDialogBase = dialogBase.GetComponent<SephiDialogBase> ();

		Application.LoadLevelAdditiveAsync("Main");
		StartCoroutine( PlayFadeDelay() );
	}
	
	IEnumerator PlayFadeDelay() {
		yield return new WaitForSeconds( 1.5f );

		float fadeTime = 2.2f;
		// A first boot uses a 6 s fade instead of 2.2 s, and the duration is set before
		// PushStartButton enables the tween.
		if( AdvCall.IsFirstBoot ) {
			fadeTime	= 6.0f;
		}

		titleAplha.duration = fadeTime;
		
		PushStartButton();
	}

	void Update ()
	{
		ProcessDownLoader();
		Release();
	}
	
	private void ProcessDownLoader()
	{
		// Polled every frame, but it runs once per download because the downloader is disposed and
		// cleared at the end.
		if (m_FileDownLoader != null && m_FileDownLoader.IsDone)
		{
			// デフォルトの文字列を指定する
			string errStr = errText;
			// Falls back to errText when the download failed, the cache is missing or empty, the
			// JSON is not an object, or its str value is empty.
			if ( !m_FileDownLoader.IsError) {
				// エラーがなければ
				if (ResourceManager.ExistsCache("json/agreement.json" , false)) {
					string text = ResourceManager.LoadCacheText("json/agreement.json") ;
					if( !string.IsNullOrEmpty( text ) ) {
						Dictionary<string , object>	jsonDict = Json.Deserialize( text ) as Dictionary<string , object> ;
						if( jsonDict != null ) {
							string agreement = JsonAccessor.TryGetValueJ( jsonDict , "str" , string.Empty ) ;
							if( !string.IsNullOrEmpty(agreement) ) {
								errStr = agreement ;
							}
						}
					}
				}
			}
			m_SephiDialogTextViewer.StartViewer(errStr);
	
			m_FileDownLoader.Dispose();
			m_FileDownLoader = null;
		}
	}

	private void Release() {
		// Runs at most once, because Destroy(this) stops further Update calls.
		if (isPlayingFade) {
			// パネルを制御
			NGUIHelper.AlphaStart(footerPanel , NGUIHelper.PANEL_ALPHA_GRUPE.OPEN , null , 1f);
			// 透明な画面を上に上げ触れないようにする
			overPanelAplha.enabled = true;
			// NGUIを隠して	...	パフォーマンスを向上
			nguiTitleRoot.gameObject.SetActive(false);
			// NGUIを壊す		...	パフォーマンスを向上
			Destroy(nguiTitleRoot.gameObject);
			// 背景を隠して	...	パフォーマンスを向上
			backGround.gameObject.SetActive(false);
			// 背景を壊す		...	パフォーマンスを向上
			Destroy(backGround.gameObject);
			// スクリプトを壊す
			Destroy (this);
			// 使っていないアセットを解放する
			Resources.UnloadUnusedAssets();
		}
	}

	public void EndFadeOut() {
		isPlayingFade = true;
	}

	public void PushStartButton() {
		Main.GoTitle();

		titleAplha.enabled = true;
		backGroundAplha.enabled = true;
		if( titleEffect ) {
			titleEffect.SetActive( false );
			Destroy( titleEffect );
		}
	}
	
	public void PushInheritingButton() {
		GameObject clone = m_SephiDialogBase.AddPrefab (inheritingDialog);
		m_SephiDialogInheriting =	clone.GetComponent<SephiDialogInheriting> ();
		m_SephiDialogBase.Open (512, new EventDelegate (addInheritingDialog));
	}
	
	void addInheritingDialog(){
		StartCoroutine (addInheritingDialogDlay ());
	}
	
	IEnumerator addInheritingDialogDlay(){
		yield return new WaitForSeconds(0.001f);
		m_SephiDialogInheriting.StartDialog ();
	}
	
	public void PushCacheClearButton() {
		Gui.AppCommand appCmd = new Gui.AppCommand( "appcommand://state=cacheclear&message=1" ) ;
		appCmd.Execute() ;
	}
	
	public void PushTermsOfServiceButton() {
		GameObject clone = m_SephiDialogBase.AddPrefab(textViewer);
		m_SephiDialogTextViewer = clone.GetComponent<SephiDialogTextViewer>();
		// The download starts before the dialog opens, and ProcessDownLoader fills the viewer when
		// it finishes, so m_SephiDialogTextViewer must already be set by then.
		GetTextStart();
		m_SephiDialogBase.Open( 512 , null );
	}
	
	void GetTextStart() {
		m_FileDownLoader = ResourceManager.DownloadNativeFile( "json/agreement.json" );
	}
}
