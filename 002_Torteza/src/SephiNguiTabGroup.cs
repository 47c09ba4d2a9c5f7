/*
 * Makes the child SephiNguiBaseTab components act as one tab set. Start adds a click trigger to
 * each tab that calls OnSelectedTabItem with that tab. The handler marks only that tab selected
 * and forwards it to onSelectedTab. SetSelectedAt selects by index and raises no event.
 */
using UnityEngine;

public class SephiNguiTabGroup : MonoBehaviour {

	public EventDelegate onSelectedTab;		// タブ切り替えの時のイベント
	private SephiNguiBaseTab[] selectedTabs;

	// Use this for initialization
	void Start () {
		selectedTabs = GetComponentsInChildren<SephiNguiBaseTab>();
		if( selectedTabs != null ) {
			foreach (SephiNguiBaseTab t in selectedTabs) {
				UIEventTrigger trigger = t.gameObject.AddComponent<UIEventTrigger>();
				EventDelegate ed = new EventDelegate (this, "OnSelectedTabItem");
				// The delegate's first parameter is bound to this tab, so the handler receives the
				// tab that was clicked.
				ed.parameters [0].value = t;
				trigger.onClick.Add(ed);
			}
		}
	}

	/// <summary>
	/// タブ選択処理
	/// </summary>
	/// <param name="selectedTab">Selected tab.</param>
	private void OnSelectedTabItem(SephiNguiBaseTab selectedTab) {
		foreach (SephiNguiBaseTab t in selectedTabs) {
			if (t == selectedTab) {
				t.SetSelected (true);
			} else {
				t.SetSelected (false);
			}
		}
		// 必要ならタブ切り替えイベント発行
		if (onSelectedTab != null) {
			// The chosen tab is written into the delegate's first parameter before it runs.
			onSelectedTab.parameters [0].value = selectedTab;
			onSelectedTab.Execute ();
		}
	}

	/// <summary>
	/// 指定したindexのタブを選択状態に.
	/// </summary>
	/// <param name="tabIndex">Tab index.</param>
	public void SetSelectedAt(int tabIndex) {
		// Before Start runs, selectedTabs is null and the call does nothing. An index at or past
		// the tab count is ignored, and a negative index deselects every tab.
		if( selectedTabs != null && tabIndex < selectedTabs.Length ) {
			int i = 0;
			foreach (SephiNguiBaseTab t in selectedTabs) {
				if (i == tabIndex) {
					t.SetSelected (true);
				} else {
					t.SetSelected (false);
				}
				i++;
			}
		}
	}
}
