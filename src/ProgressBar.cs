/*
 * Draws a clipped progress fill, an optional value label and an optional timer label. The fill
 * follows animatedValue divided by MaxValue, and the label shows value alone or as value/max; both
 * are redrawn every frame. Setting Value jumps at once, while AnimatedValue tweens value and
 * animatedValue together towards a target.
 */
using UnityEngine;
using DG.Tweening;

public class ProgressBar : MonoBehaviour {
    const float epsilon = 0.1f;

    public bool visibleFill;
	public bool animateChanges;
	public float animationDuration; // how long the animation takes
	public bool showTotal; // show value/maxValue
	public int value;
	public float animatedValue;
	public int targetValue;
	private int maxValue; // maximum resource value
	tk2dClippedSprite progressSprite;
	tk2dTextMesh valueLabel, timerLabel;

	void Awake () {
		// Each child is optional; a missing one leaves its field null, and UpdateProgress skips
		// that part.
		Transform go = transform.Find("ProgressFront");
		if (go != null) {
			progressSprite = go.GetComponent<tk2dClippedSprite>();
		}
		go = transform.Find("ValueText");
		if (go != null) {
			valueLabel = go.GetComponent<tk2dTextMesh>();
		}
		go = transform.Find("TimerText");
		if (go != null) {
			timerLabel = go.GetComponent<tk2dTextMesh>();
		}

		UpdateProgress();
	}

	public void UpdateProgress() {
		if (progressSprite != null) {
			// For example, animatedValue 30 with MaxValue 120 clips the fill at 0.25 of its width.
			float clipRatio = animatedValue / maxValue;
			
			// workaround for trimmed and worldspace scale
			progressSprite.clipTopRight = new Vector2(clipRatio, 1);
		}
		if (valueLabel != null) {
			if (showTotal) {
				valueLabel.text = string.Format("{0}/{1}", Utils.NumberToShortString (value), Utils.NumberToShortString (maxValue));
			}
			else {
				valueLabel.text = string.Format("{0}", Utils.NumberToShortString (value));
			}
		}
	}

	void Update() {
		UpdateProgress();
	}

	public int MaxValue {
		get { return maxValue; }
		set { maxValue = value; }
	}

	public int Value {
		get { return value; }
		set {
            // Setting Value jumps immediately with no animation, while AnimatedValue tweens
            // towards the target; a tween still running is stopped and the target follows.
			DOTween.Kill(this);
            this.value = value;
			this.animatedValue = value;
			this.targetValue = value;

			UpdateProgress();
		}
	}

	public int AnimatedValue {
		// Reads back the target rather than the value that may still be mid-tween.
		get { return targetValue; }
		set {
			if (value != targetValue) {
				targetValue = value;
				
				// Both tweens use this object as their id, so the Value setter can stop them
				// together.
				DOTween.To(()=> this.value, x=> this.value = x, value, animationDuration).SetEase (Ease.OutCirc).SetId(this);
				DOTween.To(()=> this.animatedValue, x=> this.animatedValue = x, value, animationDuration).SetEase (Ease.OutCirc).SetId(this);

				UpdateProgress();
			}
		}
	}

	public int TimerValue {
		set {
			if (timerLabel != null) {
				if (value > -1) {
					// For example, 125 gives 2 minutes and 5 seconds, shown as 02:05; any value of
					// -1 or below shows Full.
					int minutes = value / 60;
					int seconds = (value - minutes * 60);

					timerLabel.text = string.Format ("{0:00}:{1:00}", minutes, seconds);
				}
				else {
					timerLabel.text = "Full";
				}
			}
		}
	}
}
