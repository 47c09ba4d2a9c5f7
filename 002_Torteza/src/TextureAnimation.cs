/*
 * Animates a UITexture as a flipbook over a sprite sheet, moving uvRect to the next frame every
 * m_ChangeSpanTime seconds of wall-clock time. The frame index runs from 0 to max inclusive, then
 * wraps to 0.
 */
using UnityEngine;

public class TextureAnimation : MonoBehaviour
{
	public int width;
	public int height;
	public int num_width;
	public int num_height;
	public int max;
	//切り替え時間
	public float m_ChangeSpanTime;

	Vector2 position;
	Vector2 size;

	System.DateTime switchedTime;
	
	UITexture texture;
			
	int index = 0;     //uvを示すインデックス       
	
	void Start()
	{      
		index = 0;
		texture = GetComponent<UITexture>();

		// One frame as a fraction of the texture; 64-pixel frames on a 256-pixel texture, for
		// example, give 0.25.
		size = new Vector2((float)width/texture.mainTexture.width,(float)height/ texture.mainTexture.height);
		//uv座標をインデックスから求め、Materialのuv座標を設定。
		setUV();
		switchedTime = System.DateTime.Now;
	}
    
	void Update()
	{
		if ((System.DateTime.Now - switchedTime).TotalSeconds >= m_ChangeSpanTime)
		{
			index += 1;    
			if (index > max)
			{
				index = 0;
			}
			//uv座標をインデックスから求め、Materialのuv座標を設定。
			setUV();         
			switchedTime = System.DateTime.Now;
		}      
	} 
	void setUV()
	{
		// With num_width 4, index 5 gives column 1 and row 1. Rows advance as uvRect y increases,
		// which is upward in UV space.
		int i = index % num_width;
		int j = index / num_width;

		position = new Vector2(size.x * i, size.y *  j );

		texture.uvRect = new Rect(position,size);
	}

}
