/*
 * Loops a tap prompt in two phases. StartAnimation plays the four corner parts, onEndMove swaps
 * them for the circle and touch parts, and onEndAnimation restarts the corners after half a
 * second. Once isEnd has been set from outside, onEndAnimation deactivates the object instead.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// タッチアニメーションを扱うクラス。
/// </summary>
public class GachaTouchAnimation : MonoBehaviour {
			
	/// <summary>
	/// The array is indexed by TOUCH_ANIM_PARTS, so it needs at least six entries in that enum's
	/// order.
	/// </summary>
	public GameObject[] touchAnimParts;
	public bool isEnd = false;
			
	public enum TOUCH_ANIM_PARTS {
		LEFT_UP		= 0,
		LEFT_DOWN	= 1,
		RIGHT_UP	= 2,
		RIGHT_DOWN	= 3,
		CIRCLE		= 4,
		TOUCH		= 5,
	}
	
	public void start(){
		StartCoroutine( StartAnimation() );
	}

	/// <summary>
	/// Any tween found on the part is rewound and enabled, so a reused part replays from its start.
	/// </summary>
	void startAnimation(GameObject _gameObject) {
		_gameObject.SetActive(true);
		TweenPosition tp = _gameObject.GetComponent<TweenPosition>();
		if ( tp != null ){
			tp.ResetToBeginning();
			tp.enabled = true;
		}
		TweenScale ts = _gameObject.GetComponent<TweenScale>();
		if ( ts != null ){
			ts.ResetToBeginning();
			ts.enabled = true;
		}
		TweenAlpha ta = _gameObject.GetComponent<TweenAlpha>();
		if ( ta != null ){
			ta.ResetToBeginning();
			ta.enabled = true;
		}
	}

	public void onEndMove () {
		touchAnimParts[(int)TOUCH_ANIM_PARTS.LEFT_UP].SetActive(false);
		touchAnimParts[(int)TOUCH_ANIM_PARTS.LEFT_DOWN].SetActive(false);
		touchAnimParts[(int)TOUCH_ANIM_PARTS.RIGHT_UP].SetActive(false);
		touchAnimParts[(int)TOUCH_ANIM_PARTS.RIGHT_DOWN].SetActive(false);
		startAnimation(touchAnimParts[(int)TOUCH_ANIM_PARTS.CIRCLE]);
		startAnimation(touchAnimParts[(int)TOUCH_ANIM_PARTS.TOUCH]);
	}

	public void onEndAnimation () {
		if( isEnd ){
			this.gameObject.SetActive(false);
		}else{
			StartCoroutine( StartAnimation( 0.5f ) );
		}
	} 

	public IEnumerator StartAnimation(float delay = 0){
		// Clearing isEnd first lets start() run again after an earlier stop. A tap during the
		// delay still sets it back to true.
		isEnd = false;
		yield return new WaitForSeconds(delay);
		touchAnimParts[(int)TOUCH_ANIM_PARTS.CIRCLE].SetActive(false);
		touchAnimParts[(int)TOUCH_ANIM_PARTS.TOUCH].SetActive(false);
		startAnimation(touchAnimParts[(int)TOUCH_ANIM_PARTS.LEFT_UP]);
		startAnimation(touchAnimParts[(int)TOUCH_ANIM_PARTS.LEFT_DOWN]);
		startAnimation(touchAnimParts[(int)TOUCH_ANIM_PARTS.RIGHT_UP]);
		startAnimation(touchAnimParts[(int)TOUCH_ANIM_PARTS.RIGHT_DOWN]);
	}
}
