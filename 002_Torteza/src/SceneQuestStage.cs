/*
 * Plays back the staging returned by a quest-execute style web API, then hands control to the next
 * web page. Start sends the request in a coroutine. The parsed reply fills stageData, its
 * resources are loaded, and ToFirstStep draws step 1 with the gauges set straight to their start
 * values. After that the state field and the Animator drive each other: a tap moves WaitNextStep
 * to ToNextStep, and UpdateState polls the Animator each frame, drawing the next step or the
 * closing step once a named animation state is reached. An API or resource error, or a reply with
 * nothing to stage, ends in a page change and State.End.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MiniJSON;

/// <summary>
/// クエストを終了させるクラス
/// 演出用データに従って様々なUIを表示、演出させる
/// </summary>
public class SceneQuestStage : NativeBaseScene
{
	#region - 内部定数
	/// <summary>				演出状態の管理
	/// </summary>
	public enum State : int {
		/// <summary>
		/// UpdateState acts only on PlayingCurrentStep, ToNextStep and PlayingLastStep, and
		/// OnTapScreen only on WaitNextStep; ApiRequest, ResourceLoad, WaitLastStep and End are set
		/// elsewhere and only mark progress.
		/// </summary>
		Initialize = 0 ,
		ApiRequest ,
		ResourceLoad ,
		PlayingCurrentStep ,
		WaitNextStep ,
		ToNextStep ,
		PlayingLastStep ,
		WaitLastStep ,
		End
	};
	
	/// <summary>				ゲージアニメーション時間
	/// </summary>
	private const float GAUGE_ANIMTION_SECONDS = 0.2f;
	#endregion
	
	#region - 内部変数
	/// <summary>				状態制御		State
	/// </summary>
	[SerializeField] private SceneQuestStage.State state = State.Initialize;
	
	/// <summary>				Animator
	/// </summary>
	[SerializeField] private Animator questStageAnimator;
	
	/// <summary>
	/// The quest name, status, ADV and message root objects are switched on and off together by
	/// SetActiveUI.
	/// </summary>
	[SerializeField, Header("クエスト名")]
	private GameObject	questNameRootObj;				// クエスト名ルートオブジェクト
	
	[SerializeField]
	private UILabel		questNameLabel;					// クエスト名

	[SerializeField, Header("ステータス系")]
	private GameObject	statusRootObj;					// ステータス系ルートオブジェクト
	
	[SerializeField, Header("進行度")]
	private UILabel		progressLabel;					// 進行度
	[SerializeField]
	private UISprite	progressGauge;					// 進行度ゲージ
	
	[SerializeField, Header("HP")]
	private UILabel		hpLabel;						// プレイヤーHP
	[SerializeField]
	private UISprite	hpGauge;						// プレイヤーHPゲージ
	
	[SerializeField, Header("EXP")]
	private UILabel		expLabel;						// プレイヤーEXP
	[SerializeField]
	private UISprite	expGauge;						// プレイヤーEXPゲージ

	[SerializeField, Header("ADV")]
	private GameObject	advRootObj;						// ADVルートオブジェクト
	
	[SerializeField]
	private UITexture	characterTex;					// キャラクター画像
	[SerializeField]
	private UITexture	bgBaseTex;						// 背景Baseテクスチャ
	[SerializeField]
	private UITexture	bgProgressTex;					// 背景Progressテクスチャ
	
	[SerializeField, Header("Message")]
	private GameObject	messageRootObj;					// メッセージルートオブジェクト
	
	[SerializeField]
	private UITexture	nameWndTex;						// メッセージネームウィンドウ画像
	[SerializeField]
	private UILabel		nameLabel;						// メッセージネーム
	
	[SerializeField]
	private UITexture	msgWndTex;						// メッセージ本文ウィンドウ画像
	[SerializeField]
	private UILabel		msgLabel;						// メッセージ本文
	
	[SerializeField]
	private UISprite	arrowSprite;					// メッセージ横向き矢印

	/// <summary>				最終ステップかどうか
	/// </summary>
	private bool		isLastAction = false;

	/// <summary>				Panelの参照
	/// </summary>
	private UIPanel		msgPanel ;
	
	/// <summary>				上部、下部UIのレイアウトマネージャ
	/// </summary>
	private Gui.LayoutManager lm;
	
	/// <summary>				APIID		ApiID
	/// </summary>
	private Web.ApiUrl.API_ID		apiId = Web.ApiUrl.API_ID.QUEST_EXECUTE;
	
	/// <summary>				演出データ
	/// </summary>
	private QuestStageData		stageData = new QuestStageData();
	
	/// <summary>				ステージ演出中のアクションステップ		演出展開に必要
	/// </summary>
	private int					stageStep = 1;
	#endregion

	#region -------- static function

	/// <summary>				シーンのインスタンス保持
	/// </summary>
	private static SceneQuestStage instance = null;
	public static SceneQuestStage GetInstance()
	{
		return instance;
	}

	#endregion

	#region ---- それぞれのAPIに必要なUrlとパラメータ	const
	/// <summary>
	/// GetApiInfo searches the scene's webUrl parameter for each fragment here, and a fragment
	/// found in the URL selects that key as the API to call.
	/// </summary>
	private static Dictionary<Web.ApiUrl.API_ID , string>	webUrlTable = new Dictionary<Web.ApiUrl.API_ID, string>(){
		{ Web.ApiUrl.API_ID.QUEST_EXECUTE				, "quest/execute" } ,
		{ Web.ApiUrl.API_ID.EVENT_RAID_BOSS_DUNGEON_EXECUTE	, "event_raid-boss-dungeon/execute" } ,
		{ Web.ApiUrl.API_ID.EVENT_DUNGEON_EXECUTE		, "event_dungeon/execute" } ,
		{ Web.ApiUrl.API_ID.EVENT_MISSION_EXECUTE		, "event_mission/execute" }
	};

	/// <summary>
	/// Comma-separated names of integer scene parameters posted with each API; null means the API
	/// is posted with no parameters. Every id GetApiInfo can choose has an entry, so its lookup
	/// cannot miss.
	/// </summary>
	private static Dictionary<Web.ApiUrl.API_ID , string>	apiParamTable = new Dictionary<Web.ApiUrl.API_ID, string>(){
		{ Web.ApiUrl.API_ID.QUEST_EXECUTE				, "qi,qn" } ,
		{ Web.ApiUrl.API_ID.EVENT_RAID_BOSS_DUNGEON_EXECUTE	, "di" } ,
		{ Web.ApiUrl.API_ID.EVENT_DUNGEON_EXECUTE		, "di" } ,
		{ Web.ApiUrl.API_ID.EVENT_MISSION_EXECUTE		, null }
	};
	#endregion
	
	#region ---- Animタグ１種のみのステートを番号取得
	/// <summary>
	/// Short-name hashes compared with shortNameHash of layer 0 in UpdateState and passed to
	/// Animator.Play, so they must match the state names in the controller exactly.
	/// </summary>
	private static int 
			HASH_PROGRESS_CURRENT					= Animator.StringToHash("Progress")
			, HASH_PROGRESS_NONE					= Animator.StringToHash("ProgressNoneMessage")
			, HASH_PROGRESS_LAST					= Animator.StringToHash("ProgressLast")
			, HASH_WAIT_NEXT						= Animator.StringToHash("WaitNext")
			, HASH_START_TO_NEXT					= Animator.StringToHash("StartToNext")
			, HASH_START_TO_NEXT_NONE				= Animator.StringToHash("StartToNextNoneMessage")
			, HASH_END_TO_NEXT						= Animator.StringToHash("EndToNext")
			, HASH_WAIT_LAST						= Animator.StringToHash("WaitLast")
			;
	#endregion
	
	#region - 標準ライフサイクル

	/// <summary>
	/// After the base teardown, releases the parsed stage data and all images held by
	/// SephiNguiImageManager; stageData is nulled so a second call skips the dispose.
	/// </summary>
	public override void Destroy()
	{
		base.Destroy();
		
		if( stageData != null ) {
			stageData.Dispose();
			stageData = null;
		}
		SephiNguiImageManager.DisposeAll();
	}
	
	#region - 初期設定
	/// <summary>				Awake()
	/// </summary>
	void Awake()
	{
		lm = Gui.LayoutManager.GetInstance();
		
		// The UI stays hidden through the API call and resource load, and LoadResources turns it
		// on only after loading succeeds; this first call also caches msgPanel for later steps.
		SetActiveUI(false);
	}
	
	/// <summary>				Start()
	/// </summary>
	void Start()
	{
		InitializeState();
	}
	#endregion

	void Update()
	{
		UpdateState();
	}
	
	#endregion
	
	#region - 初期化ステート
	/// <summary>			初期化ステート
	/// </summary>
	private void InitializeState()
	{
		// ***** 必要な処理をこのコードの前に挟むように実装してください *****
		
		// クエストサウンドに変更
		Sound.GetInstance().ChangeBGMById( Sound.BGM_ID.QUEST );

		// APIインジケートを出してからAPIをコールする
		Gui.LayoutManager.GetInstance().OpenIndicatorByTypeAndUrl( Gui.Indicator.IndicateType.API , "quest/execute" );
		
		// APIのリクエスト
		StartCoroutine( RequestQuestApi() );
		// StartCoroutine runs RequestQuestApi up to its first yield before this line, so this
		// assignment comes after the request has started; UpdateState ignores ApiRequest.
		state = State.ApiRequest;
	}

	/// <summary>			状態の更新
	/// </summary>
	private void UpdateState()
	{
		// Read once per frame, and only for layer 0.
		AnimatorStateInfo stateInfo = questStageAnimator.GetCurrentAnimatorStateInfo(0);
		switch( state ) {
		case State.PlayingCurrentStep :
			// Once the step animation has reached WaitNext, the arrow appears and taps are
			// accepted again.
			if( stateInfo.shortNameHash == HASH_WAIT_NEXT ) {
				ShowMessageArrow();
				state = State.WaitNextStep;
			}
			break;
		case State.ToNextStep :
			// EndToNext marks the end of the transition started by ToNextStep, and stageStep
			// already points at the step to draw; both branches change the state, so this fires
			// once per transition.
			if( stateInfo.shortNameHash == HASH_END_TO_NEXT ) {
				if( isLastAction ) {
					ExecuteLastStep();
				}
				else {
					ExecuteCurrentStep();
				}
			}
			break;
		case State.PlayingLastStep :
			if( stateInfo.shortNameHash == HASH_WAIT_LAST ) {
				// 効果音再生
				Sound.GetInstance().PlaySeOneShot( (int)Sound.SE_ID.QUEST_CLEAR , 1.0f );
				// The next page opens 0.5 s later; WaitLastStep has no handler here, so nothing
				// else happens in the meantime.
				StartCoroutine( OpenNextWebPageAuto() );
				state = State.WaitLastStep;
			}
			break;
		}
	}

	/// <summary>			APIのコール
	///	BattleResult等を参考に
	/// </summary>
// コルーチンの中で例外処理出来ない為警告を無視する
#pragma warning disable 168
	private IEnumerator RequestQuestApi()
	{
		Dictionary<string, int> apiParams;
		// Chooses the API from the scene's webUrl and overwrites the apiId field, which Parse
		// receives later.
		GetApiInfo( out apiId , out apiParams );

		var request = new Torteza.Net.ApiConnect();
		request.Init( apiId , true );
		request.SetAlertDisplay( false );
		
		// Each parameter is posted as an integer; names whose scene value was missing were already
		// dropped by GetApiInfo.
		foreach( string key in apiParams.Keys ) {
			request.AddPostParam( key , apiParams[key] );
		}
		request.Start();
		
		// Polls once per frame, and the error state is checked before IsDone, so an error is acted
		// on regardless of IsDone.
		while( true ) {
			yield return null;
			
			if( request.State == Torteza.Net.ApiConnect.STATE_ERROR ) {	// エラーユーザー情報が帰ってきた場合
				string		redirectUrl = string.Empty;
				string		errResponse = request.ResponseJson;
				if( string.IsNullOrEmpty( errResponse ) == false ) {
					var jsonErrDict = Json.Deserialize( errResponse ) as IDictionary;
					if( jsonErrDict != null ) {
						// An error body may name a page under nextUrl. If the body is empty, is
						// not a JSON object, or has no nextUrl, the default server error page
						// opens instead.
						redirectUrl		= Torteza.JsonAccessor.TryGetValueJ(jsonErrDict, "nextUrl", string.Empty);
					}
				}
				if( string.IsNullOrEmpty( redirectUrl ) ) {		// 遷移先が設定されていない
					OpenDefaultErrorPage();
				}
				else {
					string next_url = Web.LayoutUrl.GetUrl( redirectUrl ) ;
					lm.OpenMainView( next_url , false, null );	// 最終遷移先
				}
				state = State.End;
				break;
			}
			
			// 通信が正常に完了するまで待つ
			if( !request.IsDone || request.State != Torteza.Net.ApiConnect.STATE_SUCCESS ) {
				continue;
			}
			
			string json = request.ResponseJson;
			var jsonDict = Json.Deserialize( json );
			
			// Parse gets the chosen apiId along with the reply, and a reply that is not a JSON
			// object arrives as null.
			stageData.Parse( apiId , jsonDict as IDictionary );

			// 演出が存在した場合のみ、演出を展開
			if( stageData.CanExecute() ) {		// クエスト演出の場合
				StartCoroutine( LoadResources() );
				state = State.ResourceLoad;
			} else {					// 演出がない場合
				OpenNextWebPage();
			}

			break;
		}
	}
#pragma warning restore 168
	/// <summary>			APIの情報把握
	/// </summary>
	/// <param name="apiId">Api identifier.</param>
	/// <param name="apiParams">Api parameters.</param>
	private void GetApiInfo( out Web.ApiUrl.API_ID apiId , out Dictionary<string,int> apiParams )
	{
		// These defaults, QUEST_EXECUTE with no parameters, are what the caller gets when the
		// scene has no webUrl.
		apiId = Web.ApiUrl.API_ID.QUEST_EXECUTE;
		apiParams = new Dictionary<string,int>();

		string webUrl = GetParamString( "webUrl" , null );
		if( string.IsNullOrEmpty( webUrl ) ) {
			return;
		}
		// Webパラメータからどのクエスト実行を行ったかApiを推測
		foreach( Web.ApiUrl.API_ID key in webUrlTable.Keys ) {
			string name = webUrlTable[key];
			// A plain substring test. For example, a webUrl containing "event_dungeon/execute"
			// selects EVENT_DUNGEON_EXECUTE, and with no match the default stays.
			if( webUrl.IndexOf(name) != -1 ) {
				apiId = key;
				break;
			}
		}
		
		string apiParamString = apiParamTable[apiId];
		if( string.IsNullOrEmpty( apiParamString ) ) {
			return;
		}
		
		string[] strs = apiParamString.Split(',');
		foreach( string str in strs ) {
			// -1 doubles as the missing marker. For QUEST_EXECUTE with only qi set, only qi is
			// added, and a real value of -1 is dropped the same way.
			int val = GetParamInt( str , -1 );
			if( val != -1 ) {
				apiParams.Add( str , val );
			}
		}
	}
	#endregion
	
	#region - リソースロードステート
	private IEnumerator LoadResources()
	{
		// Starts loading, then polls once per frame until stageData reports done, whether loading
		// succeeded or failed.
		stageData.LoadResources();
		
		// リソースが読み込み終わるまでループする
		while (true) {
			yield return null;
			if (stageData.IsDoneResources()) {
				break;
			}
		}
		
		// サーバーエラーが帰ってきた時Server系の場合こちら
		if ( stageData.IsErrorResources()) {
			OpenDefaultErrorPage();
		}
		else {
			// The indicator opened in InitializeState is closed only on this success path.
			Gui.LayoutManager.GetInstance().CloseIndicator();
			// UI表示
			SetActiveUI(true);
			// ToFirstStep waits one frame after the UI is enabled before drawing.
			StartCoroutine( ToFirstStep() );
		}
	}
	#endregion
	
	/// <summary>				UIのアクティブ状態
	/// </summary>
	/// <param name="enabled">If set to <c>true</c> enabled.</param>
	private void SetActiveUI( bool enabled )
	{
		questNameRootObj.SetActive(enabled);
		statusRootObj.SetActive(enabled);
		messageRootObj.SetActive(enabled);
		
		// msgPanel is looked up on the first call, from Awake, and reused after that.
		if( msgPanel == null ) {
			msgPanel = messageRootObj.GetComponent<UIPanel>();
		}
		if( msgPanel != null && enabled ) {
			// When shown, the message panel starts at alpha 0.01, nearly invisible rather than
			// fully hidden; nothing in this class sets it back.
			msgPanel.alpha = 0.01f;
		}
		
		advRootObj.SetActive(enabled);
	}
	
	/// <summary>				演出リソースからUI展開
	/// </summary>
	private void ExecuteCommonStep()
	{
		// stepTable is keyed by the 1-based step number as a string, so step 2 is read under "2".
		var stepData = stageData.stepTable[ stageStep.ToString() ];

		// 進行度
		progressLabel.text = stepData.afterProgress.ToString();
		// Progress is a percentage: 45 gives a gauge scale of 0.45, and any value from 100 up
		// gives 1.0.
		float progressW = Math.Min( stepData.afterProgress / 100.0f , 1.0f );
		// Stopping the running tween first keeps quick successive steps from leaving two scale
		// tweens on the same gauge.
		iTween.Stop(progressGauge.gameObject);
		iTween.ScaleTo(progressGauge.gameObject , iTween.Hash( "x" , progressW , "islocal" , true , "time" , GAUGE_ANIMTION_SECONDS ));
		
		// プレイヤーEXP
		expLabel.text = stepData.afterExp.ToString() + "/" + stageData.myselfMaxExp.ToString();
		// EXP is clamped to 0..1, so 30 of 120 gives 0.25; HP below uses only the upper clamp.
		float expX = Math.Min( (float)stepData.afterExp / (float)stageData.myselfMaxExp , 1.0f );
		expX = Math.Max( expX , 0.0f );
		iTween.Stop(expGauge.gameObject);
		iTween.ScaleTo(expGauge.gameObject , iTween.Hash( "x" , expX , "islocal" , true , "time" , GAUGE_ANIMTION_SECONDS ));
		
		// プレイヤーHP
		hpLabel.text = stepData.afterHp.ToString() + "/" + stageData.myselfMaxHp.ToString();
		float hpW = Math.Min( (float)stepData.afterHp / (float)stageData.myselfMaxHp , 1.0f );
		iTween.Stop(hpGauge.gameObject);
		iTween.ScaleTo(hpGauge.gameObject , iTween.Hash("x" , hpW , "islocal" , true , "time" , GAUGE_ANIMTION_SECONDS ));
	}
	
	/// <summary>				1つの演出をUIに表示
	/// </summary>
	private void ExecuteCurrentStep()
	{
		ExecuteCommonStep();
		
		var stepData = stageData.stepTable[ stageStep.ToString() ];
		
		// クエスト名
		questNameLabel.text = stageData.questName;

		// キャラクター画像
		characterTex.mainTexture = stepData.GetCharacterImage();

		// 背景画像
		bgBaseTex.material.mainTexture = stepData.GetBackgroundImage();
		// The background here comes from the step, while ToFirstStep takes it from stageData.
		bgBaseTex.Invalidate(false);

		// メッセージ系
		nameWndTex.mainTexture = stepData.GetNameWindowImage();
		nameWndTex.Invalidate(false);
		nameLabel.text = stepData.characterName;
		// メッセージ系
		msgPanel.gameObject.SetActive(true);
		msgWndTex.mainTexture = stepData.GetMessageWindowImage();
		msgWndTex.Invalidate(false);
		msgLabel.text = stepData.characterWord;

		// The step equal to the table size is the last. With 3 steps, isLastAction is set while
		// step 3 is shown, so the next tap plays ProgressLast instead of reading step 4.
		if( stageStep >= stageData.stepTable.Count ) {
			isLastAction = true;
		}
		
		// キャラクター画像が存在しない場合メッセージを表示しないそれ以外表示
		if( characterTex.mainTexture != null ) {
			questStageAnimator.Play( HASH_PROGRESS_CURRENT );
		}
		else {
			questStageAnimator.Play( HASH_PROGRESS_NONE );
		}
		// The arrow stays hidden until UpdateState sees WaitNext.
		HiddenMessageArrow();
		state = State.PlayingCurrentStep;
	}
	
	/// <summary>				最終ステップの展開
	/// </summary>
	private void ExecuteLastStep()
	{
		// Draws no step data and only starts the closing animation; UpdateState then waits for its
		// WaitLast state.
		questStageAnimator.Play( HASH_PROGRESS_LAST );
		state = State.PlayingLastStep;
	}
	
	/// <summary>				最初のステージを展開する処理
	/// </summary>
	private IEnumerator ToFirstStep()
	{
		// 1フレーム待つ
		yield return null;
		
		// stageStep is still 1 here, so this branch runs whenever the table has at least one step.
		if( stageStep <= stageData.stepTable.Count ) {
			var stepData = stageData.stepTable[ stageStep.ToString() ];
			
			// 進行度
			progressLabel.text = stageData.startProgress.ToString();	// 逐次更新
			float scaleProgressW = Math.Min( stageData.startProgress / 100.0f , 1.0f );
			// The gauges are set directly, without a tween, to the start values; later steps tween
			// from here.
			progressGauge.transform.localScale = new UnityEngine.Vector3(scaleProgressW , 1f , 1f );

			// プレイヤーEXP
			expLabel.text = stageData.startExp.ToString() + "/" + stageData.myselfMaxExp.ToString();
			float scaleExpX = Math.Min( (float)stageData.startExp / (float)stageData.myselfMaxExp , 1.0f );
			scaleExpX = Math.Max( scaleExpX , 0.0f );
			expGauge.transform.localScale = new UnityEngine.Vector3(scaleExpX , 1f , 1f );

			// プレイヤーHP
			hpLabel.text = stageData.startHp.ToString() + "/" + stageData.myselfMaxHp.ToString();
			float scaleHpW = Math.Min( (float)stageData.startHp / (float)stageData.myselfMaxHp , 1.0f );
			hpGauge.transform.localScale = new UnityEngine.Vector3(scaleHpW, 1f, 1f);
			
			// クエスト名
			questNameLabel.text = stageData.questName;

			// 背景画像
			bgBaseTex.material.mainTexture = stageData.GetBackgroundImage();
			bgBaseTex.Invalidate(false);

			// キャラクター画像
			characterTex.mainTexture = stepData.GetCharacterImage();
			characterTex.alpha = 1.0f;
			
			// メッセージ系
			if( characterTex.mainTexture != null ) {
				nameWndTex.mainTexture = stepData.GetNameWindowImage();
				nameWndTex.Invalidate(false);
				nameLabel.text = stepData.characterName;

				msgPanel.gameObject.SetActive(true);
				msgWndTex.mainTexture = stepData.GetMessageWindowImage();
				msgWndTex.Invalidate(false);
				msgLabel.text = stepData.characterWord;
				ShowMessageArrow();
			}
			
			// 最終フレームチェック
			if( stageStep >= stageData.stepTable.Count ) {
				isLastAction = true;
			}
		}
		else {			// ルート表示しないようにする
			// With an empty table only the message panel is hidden, and the rest of the UI stays
			// on.
			msgPanel.gameObject.SetActive(false);
		}

		// 効果音再生
		Sound.GetInstance().PlaySeOneShot( (int)Sound.SE_ID.COUNTERATTACK , 1.0f );
		
		// アニメーション
		questStageAnimator.Play( HASH_WAIT_NEXT );
		// Starts directly in WaitNext, so the first tap is accepted at once.
		state = State.WaitNextStep;
	}
	
	/// <summary>				次のステージ展開(タッチ関数から呼ばれるように)
	/// </summary>
	private void ToNextStep()
	{
		// stageStep advances before the transition, so UpdateState draws the new step at
		// EndToNext. The transition variant follows the character image still on screen, which
		// belongs to the outgoing step.
		stageStep ++;
		
		if( characterTex.mainTexture != null ) {
			questStageAnimator.Play( HASH_START_TO_NEXT );
		}
		else {
			questStageAnimator.Play( HASH_START_TO_NEXT_NONE );
		}
		state = State.ToNextStep;
	}
	
	/// <summary>				最後のステージを展開(タッチ関数から呼ばれるように)	
	/// </summary>
	private void ToLastStep()
	{
		OpenNextWebPage();
	}
	
	/// <summary>				最後のステージが存在しない場合の遷移コルーチン
	/// </summary>
	/// <returns>The next web page auto.</returns>
	private IEnumerator OpenNextWebPageAuto()
	{
		yield return new WaitForSeconds(0.5f);
		
		OpenNextWebPage();
	}
	
	/// <summary>				次のWebPageを開く
	/// </summary>
	private void OpenNextWebPage()
	{
		// 遷移処理
		Gui.LayoutManager lm = Gui.LayoutManager.GetInstance();
		// The destination comes from the parsed stage data and is resolved to a layout URL before
		// it opens.
		string			next_url = Web.LayoutUrl.GetUrl( stageData.GetNextUrl() );
		lm.OpenMainView(next_url , false, null);	// 最終遷移先
		
		state = State.End;
	}

	/// <summary>				DefaultのErrorPageを開く
	/// </summary>
	private void OpenDefaultErrorPage()
	{
		// Also ends the state machine; it is used for resource errors and for API errors that
		// carry no nextUrl.
		lm.OpenMainView( Web.LayoutUrl.GetUrl( Web.LayoutUrl.PARTS_URL.SERVER_ERROR ) , false , null );

		state = State.End;
	}
	
	/// <summary>				メッセージ出した際の矢印表示
	/// </summary>
	private void ShowMessageArrow()
	{
		// No arrow is shown for steps without a character image, matching their hidden message.
		if( arrowSprite == null || characterTex.mainTexture == null ) {
			return;
		}
		arrowSprite.gameObject.SetActive(true);
		arrowSprite.transform.localPosition = Vector3.zero;		// 座標がまちまちなのでリセットしておく
		iTween.Stop(arrowSprite.gameObject);
		// Bobs the arrow between its reset position and local y 18, 0.4 s each way, until
		// HiddenMessageArrow stops it.
		iTween.MoveTo(arrowSprite.gameObject , iTween.Hash(
														"y" , 18
														, "islocal" , true
														, "easeType" , "linear"
														, "time" , 0.4f
														, "loopType" , "pingPong"
														)
													);
	}
	
	/// <summary>				メッセージ展開後の矢印隠し
	/// </summary>
	private void HiddenMessageArrow()
	{
		if( arrowSprite == null ) {
			return;
		}
		iTween.Stop(arrowSprite.gameObject);
		arrowSprite.gameObject.SetActive(false);
	}

	/// <summary>				画面タッチによる次のステージ展開
	/// </summary>
	public void OnTapScreen()
	{
		// Taps are ignored in every other state, including while an animation is still playing.
		switch( state ) {
		case State.WaitNextStep :
			ToNextStep();
			
			// 効果音再生
			Sound.GetInstance().PlaySeOneShot( (int)Sound.SE_ID.COUNTERATTACK , 1.0f );
			
			break;
		}
	}
}
