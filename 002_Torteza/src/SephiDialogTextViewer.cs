/*
 * Fades in a scrolling text view. Awake hides the view and its bar, and StartViewer sets the text,
 * restarts both alpha tweens and shows them. The label and its collider are refreshed before the
 * scroll position is reset, so the reset uses the new text size.
 */
using UnityEngine;
using System.IO.Compression;
using Ionic.Zip;

public class SephiDialogTextViewer : MonoBehaviour
{
	[SerializeField][Header("Alpha")]
	public TweenAlpha scrollViewAlpha;
	public TweenAlpha scrollBarAlpha;

	[SerializeField][Header("各Object")]
	public UIScrollView m_ScrollView;
	public UIScrollBar m_ScrollBar;
	public UILabel label;

	void Awake()
	{
		scrollViewAlpha.gameObject.SetActive(false);
		scrollBarAlpha.gameObject.SetActive(false);
	}

	public void StartViewer(string text)
	{
		label.text = text;

		scrollViewAlpha.ResetToBeginning();
		scrollViewAlpha.enabled = true;
		scrollBarAlpha.ResetToBeginning();
		scrollBarAlpha.enabled = true;
		scrollViewAlpha.gameObject.SetActive(true);
		scrollBarAlpha.gameObject.SetActive(true);

		label.Update();
		label.ResizeCollider();
		m_ScrollView.ResetPosition();
	}
}
