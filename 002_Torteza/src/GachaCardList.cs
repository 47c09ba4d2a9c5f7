/*
 * Holds a card's listing fields parsed from a JSON string. Unlike GachaCard, it reads the
 * lowercase keys "cardid" and "creationid", keeps No exactly as given, and loads no images.
 */
using MiniJSON;
using System.Collections;

public class GachaCardList
{
	public int No { get; private set; }		//番号
	public int CardId { get; private set; }	// カードID
	public int CreationId { get; private set; }	// カード素材ID
	public string Name { get; private set; }	//名前
	public string Element { get; private set; }	//属性
	public string Rarity { get; private set; }	//レア度
	public string Words { get; private set; }	// 一言メッセージ
	public int New { get; private set; }		// 新規フラグ


	public GachaCardList( string data )
	{
		// Non-object text yields a null json, and the first lookup then throws.
		IDictionary json = Json.Deserialize(data) as IDictionary;
		No = System.Convert.ToInt32( json["no"] );
		CardId = System.Convert.ToInt32( json["cardid"] );
		CreationId = System.Convert.ToInt32( json["creationid"] );
		Name = json["name"].ToString();
		Element = json["element"].ToString();
		Rarity = json["rarity"].ToString();
		Words = json["words"].ToString();
		New = System.Convert.ToInt32( json["new"] );
	}
}
