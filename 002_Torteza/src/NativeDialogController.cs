/*
 * Shows an OK/Cancel native dialog built from a URL-escaped JSON message. Once the user answers,
 * it opens the message's url on OK and removes itself. parse supplies the texts and url, and
 * Update polls the dialog result each frame.
 */
using UnityEngine;
using System.Collections.Generic;
using MiniJSON;

/// <summary>
/// ネイティブ用ダイアログ表示
/// </summary>
/// Boxを使った比較的実装容易なダイアログを生成
public class NativeDialogController : MonoBehaviour {

	static NativeDialogController m_NativeDialogController	= null;

	private	string	message;
	private string	url;

	// Use this for initialization
	void Start() {
	}
	
	// Update is called once per frame
	void Update() {

		if( NativeDialogBox.getResult() != -1 ) {

			if ( NativeDialogBox.getResult() == 1 ) {
				// Concatenating with string.Empty turns a null url into an empty string.
				Application.OpenURL( string.Empty + url );
			}
			Destroy( gameObject );		// GameObjectを削除してComponentを触れなくしているので、ここだけは例外として、thisを消している。
			Destroy( this );
		}
	}

	public void parse(string message) {
		if ( string.IsNullOrEmpty(message) == false ) {
			string unescapeStr = WWW.UnEscapeURL(message);
			Dictionary<string, object> msg_dic = Json.Deserialize(unescapeStr) as Dictionary<string, object>;
						
			// The url, subject, body, OK and NO keys must all be present and hold strings, or the
			// lookup or cast throws.
			url = (string)msg_dic["url"];
			NativeDialogBox.DialogBoxOkCancel((string)msg_dic["subject"], (string)msg_dic["body"], (string)msg_dic["OK"], (string)msg_dic["NO"]);
		}
	}
}
