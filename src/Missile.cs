/*
 * Animates a missile: a tk2d sprite with a "Tail" particle child flies in an arc to a target,
 * shakes the camera, and explodes on arrival. Awake records the start position and scale, and
 * Restart puts the missile back to that pose so it can be launched again. Launch schedules every
 * stage from one moment using delayed calls and HOTween tweens. Each delay is the speed argument
 * multiplied by a fixed time, so speed stretches or compresses the whole sequence evenly.
 * Listeners get Hit at impact and Done one speed unit later.
 */
using System;
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class Missile : MonoBehaviour
{
	/// <summary>
	/// State is set to Waiting only in Restart; Launch does not read or change it.
	/// </summary>
	private enum MissileState { Waiting, Launched, Done }

	private MissileState state;
	private tk2dSprite sprite;

	private ParticleSystem tail;

	/// <summary>
	/// Flight keyframes, in speed units counted from the start of flight. Entries 0 to 4 swap
	/// sprite frames and time the tail tweens, and entry 5 is both the flight length and the moment
	/// of impact.
	/// </summary>
	private readonly float[] frameTimes = {
		1f, 1.05f, 1.8f, 2.6f, 2.65f, 3f
	};

	/// <summary>
	/// Captured in Awake, before any tween moves the missile, so Restart can return to the authored
	/// pose.
	/// </summary>
	private Vector3 initPosition;
	private Vector3 initScale;

	/// <summary>
	/// Hit fires at impact. Done fires one speed unit later, after the camera has started settling.
	/// </summary>
	public event Action Hit;
	public event Action Done;

	// Use this for initialization
	void Awake()
	{
		// The tail is stopped at once so it only emits once Launch starts it.
		sprite = GetComponent<tk2dSprite>();
		tail = transform.Find("Tail").GetComponent<ParticleSystem>();
		tail.Stop();

		initPosition = transform.position;
		initScale = transform.localScale;
	}

	/// <summary>
	/// Undoes every change Launch makes: the transform tweens, the tail's rotation and offset, the
	/// swapped sprite frame and the Color.clear applied at impact.
	/// </summary>
	public void Restart()
	{
		transform.position = initPosition;
		transform.localScale = initScale;
		transform.localRotation = Quaternion.identity;

		tail.transform.localPosition = new Vector3(0f, -0.35f);
		tail.transform.localRotation = Quaternion.identity;
		sprite.color = Color.white;
		sprite.SetSprite("rocket 0001");

		state = MissileState.Waiting;
	}

	/// <summary>
	/// Timeline at speed 1: camera rumble starts at 1s, flight runs from 2s to 5s, impact is at 5s
	/// and Done is at 6s. At speed 0.5 every time is halved.
	/// </summary>
	public void Launch(Vector3 targetPosition, Revenge revengeScreen, float speed)
	{
        // The camera is looked up by object name on each launch, so a scene without an object
        // named "tk2dCamera" fails here.
        Transform camera = GameObject.Find("tk2dCamera").transform;

		tail.Play();

		// Pre-launch rumble: eight staggered shakes on the camera's x position, with amplitudes
		// growing from 0.02 to 0.14 and a final stronger shake.
		Utils.DelayedCall(transform, speed * 1, () =>
		{
			HOTween.Shake(camera, speed * 1, new TweenParms().Prop("position", new PlugVector3X(.02f, true)), 0.02f, 0.12f);
			HOTween.Shake(camera, speed * 1, new TweenParms().Prop("position", new PlugVector3X(.04f, true)).Delay(speed * 0.1f), 0.04f, 0.12f);
			HOTween.Shake(camera, speed * 1, new TweenParms().Prop("position", new PlugVector3X(.06f, true)).Delay(speed * 0.2f), 0.06f, 0.12f);
			HOTween.Shake(camera, speed * 1, new TweenParms().Prop("position", new PlugVector3X(.08f, true)).Delay(speed * 0.3f), 0.08f, 0.12f);
			HOTween.Shake(camera, speed * 1, new TweenParms().Prop("position", new PlugVector3X(.1f, true)).Delay(speed * 0.4f), 0.1f, 0.12f);
			HOTween.Shake(camera, speed * 1, new TweenParms().Prop("position", new PlugVector3X(.12f, true)).Delay(speed * 0.5f), 0.12f, 0.12f);
			HOTween.Shake(camera, speed * 1, new TweenParms().Prop("position", new PlugVector3X(.14f, true)).Delay(speed * 0.8f), 0.14f, 0.12f);
			HOTween.Shake(camera, speed * 2, new TweenParms().Prop("position", new PlugVector3X(.1f, true)).Delay(speed * 1.2f), 0.5f, 0.12f);
		});

		Utils.DelayedCall(transform, speed * 2, () =>
		{
			// Horizontal and vertical motion are separate tweens. x eases in toward the target for
			// the full 3 units, while y rises to 5 above the target over the first half and falls
			// to it over the second, giving an arc.
			HOTween.To(transform, speed * frameTimes[5], new TweenParms().Prop("position", new PlugVector3X(targetPosition.x)).Ease(EaseType.EaseInCubic));
			HOTween.To(transform, speed * 0.5f * frameTimes[5], new TweenParms().Prop("position", new PlugVector3Y(targetPosition.y + 5f)).Ease(EaseType.EaseInOutCubic));
			HOTween.To(transform, speed * 0.5f * frameTimes[5], new TweenParms().Prop("position", new PlugVector3Y(targetPosition.y)).Ease(EaseType.EaseInCubic).Delay(speed * 0.5f * frameTimes[5]));
			HOTween.To(transform, speed * frameTimes[5], new TweenParms().Prop("localScale", Vector3.one * 0.3f).Ease(EaseType.EaseInSine));

			// Tail tweens follow the keyframes: it flips 180 degrees between 1 and 1.05, then
			// tilts to -90 until 2.65 while shifting its offset.
			HOTween.To(tail.transform, speed * (frameTimes[1] - frameTimes[0]), new TweenParms().Prop("localRotation", new Vector3(0, 180, 0)).Ease(EaseType.EaseInCubic).Delay(speed * frameTimes[0]));
			HOTween.To(tail.transform, speed * (frameTimes[1] - frameTimes[0]), new TweenParms().Prop("localPosition", new Vector3(0, 0.2f), true).Ease(EaseType.Linear).Delay(speed * frameTimes[0]));
			HOTween.To(tail.transform, speed * (frameTimes[4] - frameTimes[1]), new TweenParms().Prop("localRotation", new Vector3(-90, 180, 0)).Ease(EaseType.EaseInCubic).Delay(speed * frameTimes[1]));
			HOTween.To(tail.transform, speed * (frameTimes[4] - frameTimes[3]), new TweenParms().Prop("localPosition", new Vector3(0, .5f), true).Ease(EaseType.Linear).Delay(speed * frameTimes[3]));

			// Sprite frames 0002 to 0006 are swapped in at keyframes 0 to 4, counted from the
			// start of flight.
			Utils.DelayedCall(transform, speed * frameTimes[0], () => { sprite.SetSprite("rocket 0002"); });
			Utils.DelayedCall(transform, speed * frameTimes[1], () => { sprite.SetSprite("rocket 0003"); });
			Utils.DelayedCall(transform, speed * frameTimes[2], () => { sprite.SetSprite("rocket 0004"); });
			Utils.DelayedCall(transform, speed * frameTimes[3], () => { sprite.SetSprite("rocket 0005"); });
			Utils.DelayedCall(transform, speed * frameTimes[4], () => { sprite.SetSprite("rocket 0006"); });

			// Impact, at keyframe 5 (3 speed units after the flight starts).
			Utils.DelayedCall(transform, speed * frameTimes[5], () =>
			{
				if (Hit != null) Hit();
				// Stops the tweens that still target the missile's own transform before the
				// explosion effects start.
				HOTween.Kill(transform);

				// Impact shakes pick a random up or down direction. The camera is then tweened
				// back to (0, 0, -20) starting 0.7 speed units later.
				HOTween.Shake(camera, speed * 1, new TweenParms().Prop("position", new Vector3(1f, (UnityEngine.Random.value < .5f ? 2 : -2)), true), 0.1f, 0.12f);
				HOTween.Shake(camera, speed * 1, new TweenParms().Prop("position", new Vector3(0f, (UnityEngine.Random.value < .5f ? 1 : -1)), true).Delay(speed * 0.2f), 0.5f, 0.12f);
				HOTween.To(camera, speed * 1, new TweenParms().Prop("position", new Vector3(0, 0, -20)).Delay(speed * 0.7f));

				Utils.DelayedCall(transform, speed * 1, () =>
				{
					if (Done != null) Done();
				});

				// The explosion is parented to the missile at a local scale of 8 and removes
				// itself when its "Boom" clip finishes.
				var explosion = ((GameObject) Instantiate(Resources.Load("Revenge/RevengeBoom"))).GetComponent<tk2dSpriteAnimator>();
				explosion.transform.parent = transform;
				explosion.transform.localPosition = Vector3.zero;
				explosion.transform.localScale = 8 * Vector3.one;
				explosion.Play("Boom");
				explosion.AnimationCompleted += delegate(tk2dSpriteAnimator a, tk2dSpriteAnimationClip c) { Destroy(explosion.gameObject); };

				tail.Stop();
				// The missile is hidden by making its sprite transparent rather than destroying
				// it, so Restart can show it again.
				sprite.color = Color.clear;
			});
		});
	}
}
