using UnityEngine;
using DG.Tweening;

public class Sparks : MonoBehaviour {
	tk2dSpriteAnimator anim;
	int loops = 0;
	float timer = 0;

	void Awake () {
		anim = GetComponent<tk2dSpriteAnimator> ();
		anim.AnimationCompleted = AnimationComplete;
		timer = 0;
	}

	void OnDestroy () {
	}
	
	// Update is called once per frame
	void Update () {
		// Only counts down once the last burst hides the sprite; while a burst still has loops
		// left, no new burst starts.
		if (timer > 0) {
			timer -= Time.deltaTime;
			
		} else if (loops <= 0) {
			DoAnimation();
			timer = 0;
		}
	}

	void DoAnimation ()
	{
		// Int Range excludes the max, so each burst plays once or twice.
		loops = Random.Range (1, 3);
		GetComponent<tk2dSprite> ().color = Color.white;
		anim.PlayFrom (0);
	}

	void AnimationComplete (tk2dSpriteAnimator sprite, tk2dSpriteAnimationClip clip) {
		loops--;

		if (loops <= 0) {
			GetComponent<tk2dSprite> ().color = Color.clear;
			// Int Range gives a whole 1 to 4 second pause.
			timer = Random.Range (1, 5);
		} else {
			anim.PlayFrom (0);
		}
	}
}
