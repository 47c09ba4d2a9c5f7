/*
 * Shows an error message, and its back button opens the top main view. Start adds a click trigger
 * only when the button has none, so an existing trigger keeps its own handlers. Open activates the
 * window directly without the base tweens, and a null or empty message leaves the previous text.
 */
using UnityEngine;
using Gui;
using Web;

public class SephiNguiErrorWindow : SephiNguiBaseWindow 
{

	public UILabel messageLabel;
	public UISprite backButton;

	void Start()
	{
		if (this.backButton != null) {

			UIEventTrigger eventTrigger = this.backButton.gameObject.GetComponent<UIEventTrigger>();
			if( eventTrigger == null )
			{
				//	イベントトリガー作成
				eventTrigger = this.backButton.gameObject.AddComponent<UIEventTrigger>();
				// The handler is bound by the method name string, so renaming OnClickToBack breaks
				// the click.
				EventDelegate del = new EventDelegate (this, "OnClickToBack");
				eventTrigger.onClick.Add(del);
			}

		}

	}

	private void OnClickToBack()
	{
		LayoutManager.GetInstance().OpenMainView(LayoutUrl.GetUrl(LayoutUrl.PARTS_URL.TOP));
	}

	public void Open(string message, System.Action callback)
	{
		if( this.messageLabel != null )
		{
			if( string.IsNullOrEmpty(message) == false )
			{
				this.messageLabel.text = message;
			}
		}

		this.gameObject.SetActive(true);
	}
}
