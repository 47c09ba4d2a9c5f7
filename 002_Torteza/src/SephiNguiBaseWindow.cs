/*
 * Serves as a base for windows that open with a height tween and close with an alpha tween. Open
 * activates the object and restarts the height tween. When that tween finishes it runs the given
 * delegate, or, if none is given and a start alpha tween exists, starts that alpha tween 0.2 s
 * later. Close sets isClosing and restarts the end alpha tween with the delegate, without
 * deactivating the object. With no tween assigned, Open or Close does nothing.
 */
using UnityEngine;
using System.Collections;

public class SephiNguiBaseWindow : MonoBehaviour 
{
	[SerializeField][Header("SephiNguiBaseWindow")]
	public TweenHeight m_TweenHeight;
	public TweenAlpha m_TweenAlpha_Start;
	public TweenAlpha m_TweenAlpha_End;

	// ウィンドウの状態
	private int stateOpened = 0;

	// 初期化フラグ
	protected bool isInitialized = false;

	

	// クローズ中かどうか
	protected bool isClosing = false;

	// Close時にコールバックする
	protected System.Action callbackClose = null;

	// 初期化
	void Start()
	{
		this.Initialize();
	}


	void Update() {
		this.UpdateBase();
	}

	protected void UpdateBase() 
	{

	}

	protected void Initialize()
	{
		// Repeat calls return early, so the body runs once per instance.
		if( this.isInitialized == true )
		{
			return;
		}
		
		this.isInitialized = true;
	}



	public virtual void Open(EventDelegate eventDelegate = null)
	{
		if (m_TweenHeight) 
		{
			this.gameObject.SetActive(true);

			if(eventDelegate != null)
			{
				m_TweenHeight.SetOnFinished(eventDelegate);
			}else if (m_TweenAlpha_Start)
			{
				m_TweenHeight.SetOnFinished(startAlpha);
			}

			m_TweenHeight.ResetToBeginning();
			m_TweenHeight.enabled = true;
		}
	}

	private void startAlpha()
	{
		StartCoroutine(_startAlpha());
	}

	private IEnumerator _startAlpha()
	{
		yield return new WaitForSeconds(0.2f);
		m_TweenAlpha_Start.ResetToBeginning();
		m_TweenAlpha_Start.enabled = true;
		yield break;
	}


	public virtual void Close(EventDelegate eventDelegate = null)
	{
		if (m_TweenAlpha_End) 
		{
			isClosing = true;
			m_TweenAlpha_End.SetOnFinished(eventDelegate);	
			m_TweenAlpha_End.ResetToBeginning();
			m_TweenAlpha_End.enabled = true;
		}
	}

}
