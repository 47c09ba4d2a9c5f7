/*
 * Shows a work's name in the card collection scene and keeps its "cre" id. Other code reads that
 * id to match the label against tab buttons, and reads the displayed text.
 */
using UnityEngine;
using System.Collections;

// カードコレクションシーンでの作品名のみ表示する
public class SephiCatalogCreationLabel : MonoBehaviour {

    public UILabel label;

    // この作品のcreationId  ※（タブボタンと当たり判定で判定するために使用）
    private string creationId;

    // 作品情報をセットする
    public void SetCreationInfo(System.Collections.IDictionary info) {
        // 作品名
        if (label != null){
            // "creationName" is read only when a label exists. "cre" is always read.
            label.text = info["creationName"].ToString();
        }
        // creationId 取得
        creationId = info["cre"].ToString();
    }

    public string GetCreationId()
    {
        return creationId;
    }

    public string GetText() {
        if (label != null) {
            return label.text;
        }
        // Without a label this returns an empty string rather than null.
        return string.Empty;
    }
}
