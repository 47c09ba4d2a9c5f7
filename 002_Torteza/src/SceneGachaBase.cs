/*
 * Holds gacha cards and loads their images: LoadCardImage starts each card's load and sets the
 * flags, and Update then calls each card's wait methods every frame until isLoad finds no card
 * still loading. From then on Update sets the Animator's DownloadEnd flag each frame.
 */
using System.Collections.Generic;
using UnityEngine;
using Gui;

public class SceneGachaBase : NativeBaseScene
{
	//デバック.
	public bool isDebugMode;
	public bool isNoConnect;

	public Animator animator;

	public List<GachaCard> gachaCardList = null;	//リストに格納したGACHA_DATA構造体.

	public LayoutManager lm;

	/// <summary>
	/// 画像ロード中か.
	/// </summary>
	public bool isImageLoad;
	public bool isImageLoadEnd;


	// Use this for initialization
	void Start()
	{
		lm = LayoutManager.GetInstance();

		SephiNguiFooter.SetEnabled(true);
	}

	void Update()
	{
		if (isImageLoad && !isImageLoadEnd)
		{
			foreach (GachaCard card in gachaCardList)
			{
				card.bigImageLoadWait();
				card.smallImageLoadWait();
			}
			isImageLoadEnd = this.isLoad();
		}
		else if (isImageLoadEnd && gachaCardList != null)
		{
			animator.SetBool("DownloadEnd", true);
		}
	}
	/// <summary>
	/// 保存済みデータからデータを得る.
	/// </summary>
	public GachaCard getDispCardData(int p)
	{
		// Returns the first card whose No matches, or null if none does.
		GachaCard ret = null;
		foreach (GachaCard card in gachaCardList)
		{
			if (card.No == p)
			{
				ret = card;
				break;
			}
		}
		return ret;
	}
	public void LoadCardImage()
	{
		foreach (GachaCard card in gachaCardList)
		{
			card.startImageLoad();
		}

		isImageLoad = true;
		isImageLoadEnd = false;
	}
	public Texture2D getSmallImage(int no)
	{
		// Has no break, so the last matching card wins; null when nothing matches.
		Texture2D ret = null;
		foreach (GachaCard card in gachaCardList)
		{
			if (card.No == no)
			{
				ret = card.smallImage;
			}
		}
		return ret;
	}

	/// <summary>
	/// ロード判定.
	/// </summary>
	private bool isLoad()
	{
		// Returns false as soon as any card reports that it is still loading.
		foreach (GachaCard card in gachaCardList)
		{
			if (card.isLoad())
			{
				return false;
			}
		}

		return true;
	}
}
