using UnityEngine;
using Holoville.HOTween;

public class PachinkoBulb : MonoBehaviour {

	private tk2dSprite onSprite;

	// Use this for initialization
	void Awake () {
		onSprite = transform.Find("BulbOn").GetComponent<tk2dSprite>();
		// Every bulb starts inactive with alpha 0.
		TurnOff();
	}

	public void Flash()
	{
		// Switches the sprite on (Awake switched it off), fades to full in 0.1 s and back, so one
		// flash lasts about 0.2 s.
		onSprite.gameObject.SetActive(true);
		HOTween.To(onSprite, 0.1f, new TweenParms().Prop("color", new Color(1,1,1,1)).Loops(2, LoopType.YoyoInverse));
	}

	public void OnOff(float onDuration, float offDuration, float stayOnDuration = 0)
	{
		// Tweens still running on the sprite are killed first, so an old cycle cannot override
		// this one.
		HOTween.Kill(onSprite);
		onSprite.gameObject.SetActive(true);
		HOTween.To(onSprite, onDuration, new TweenParms().Prop("color", new Color(1, 1, 1, 1)));
		// The fade-out starts after fade-in plus hold; OnOff(0.2, 0.3, 1) leaves the bulb off and
		// inactive at 1.5 s.
		HOTween.To(onSprite, offDuration, new TweenParms().Prop("color", new Color(1, 1, 1, 0)).Delay(onDuration + stayOnDuration).OnComplete(TurnOff));
	}

	public void TurnOff()
	{
		onSprite.gameObject.SetActive(false);
		onSprite.color = new Color(1, 1, 1, 0);
	}

	public void TurnOn()
	{
		onSprite.gameObject.SetActive(true);
		onSprite.color = new Color(1, 1, 1, 1);
	}
}
