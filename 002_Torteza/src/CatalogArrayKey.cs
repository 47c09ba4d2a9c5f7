/*
 * Holds the key strings for reading the local catalog JSON, which sit as constants on one class.
 * Top-level lists and dictionary sections use long names, per-card fields use three-letter codes,
 * and one key names the error display type. Changing a value changes the key that is looked up.
 */
using UnityEngine;

/// <summary>
/// ローカルカタログ情報Jsonのキーリスト
/// </summary>
public class CatalogArrayKey
{
	public const string userCardIdList = "userCardIdList";//!< ユーザーの持っているカード
	public const string gameCardList = "gameCardList";//!< ゲーム上のすべてのカード
	/// <summary>
	/// Per-card fields use short three-letter keys, unlike the list and section keys around them.
	/// </summary>
	public const string cardId = "cid"; //!< カードID
	public const string creationId = "cre"; //!< 作品ID
	public const string characterId = "chr"; //!< 伝説ID
	public const string rarity = "rar"; //!< レアリティ
	public const string element = "ele"; //!< 属性
	public const string viewId = "vid"; //!< 番号
	public const string limited = "lmt"; //!< 限定カードかどうか
	public const string name = "nam"; //!< カード名
	public const string maxEvolution = "mev"; //!< 最大変身回数
	public const string version = "ver"; //!< カードを取得したバージョン
	
	public const string gameCreationList = "gameCreationList"; //!< ゲーム上のすべての作品
	public const string newCardIdList = "newCardIdList"; //!< NewカードIDリスト
	public const string lvMaxCardIdList = "lvMaxCardIdList"; //!< 最大レベルカードリスト
	public const string evolutionCardIdList = "evolutionCardIdList"; //!< 変身カードリスト
	public const string memoryStone = "memoryStone";
	/// <summary>
	/// Only sum carries a note, marking it as the cumulative total; memoryStone, realPt, pt and
	/// goal have none.
	/// </summary>
	public const string sum = "sum"; //累計
	public const string realPt = "realPt";
	public const string pt = "pt";
	public const string goal = "goal";
	
	public const string getStone = "getStone"; //!< 合成獲得石数
	public const string cardInfo = "cardInfo";
	public const string maxLv = "maxLv"; //!< 辞典：最大レベル
	public const string maxAtt = "maxAtt"; //!< 辞典：最大攻撃力
	public const string maxDef = "maxDef"; //!< 辞典：最大防御力
	public const string cost = "cost"; //!< 辞典：コスト
	public const string description = "description"; //!< 辞典：説明
    public const string words = "words"; //!< 辞典：ガックリ
	public const string creationName = "creationName"; //!< 作品名
	public const string cardMax = "cardMax";
	public const string findCount = "findCount";
	
	/// <summary>
	/// The stored key is the lowercase string "errortype", which is spelled differently from the
	/// field name errType.
	/// </summary>
	public const string errType = "errortype"; //!< エラー表示タイプ
}
