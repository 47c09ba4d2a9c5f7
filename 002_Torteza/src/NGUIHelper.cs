/*
 * Restarts each TweenAlpha on the object whose tweenGroup matches the group, and sets its finish
 * callback.
 */
using UnityEngine;

public class NGUIHelper {
	public NGUIHelper () {
	}

	public enum PANEL_ALPHA_GRUPE{
		OPEN,
		CLOSE
	}

	public static void AlphaStart(GameObject gameObject, PANEL_ALPHA_GRUPE group, EventDelegate eventDelegate = null, float duration = 0f) {
		TweenAlpha[] tweens = gameObject.GetComponents<TweenAlpha>();
		foreach( TweenAlpha tween in tweens) {
			if( tween.tweenGroup == (int)group ) {
				// 再生中だとおかしくなる
				tween.ResetToBeginning();
				// A zero duration keeps each tween's own duration.
				if( duration != 0f ){
					tween.duration = duration;
				}
				tween.SetOnFinished(eventDelegate);
				tween.enabled = true;
			}
		}
	}
}
