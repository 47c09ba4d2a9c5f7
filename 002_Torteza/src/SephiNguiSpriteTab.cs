using UnityEngine;

public class SephiNguiSpriteTab : SephiNguiBaseTab
{
	public UISprite sprite;

	// Selected/unselected sprites
	public string onName = "";
	public string offName = "";

	// Original sprite name
	string baseName = "";

	// Use this for initialization
	void Start () {
		if (sprite == null) sprite = GetComponent<UISprite>();
		if (sprite != null)
		{
			baseName = sprite.spriteName;
			// Strips the _on/_off suffixes so the base name can take either suffix. Replace works
			// anywhere in the name, not only at the end.
			baseName = baseName.Replace("_on", "");
			baseName = baseName.Replace("_off", "");
		}
	}
	
	/// <summary>
	/// Switch the sprite according to the selected state.
	/// </summary>
	
	override public void SetSelected(bool _selected)
	{
		base.SetSelected(_selected);
		if (sprite != null)
		{
			if (_selected)
			{
				// An explicit onName or offName takes priority over the derived base name with its
				// suffix.
				if (string.IsNullOrEmpty(onName)) sprite.spriteName = baseName + "_on";
				else sprite.spriteName = onName;
			}
			else if (string.IsNullOrEmpty(offName))
			{
				sprite.spriteName = baseName + "_off";
			}
			else sprite.spriteName = offName;
		}
	}
}
