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
			// Strips the _on/_off suffix so the base name can take either suffix. Only the end of
			// the name is stripped.
			if (baseName.EndsWith("_on")) baseName = baseName.Substring(0, baseName.Length - "_on".Length);
			if (baseName.EndsWith("_off")) baseName = baseName.Substring(0, baseName.Length - "_off".Length);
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
