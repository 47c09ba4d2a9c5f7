/*
 * Scrolls a UI texture sideways by shifting its UV rect x each frame, wrapping from 1 down to -1.
 */
using UnityEngine;

public class NguiSephiUVAnimation : MonoBehaviour
{
	public UITexture m_Texture;
	public float duration;
	
	System.DateTime time;
	
	void Start () 
	{
		time = System.DateTime.Now;
	}
	
	void Update () 
	{
		float u = m_Texture.uvRect.x + (1f / Application.targetFrameRate) / duration;
		
		if (u >= 1f)
		{
			u -= 2f;
		}
		
		m_Texture.uvRect = new Rect(u,m_Texture.uvRect.y,m_Texture.uvRect.width,m_Texture.uvRect.height);
	}
}
