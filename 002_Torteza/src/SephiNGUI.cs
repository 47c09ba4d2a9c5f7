/*
 * Scales an object by the current view aspect divided by 0.5625 (9/16); an aspect of 0.75, for
 * example, gives a factor of about 1.333. UpdateScale always multiplies the scale captured in
 * Awake, so repeated calls do not compound.
 */
using UnityEngine;
using Torteza.Resource;
using Web;
using Gui;

public class SephiNguiAspect : MonoBehaviour
{
	public const float BASE_ASPECT = 0.5625f;

	// このオブジェクトのスケールが操作対象かどうか
	public bool isActive = true;

	// 基準スケール
	Vector3 baseScale = Vector3.zero;

	// 拡大値
	float multScale = 1.0f;

	void Awake()
	{
		this.baseScale = this.transform.localScale;
	}

	public float GetMultScale()
	{
		return this.multScale;
	}

	public void UpdateScale()
	{
		float aspect = Gui.LayoutManager.GetInstance().GetViewAspect();
		// The factor is stored even when isActive is false, so GetMultScale still reports it.
		this.multScale = aspect / BASE_ASPECT;
		Vector3 scale = this.baseScale;

		if( this.isActive == true )
		{
			this.transform.localScale = new Vector3(scale.x * this.multScale, scale.y * this.multScale, scale.z * this.multScale);
		}
	}
}


/// <summary>
/// Start and Update here are empty.
/// </summary>
public class SephiNguiAtlasLoader : MonoBehaviour
{
	void Start()
	{
	}

	void Update()
	{
	}
}
