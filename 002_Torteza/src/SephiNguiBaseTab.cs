/*
 * Holds a tab's selected flag, and subclasses can add behaviour by overriding SetSelected.
 */
using UnityEngine;

public class SephiNguiBaseTab : MonoBehaviour 
{
	// 選択かどうか
	public bool selected = false;

	public virtual void SetSelected(bool _selected)
	{
		this.selected = _selected;
	}

}
