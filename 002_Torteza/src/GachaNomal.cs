/*
 * Runs a gacha result presentation as a series of SCENE steps: init receives the number of the
 * step being entered and reads or updates shared state for it. The DownLoadWait step sends the API
 * request, and OnEndApi takes the reply and sets ThrowType, GachaNum, nextURL and the card list,
 * counting cards with rarity above zero into GachaRareNum. Later steps push those counts into the
 * Animator and show rare cards one at a time, with DispRareNum as the cursor that init and end
 * share. The fade helpers drive sprites through iTween callbacks named by string. endProcess,
 * reached from end or the skip button, leaves the screen and releases the cards.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using MiniJSON;
using Torteza.Net;
using Gui;
using Web;
using Torteza;

/// <summary>
/// ガチャ演出管理を行うクラス
/// </summary>
public class GachaNomal : SceneGachaBase {
	[HeaderAttribute("パラメーター")]
	[SerializeField]
	public int GachaNum = 1;								////ガチャを引く回数

	public GameObject TapAnimation;							////タップ促し用アニメーション(魔法陣とか)

	public UISprite Grass;									////草原スプライト格納用
	public UISprite Jewel;									////宝石表示
	public UISprite JewelWhite;								////宝石表示
	public UISprite MagicteamEffect;						////マジチーム用
	public UITexture Alpha;									////白フェード時に表示するテクスチャ

	public GameObject[] CardGroupChild;						////1回引く時はレア度に応じたマジックカードを、3回引く時はカード面を子要素に格納したゲームオブジェ
	public UILabel CardDetail;								////カードの説明テキスト
	public UITexture CardImage;								////演出時に表示する大きいカード画像
	public UITexture CutInImage;							////カットイン時に表示されるカード
	public GameObject SkipButton;							////スキップボタン
	public GameObject MainAtlas;							////メイン用アトラス
	public GameObject GachaAtlas;							////ガチャ用アトラス

	public int GachaRareNum;			// ガチャ結果のレア以上の枚数
	public int DispRareNum;				// 表示しているレアのカード番号
	public int ThrowType;				//投げる演出の種類(0:宝石 1:赤い石)
	public string nextURL;
	[MultilineAttribute]
	public string defaltCardDetail;

	private int debugRPlusNum;
	private int debugSRNum;

	//シーン
	public enum SCENE {
		DownLoadWait		= -1,
		START,					//スタート
		FOUNTAIN_FADE_IN,		//泉が広がって真っ白になる
		TOUCH_WAIT,				//タッチ待ち
		THROW,					//投げる演出
		CARD1,					//1枚表示
		CARD3,					//3枚表示
		CARD10,					//10枚表示
		CARD11,					//11枚表示
		NOMAL_RESULT,			//ハズレ演出
		NOMAL_END,				//ハズレ演出終了
		R_PLUS_EFFECT,			//R以上演出
		R_PLUS_RESULT,			//R以上表示
		R_PLUS_END,				//R以上演出終了
		SR_EFFECT,				//SR演出
		SR_CUTIN,				//SRカットイン演出
		SR_RESULT,				//SR演出終了(結果表示)
		SR_END,					//SR演出全終了
		NOMAL_3_RESULT,			//ハズレ演出が3枚の時
		NOMAL_3_END,
		NOMAL_10_RESULT,		//ハズレ演出が10枚の時
		NOMAL_10_END,
		NOMAL_11_RESULT,		//ハズレ演出が11枚の時
		NOMAL_11_END,
	}
	/// <summary>
	/// onDiplayTap switches on this value, so it only matches the presentation when init has been
	/// given each step as it is entered.
	/// </summary>
	private SCENE scene = SCENE.DownLoadWait;					//現在のシーン


	/// <summary>
	/// Startシーンで呼ばれる初期化処理
	/// </summary>
	public void init( int _scene ){
		// Clearing the tap flag on every step entry keeps a tap from an earlier step from counting
		// again; onDiplayTap sets it back to true.
		animator.SetBool( "DisplayTap1",false );

		scene = (SCENE)_scene;
		switch( scene ){
		case SCENE.DownLoadWait:			//api呼ぶ＆ダウンロード待ち
			//ローディング画像を表示
			lm.OpenIndicator();
			isImageLoad = false;
			isImageLoadEnd = false;
			// OnEndApi only ever increments this count, so it has to be zeroed before each
			// request.
			GachaRareNum = 0;
			// The value stored under key "u", or null when it is absent, is passed unchanged to
			// the request, and the reply comes back through OnEndApi.
			string gachaNum = GetParamString( "u",null );		//端数取得
			SephiGameApi.RequestBoxChargedAnimation( OnEndApi ,gachaNum);
				
			break;
		case SCENE.START:

			lm.CloseIndicator();
			SephiNguiFooter.SetVisible(true);

			// Both counts are filled in by OnEndApi, so START gives the Animator correct numbers
			// only after a successful reply.
			animator.SetInteger("GachaNum",GachaNum);
			animator.SetInteger("GachaRareNum",GachaRareNum);
			animator.SetBool("IsRestart",false);
			animator.SetBool("End",false);
			SkipButton.SetActive(true);
			// Resetting the cursor makes the first R_PLUS_EFFECT scan start at card 0.
			DispRareNum = 0;

			break;
		case SCENE.NOMAL_3_RESULT:
			// CardGroupChild needs at least as many entries as this loop count (3, 10 or 11), and
			// each entry needs children named "Sprite" and "Texture".
			for( int i = 0 ; i < 3 ; i++ ){
				setCardGroupChild(i);
			}

			break;
		case SCENE.NOMAL_10_RESULT:
			for( int i = 0 ; i < 10 ; i++ ){
				setCardGroupChild(i);
			}

			break;
		case SCENE.NOMAL_11_RESULT:
			for( int i = 0 ; i < 11 ; i++ ){
				setCardGroupChild(i);
			}

			break;
		case SCENE.R_PLUS_EFFECT:
			// This finds the first card from the cursor onward with rarity above zero. For
			// example, with rarities 0,2,0 and the cursor at 0, it stops at index 1 and sends
			// GachaRare 2 to the Animator. If no rare card is found, the cursor stays where it
			// was.
			for( int i = DispRareNum ; i < GachaNum ; i++ ){
				GachaCard dispCard = getDispCardData( i );
				int rareInt = dispCard.getRareInt();								//表示カードのレア度取得

				if( rareInt > 0 ){
					DispRareNum = i;
					setCardDetail( DispRareNum );									//カードの詳細情報
					animator.SetInteger("GachaRare",rareInt);

					break;
				}
			}

			break;
		case SCENE.R_PLUS_END:
		case SCENE.SR_END:
			bool isEnd = true;
			// This moves past the card just shown and looks for any later rare card. With rarities
			// 0,2,0 the cursor goes from 1 to 2 and finds nothing, so it becomes 3 (GachaNum),
			// which end treats as finished.
			DispRareNum++;	//次へ
			for( int i = DispRareNum ; i < GachaNum ; i++ ){
				GachaCard dispCard = getDispCardData( i );
				int rareInt = dispCard.getRareInt();								//表示カードのレア度取得

				if( rareInt > 0 ){
					isEnd = false;
					break;
				}
			}

			if( isEnd ){
				DispRareNum = GachaNum;
				animator.SetBool("End",true);
			}

			break;
		case SCENE.CARD1:
			// A single draw always shows card 0, whatever its rarity.
			setCardDetail( 0 );
			break;
		}
	}

	/// <summary>
	/// 緑フェードインアウト処理
	/// </summary>
	public void startGrassFade( float time ){
		// iTween calls the method named under "onupdate" on this gameObject every frame, passing
		// the current value. Renaming setAlphaGrassf, setAlpha, setJewelColor or setMagicteamAlpha
		// stops these fades. Here the grass alpha goes from 1 to 0.
		iTween.ValueTo(gameObject,iTween.Hash( "from",1.0f,"to",0.0f,"time",time,"onupdate","setAlphaGrassf"));
	}

	/// <summary>
	/// ホワイトアウト
	/// </summary>
	public void startWhiteOut( float time ){
		iTween.ValueTo(gameObject,iTween.Hash( "from",0f,"to",1.0f,"time",time,"onupdate","setAlpha"));
	}

	/// <summary>
	/// ホワイトイン
	/// </summary>
	public void startWhiteIn( float time ){
		iTween.ValueTo(gameObject,iTween.Hash( "from",1.0f,"to",0.0f,"time",time,"onupdate","setAlpha"));
	}

	/// <summary>
	/// 投げる宝石の色変え
	/// </summary>
	public void startJewelColorChange( float time ){
		// setJewelColor receives values from 1 down to 0, so the jewel darkens from white to
		// black.
		iTween.ValueTo(gameObject,iTween.Hash( "from",1.0f,"to",0.0f,"time",time,"onupdate","setJewelColor"));
	}

	/// <summary>
	/// 魔チーム演出
	/// </summary>
	public void startMagicteamEffectFade( float time ){
		iTween.ValueTo(gameObject,iTween.Hash( "from",0.0f,"to",1.0f,"time",time,"onupdate","setMagicteamAlpha"));
	}

	/// <summary>
	/// 投げるオブジェクトの種類をセットする
	/// </summary>
	public void setThrowType(){
		// ThrowType 0 uses the jewel sprites from the main atlas. Any other value uses the red
		// stone sprites from the gacha atlas.
		if(ThrowType == 0){
			Jewel.atlas =  MainAtlas.GetComponent<UIAtlas>();
			Jewel.spriteName = "icon_jewel";

			JewelWhite.atlas =  MainAtlas.GetComponent<UIAtlas>();
			JewelWhite.spriteName = "icon_jewel_white";
		}else{
			Jewel.atlas =  GachaAtlas.GetComponent<UIAtlas>();
			Jewel.spriteName = "redStone";

			JewelWhite.atlas =  GachaAtlas.GetComponent<UIAtlas>();
			JewelWhite.spriteName = "redStoneWhite";
		}
	}

	/// <summary>
	/// 大きいカードの演出のエフェクトをレア度によって変えたい時用
	/// </summary>
	public void setRareType(){
	}


	/// <summary>
	/// 終了処理
	/// </summary>
	public void end(){
		// The presentation ends here only once the cursor has passed every rare card or there were
		// no rare cards. Otherwise the call does nothing.
		if( DispRareNum == GachaNum || GachaRareNum == 0 ){
			endProcess();									
		}
	}

	/// <summary>
	/// タップ促し画像
	/// </summary>
	public void startTouchEffect(){
		TapAnimation.SetActive( true );
		GachaTouchAnimation touchAnim = TapAnimation.GetComponent<GachaTouchAnimation>();
		// This starts the prompt loop, which keeps repeating until onDiplayTap sets isEnd during
		// TOUCH_WAIT.
		touchAnim.start();
	}
	/// <summary>
	/// 白フェード用
	/// </summary>
	public void setAlpha( float alpha ){
		Alpha.color = new Color( Alpha.color.r ,Alpha.color.g ,Alpha.color.b ,alpha);
	}
	public void setAlphaGrassf( float alpha ){
		Grass.color = new Color( Grass.color.r ,Grass.color.g ,Grass.color.b ,alpha );
	}

	/// <summary>
	/// 投げるアイテムの色合
	/// </summary>
	public void setJewelColor( float alpha ){
		// Color(r,g,b) sets alpha to 1, so only the tint changes. For example, 0.5 gives a mid
		// gray.
		Jewel.color = new Color( alpha ,alpha ,alpha);
	}
	/// <summary>
	/// マジチーム演出のアルファ値を設定
	/// </summary>
	public void setMagicteamAlpha( float alpha ){
		Color colorTmp = MagicteamEffect.color;
		MagicteamEffect.color = new Color( colorTmp.r ,colorTmp.g ,colorTmp.b ,alpha );
	}

	/// <summary>
	/// ガチャAPI終了時のコールバック
	/// </summary>
	/// <param name="result">APIの戻り値</param>
	private void OnEndApi( bool result , string jsonStr){
		try{
			if(result){
				// Any exception in parsing, including a reply that is not a JSON object, is
				// caught below and shows the connection error page, as an empty reply does.
				IDictionary dic = Json.Deserialize(jsonStr) as IDictionary;
				// The value "jewel" selects 0, and any other value, including null, selects 1. If
				// the key is missing, ThrowType keeps its current value.
				if( dic.Contains("type") ){
					if(dic["type"] != null && dic["type"].ToString().Equals("jewel")){
						ThrowType = 0;
					}else{
						ThrowType = 1;
					}
				}

				if( dic.Contains("count") ){
					// GachaNum sets the upper bound for the card loops in init, so it should not
					// be larger than the number of cards received.
					GachaNum = System.Convert.ToInt32(dic["count"]);
				}

				if( dic.Contains("nextUrl") ){
					nextURL = dic["nextUrl"].ToString();
				}

				if( dic.Contains("cards") ){
					IList cards = dic["cards"] as IList;
					if(gachaCardList != null){
						gachaCardList.Clear();
					}
					gachaCardList = null;
					gachaCardList = new List<GachaCard>();
					// Every element of "cards" must be a dictionary, because the foreach casts
					// each element to one.
					foreach(IDictionary item in cards){
						GachaCard card = new GachaCard(item);
						gachaCardList.Add(card);

						// For example, rarities 0,2,0,1 add 2 to GachaRareNum.
						if(card.getRareInt() > 0){
							GachaRareNum ++;
						}
					}

				}

				if( isDebugMode == false ){
					// In debug mode the big card images are not loaded.
					LoadCardImage();					//カードの大きい絵ロード
				}

			}else{
				// On failure, an empty reply opens the connection error page, and a reply with
				// nextUrl opens that page under the app's scheme and domain. Any other reply
				// leaves the screen as it is.
				if(string.IsNullOrEmpty(jsonStr)){
					LayoutManager.GetInstance().OpenMainView( LayoutUrl.GetUrl( LayoutUrl.PARTS_URL.CONNECT_ERROR ) ,false);
				}else{
					IDictionary dic = Json.Deserialize(jsonStr) as IDictionary;
					if( dic.Contains("nextUrl") ){
						LayoutManager.GetInstance().OpenMainView( AppConfig.GetHttp() + AppConfig.GetDomain() + dic["nextUrl"].ToString() , false);
					}
				}
			}
		}catch( Exception ){
			LayoutManager.GetInstance().OpenMainView( LayoutUrl.GetUrl( LayoutUrl.PARTS_URL.CONNECT_ERROR ) ,false);
		}
	}

	/// <summary>
	/// 画面がタップされた時
	/// </summary>
	public void onDiplayTap(){
		animator.SetBool( "DisplayTap1",true );
		switch( scene ){
		case SCENE.NOMAL_RESULT:
			animator.SetBool("End",true);
			break;
		case SCENE.TOUCH_WAIT:
			GachaTouchAnimation touchAnim = TapAnimation.GetComponent<GachaTouchAnimation>();
			// Setting isEnd lets the current prompt cycle finish, and onEndAnimation then hides it
			// instead of looping.
			touchAnim.isEnd = true;
			break;
		}
	}

	/// <summary>
	/// スキップボタン押された時
	/// </summary>
	public void onSkipButton(){
		// This fades the white overlay from 0 to 1 over 0.2 seconds and then calls endProcess
		// through oncomplete, without the DispRareNum check that end makes.
		iTween.ValueTo(gameObject,iTween.Hash("from",0f,"to",1f,"time",0.2f,"onupdate","setAlpha","oncompletetarget",gameObject,"oncomplete","endProcess"));
	}


	/// <summary>
	/// カードグループの子要素のビジュアルをレア度に応じて変更
	/// </summary>
	/// <param name="i">GachaCardListのインデックス</param>
	private void setCardGroupChild( int i ){
		GachaCard card = getDispCardData( i );
		int rareInt = card.getRareInt();

		// The index i selects both the card data and the CardGroupChild entry, so the two must
		// stay in the same order.
		Transform rareSprite = CardGroupChild[i].transform.FindChild("Sprite");
		Transform normalTexture = CardGroupChild[i].transform.FindChild("Texture");

		// A rare card shows only its sprite. Any other card shows the texture, filled with its
		// small image.
		if( rareInt > 0 ){
			normalTexture.gameObject.SetActive( false );
			rareSprite.gameObject.SetActive( true );
		}else{
			normalTexture.gameObject.SetActive( true );
			rareSprite.gameObject.SetActive( false );

			UITexture texture = normalTexture.GetComponent<UITexture>();
			texture.mainTexture = getSmallImage( i );
		}
	}

	/// <summary>
	/// 大きいカードのテキストの表示を変更
	/// </summary>
	/// <param name="p">GachaCardListのインデックス</param>
	private void setCardDetail( int p ){
		GachaCard card = getDispCardData( p );
		// Each placeholder in the defaltCardDetail template is replaced in turn. A placeholder
		// that is not in the template is simply skipped.
		this.CardDetail.text = defaltCardDetail.Replace("[element]" ,card.Element);
		this.CardDetail.text = this.CardDetail.text.Replace("[name]" ,card.Name);
		this.CardDetail.text = this.CardDetail.text.Replace("[rarity]" ,card.Rarity);
		this.CardDetail.text = this.CardDetail.text.Replace("[words]" ,card.Words);

		// The card face and the cut-in show the same big image.
		CardImage.mainTexture = card.bigImage;
		CutInImage.mainTexture = card.bigImage;
	}

	/// <summary>
	/// ガチャ終了時に呼ばれるメソッド
	/// </summary>
	private void endProcess(){
		if(isDebugMode == false){
			// nextURL is a path, so the app's scheme and domain are added in front of it.
			LayoutManager.GetInstance().OpenMainView( AppConfig.GetHttp() + AppConfig.GetDomain() + nextURL ,false);

		}else{
			// In debug mode the Animator is told to restart instead of leaving the screen.
			animator.SetBool("IsRestart",true);
			animator.SetBool("DownloadEnd",false);
		}
		
		// Each card gets OnDestroy before the list is cleared, and the list stays null until
		// OnEndApi builds a new one.
		if(gachaCardList != null){
			foreach(GachaCard card in gachaCardList){
				card.OnDestroy();
			}
			gachaCardList.Clear();
		}
		gachaCardList = null;
	}
}
