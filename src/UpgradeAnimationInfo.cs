/*
 * Controls how a city object appears or disappears during an upgrade. Upgrade plays the animation
 * at once, or, when another UpgradeAnimationInfo is set, waits for that object's
 * OnAnimationComplete event, so objects can be chained one after another. Playing activates the
 * hidden object and runs a drop or pop tween, with optional smoke and a sound, all offset by
 * delay. The finishing tween raises OnAnimationComplete. Disappear either scales the object down
 * or waits, then raises the same event and deactivates the object.
 */
using UnityEngine;
using System;
using DG.Tweening;

public class UpgradeAnimationInfo : MonoBehaviour {

	public UpgradeAnimationInfo appearAfterUpgradeAnimation = null;
	public UpgradeAnimationType animationType;
	public float delay = 0.0f;
	public UpgradeAnimationEffectType effectType = UpgradeAnimationEffectType.NONE;
	public Vector3 effectPosition = Vector3.zero;
	public DisappearAnimationType disappearAnimation = DisappearAnimationType.NONE;
	public float disappearDelay = 1f;
	readonly float constantDelay = 0f;

	public event Action OnAnimationComplete;

	public void Upgrade()
	{
		if (appearAfterUpgradeAnimation != null) {
			Utils.Log ("attaching appear trigger " + gameObject.name);

			// The handler stays subscribed, so each later completion on that object calls
			// PlayUpgradeAnimation again, including the one raised by its Disappear. Once this
			// object is active, such a call only logs.
			appearAfterUpgradeAnimation.OnAnimationComplete += PlayUpgradeAnimation;
		} else {
			PlayUpgradeAnimation();
		}
	}

	public void PlayUpgradeAnimation () {
		// An already active object is not animated again. Activating it first lets the tweens and
		// delayed calls run on this transform.
		if (!gameObject.activeSelf) {
			gameObject.SetActive (true);

			switch (animationType) {
			case UpgradeAnimationType.DropFromSky:
				DropFromSky ();
				break;
			case UpgradeAnimationType.PopFromGround:
				PopFromGround ();
				break;
			}
		} else {
            Debug.LogWarning("Object inactive " + (gameObject.name));
		}
	}

	void DropFromSky ()
	{
		Vector3 localPosition = transform.localPosition;
		// The object starts one screen height above its resting spot and falls back to it over 1
		// second with an InQuint ease.
		transform.localPosition += tk2dCamera.Instance.ScreenExtents.height* Vector3.up;
		transform.DOLocalMove (localPosition, 1.0f).SetDelay (delay + constantDelay).SetEase (Ease.InQuint).OnComplete (TriggerAnimationCallback);
		// On landing at delay + 1, the Y scale shrinks by 0.3 and the X scale grows by 0.4 over
		// 0.25s and then returns, a squash lasting 0.5s in all.
		transform.DOScaleY (-0.3f, 0.25f).SetRelative ().SetDelay (delay + constantDelay + 1).SetLoops (2, LoopType.Yoyo);
		transform.DOScaleX (0.4f, 0.25f).SetRelative ().SetDelay (delay + constantDelay + 1).SetLoops (2, LoopType.Yoyo);
		if (effectType == UpgradeAnimationEffectType.Smoke) {
			Utils.DelayedCall (transform, delay + constantDelay + 1, AddSmokeEffect);
		}

		MasterAudio.PlaySoundAndForget("Build Whoosh", 1, null, constantDelay + delay + 0.6f, null);
	}

	void TriggerAnimationCallback ()
	{
		if (OnAnimationComplete != null) {
			OnAnimationComplete ();
		}
	}

	void AddSmokeEffect ()
	{
		GameObject smoke = Instantiate(Resources.Load("City/BuildSmoke")) as GameObject;
		smoke.transform.parent = transform.parent;
		smoke.transform.localPosition = transform.localPosition + effectPosition;
		smoke.GetComponent<Renderer> ().sortingLayerID = transform.GetComponent<Renderer> ().sortingLayerID;
		smoke.GetComponent<Renderer> ().sortingOrder = transform.GetComponent<Renderer> ().sortingOrder + 1;
		Destroy (smoke, smoke.GetComponent<ParticleSystem> ().duration + smoke.GetComponent<ParticleSystem> ().startDelay);
	}

	void PopFromGround ()
	{
		transform.localScale = Vector3.zero;
		Utils.Log ("playing appear animation " + gameObject.name + ", " + delay);

		transform.DOScale (Vector3.one, 0.5f).SetDelay (delay + constantDelay).SetEase (Ease.OutBounce).OnComplete (TriggerAnimationCallback);
		if (effectType == UpgradeAnimationEffectType.Smoke) {
			Utils.DelayedCall (transform, delay + constantDelay, AddSmokeEffect);
		}
		MasterAudio.PlaySoundAndForget("Build Pop", 1, null, constantDelay + delay, null);
	}

	public void Disappear(bool animate = false) {
		if (disappearAnimation == DisappearAnimationType.ScaleDown) {

			// Both branches raise OnAnimationComplete before deactivating the object, so a chained
			// object can start while this one vanishes.
			transform.DOScale (Vector3.zero, 0.25f).SetEase (Ease.InBack).OnComplete (() => { 
				TriggerAnimationCallback (); 
				gameObject.SetActive (false);
				var anim = GetComponent<BuildingIdleAnimation> ();
				if (anim != null) {
					anim.Pause();
				}
			});
		} else if (disappearAnimation == DisappearAnimationType.NONE) {
			Utils.DelayedCall (transform, disappearDelay, () => {
				TriggerAnimationCallback(); 
				gameObject.SetActive (false);
				var anim = GetComponent<BuildingIdleAnimation> ();
				if (anim != null) {
					anim.Pause();
				}
			});
		}
	}

	void ResumeIdleAnimation(float delay = 1) {
		Utils.DelayedCall (transform, delay, () => {
			var anim = GetComponent<BuildingIdleAnimation> ();
			if (anim != null) {
				anim.Resume();
			}
		});
	}
}
