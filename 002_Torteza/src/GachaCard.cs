/*
 * Builds a gacha card from JSON, either raw text or an already parsed dictionary, using the same
 * keys both ways, and manages its two card images. startImageLoad starts the loaders; the caller
 * then polls bigImageLoadWait and smallImageLoadWait while isLoad returns true. Each finished
 * loader leaves its texture in bigImage or smallImage and is disposed, and OnDestroy drops both
 * textures and disposes any loader still pending.
 */
using MiniJSON;
using System.Collections;
using UnityEngine;

public class GachaCard
{
	public int _no;		//番号
	/// <summary>
	/// The setter stores the raw JSON value and the getter subtracts one, so "no": 3 reads back as
	/// 2 while _no keeps 3.
	/// </summary>
	public int No
	{
		get { return this._no-1; }
		private set { this._no = value; }
	}
	public int CardId { get; private set; }	// カードID
	public int CreationId { get; private set; }	// カード素材ID
	public string Name { get; private set; }	//名前
	public string Element { get; private set; }	//属性
	public string Rarity { get; private set; }	//レア度
	public string Words { get; private set; }	// 一言メッセージ
	public int New { get; private set; }		// 新規フラグ
	
	public Texture2D smallImage;
	public Texture2D bigImage;

	private SephiNativeImageLoader bigLoad = null;
	private SephiNativeImageLoader smallLoad = null;

	public GachaCard( string data )
	{
		// If the text is not a JSON object, json is null and the first lookup throws.
		IDictionary json = Json.Deserialize(data) as IDictionary;
		No = System.Convert.ToInt32( json["no"] );
		CardId = System.Convert.ToInt32( json["cardId"] );
		CreationId = System.Convert.ToInt32( json["creationId"] );
		Name = json["name"].ToString();
		Element = json["element"].ToString();
		Rarity = json["rarity"].ToString();
		Words = json["words"].ToString();
		New = System.Convert.ToInt32( json["new"] );
	}

	public GachaCard( IDictionary apiJson )
	{
		No = System.Convert.ToInt32( apiJson["no"] );
		CardId = System.Convert.ToInt32( apiJson["cardId"] );
		CreationId = System.Convert.ToInt32( apiJson["creationId"] );
		Name = apiJson["name"].ToString();
		Element = apiJson["element"].ToString();
		Rarity = apiJson["rarity"].ToString();
		Words = apiJson["words"].ToString();
		New = System.Convert.ToInt32( apiJson["new"] );
	}

	/// <summary>
	/// Ranks by exact, case-sensitive match: "R+" gives 1, "SR" and "SSR" both give 2, and any
	/// other rarity gives 0.
	/// </summary>
	internal int getRareInt()
	{
		int rank = 0;
		if ("R+".Equals(this.Rarity))
		{
			rank = 1;
		}else if("SR".Equals(this.Rarity))
		{
			rank = 2;
		}else if("SSR".Equals(this.Rarity))
		{
			rank = 2;
		}
		return rank;
	}

	public void startImageLoad(){
		var bigPath = SephiCatalogCardItem.GetCardBigImagePath( this.CreationId.ToString(), this.CardId.ToString() );
		bigLoad = SephiNguiImageManager.Load(bigPath, TextureFormat.RGB565);
		// Only rank 0 cards request the small image, so for higher ranks smallLoad stays null and
		// smallImage is never set.
		if( this.getRareInt() == 0 ){
			var smallPath = SephiCatalogCardItem.GetCardSmallImagePath( this.CreationId.ToString(), this.CardId.ToString() );
			smallLoad = SephiNguiImageManager.Load(smallPath, TextureFormat.RGB565);
		}
	}

	public void OnDestroy()
	{
		smallImage = null;
		bigImage = null;
		if (bigLoad != null) {
			SephiNguiImageManager.Dispose (bigLoad);
			bigLoad = null;
		}
		if (smallLoad != null) {
			SephiNguiImageManager.Dispose (smallLoad);
			smallLoad = null;
		}
	}
	
	/// <summary>
	/// Poll this until isLoad is false. If the file is missing and a backup path exists, it starts
	/// the backup load once and returns, so a later call handles the result. Any other error, or a
	/// missing backup, releases the loader and leaves bigImage null.
	/// </summary>
	public void bigImageLoadWait()
	{
		if(bigLoad == null || !bigLoad.IsDone)
		{
			return;
		}
		if (bigLoad.IsError) {
			//読み込めなかった場合
			if(bigLoad.IsFileNotFound)
			{
				string _backPath = SephiCatalogCardItem.GetCardBackUpImagePath(this.CreationId.ToString(), this.CardId.ToString() );
				// Comparing with the current path keeps a missing backup from being requested
				// again on every poll.
				if(!string.IsNullOrEmpty(_backPath) && _backPath != bigLoad.imagePath)
				{
					//再読み込み
					SephiNguiImageManager.Dispose (bigLoad);
					bigLoad = null;
					bigLoad = SephiNguiImageManager.Load(_backPath, TextureFormat.RGB565);
					return;
				}
			}
		}else{
			this.bigImage = this.bigLoad.texture;
		}
		// Reached after success, after any other error, or when no usable backup exists; the
		// texture reference is taken before the loader is disposed.
		SephiNguiImageManager.Dispose (bigLoad);
		bigLoad = null;
	}

	public void smallImageLoadWait()
	{
		if(smallLoad == null || !smallLoad.IsDone)
		{
			return;
		}
		if (!smallLoad.IsError) {
			this.smallImage = this.smallLoad.texture;
		}

		SephiNguiImageManager.Dispose (smallLoad);
		smallLoad = null;
	}

	internal bool isLoad()
	{
		// Each wait method nulls its loader once that load finishes, so this turns false after
		// both have completed, and is also false before startImageLoad runs.
		return ((smallLoad != null) || (bigLoad != null));
	}
}
