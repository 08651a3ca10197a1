/*
 * Drives the Spine skeleton of a player's creature: it builds a skin from the active suit and
 * plays animations on track 0. When the wound count is positive, the skin gets a "wounded" overlay
 * on some slots. Awake must run before Init, because every other method uses the SkeletonAnimation
 * found there. Init stores the user state, applies the skin and starts the idle chain. In that
 * chain, each queued idle entry's Complete handler queues the next one, sometimes inserting a wave
 * or cry first. The one-shot actions queue idle with the same handler so the chain goes on, while
 * Raid clears the idle flag so the chain stops.
 */
using System;
using Spine.Unity;
using UnityEngine;
using System.Collections.Generic;

public class Creature : MonoBehaviour
{
	/// <summary>
	/// Looked up in Awake and used on every call below.
	/// </summary>
	private SkeletonAnimation skeletonAnimation;

	/// <summary>
	/// Time.time after which an idle cycle may insert a wave; it starts at 0, so the first idle
	/// completion waves if waving is enabled.
	/// </summary>
	private float nextWaveTime;

	private string idleAnimation;

	private bool waveWhenIdle = true;

	/// <summary>
	/// Checked by UpdateIdleAnimation on each completion; Idle sets it and Raid clears it.
	/// </summary>
	private bool idle;

	private UserState userState;

	[NonSerialized]
	private Dictionary<CreatureSuitPartName, string> slotNames;

	/// <summary>
	/// Called once per idle cycle with the name of the animation current at that moment.
	/// </summary>
	private Action<string> animationCompleteCallback;

	public Action<string> AnimationCompleteCallback
	{
		get { return animationCompleteCallback; }
		set { animationCompleteCallback = value; }
	}

	void Awake()
	{
		skeletonAnimation = GetComponent<SkeletonAnimation>();
		slotNames = new Dictionary<CreatureSuitPartName, string>();
		slotNames[CreatureSuitPartName.Body] = "body_placeholder";
		slotNames[CreatureSuitPartName.Hands] = "hand_right_open hand_left_open hand_right_fist hand_left_fist hand_right_muscle hand_left_muscle";
		slotNames[CreatureSuitPartName.Head] = "upgrade_bottom upgrade_top back_head";
		slotNames[CreatureSuitPartName.Legs] =  "leg_right_skin leg_left_skin";
	}

	public void Init(UserState userState)
	{
		this.userState = userState;
		InitSkin();
		Idle();
	}

	public Color Color
	{
		get
		{
			return new Color(skeletonAnimation.skeleton.r,
							 skeletonAnimation.skeleton.g,
							 skeletonAnimation.skeleton.b,
							 skeletonAnimation.skeleton.a);
		}

		set
		{
			skeletonAnimation.skeleton.r = value.r;
			skeletonAnimation.skeleton.g = value.g;
			skeletonAnimation.skeleton.b = value.b;
			skeletonAnimation.skeleton.a = value.a;
		}
	}

	public void InitSkin()
	{
		var regularSkeletonData = skeletonAnimation.skeletonDataAsset.GetSkeletonData(false);
		// Indexes the suit list with the stored user state, so Init or Heal must have set
		// userState first.
		var skinName = GameConfig.Instance.creatureSuits[userState.creatureSuitActive].skinName;
		var skin = regularSkeletonData.FindSkin(skinName);
		if (userState.creatureWoundCount > 0)
		{
			var injuredSkin = regularSkeletonData.FindSkin("wounded");
			// The clone gets the wounded attachments for the listed slots only, leaving the skin
			// found by name unchanged.
			var skinWithInjuries = skin.Clone();
			skinWithInjuries.CombineWith(injuredSkin, "hand_right_open eyes_skin leg_left_skin upgrade_bottom upgrade_top back_head");
			skeletonAnimation.skeleton.SetSkin(skinWithInjuries);
		}
		else
		{
			skeletonAnimation.skeleton.SetSkin(skin);
		}
		// Resets bones and slots so that the slots take the new skin's attachments.
		skeletonAnimation.skeleton.SetToSetupPose();
	}

	public void ShowSuit(CreatureSuitConfig suit)
	{
		var regularSkeletonData = skeletonAnimation.skeletonDataAsset.GetSkeletonData(false);
		var skin = regularSkeletonData.FindSkin(suit.skinName);
		// An unknown skin name logs an error and keeps the current skin and pose.
		if (skin == null)
		{
			Debug.LogError("Skin not found! " + suit.skinName);
			return;
		}
		skeletonAnimation.skeleton.SetSkin(skin);

		skeletonAnimation.skeleton.SetToSetupPose();
	}

	/// <summary>
	/// Joins slot names with trailing spaces, e.g. [Head, Legs] gives "upgrade_bottom upgrade_top
	/// back_head leg_right_skin leg_left_skin ". An empty list gives an empty string, and a part
	/// missing from slotNames throws.
	/// </summary>
	string GetSlotMask(List<CreatureSuitPartName> partNames)
	{
		string slotMask = string.Empty;
		for (int i = 0; i < partNames.Count; i++)
			slotMask = slotMask + slotNames[partNames[i]] + " ";

		return slotMask;
	}

	public void Idle()
	{
		idle = true;
		idleAnimation = "idle";
		// Queued after whatever is already on track 0; the Complete handler starts the
		// self-renewing idle chain.
		skeletonAnimation.state.AddAnimation(0, idleAnimation, false, 0).Complete += UpdateIdleAnimation;
	}

	public void PlayTransformationPS()
	{
		GameObject ps = (GameObject)Instantiate(Resources.Load("Particles/CreatureLevelUpPS"));
		ps.transform.parent = transform;
		ps.transform.localPosition = new Vector3(0.0f, 0.2f);
		Destroy(ps, 2f);
	}

	/// <summary>
	/// Swaps the state at once, but the skin is rebuilt and the nod played only after one second,
	/// so a cleared wound count drops the wounded overlay then.
	/// </summary>
	public void Heal(UserState newUserState)
	{
		GameObject ps = (GameObject)Instantiate(Resources.Load("Particles/HealPS"));
		ps.transform.parent = transform;
		ps.transform.localPosition = new Vector3(0f, 4.0f);
		Destroy(ps, 5f);
		userState = newUserState;
		PlayTransformationPS();
		Utils.DelayedCall(transform, 1f, () =>
		{
			InitSkin();
			Nod();
		});
	}

	/// <summary>
	/// Runs on each queued idle entry's completion. Example: at Time.time 20 with nextWaveTime 15,
	/// it queues "hey" (or "cry" if wounded), sets the next wave time between 28 and 32, then
	/// queues idle again after it.
	/// </summary>
	void UpdateIdleAnimation(Spine.AnimationState state, int trackIndex, int loopCount)
	{
		if (idle)
		{
			if (waveWhenIdle && nextWaveTime < Time.time)
			{
				nextWaveTime = Time.time + UnityEngine.Random.Range(8f, 12f);
				string wave = (userState.creatureWoundCount > 0) ? "cry" : "hey";
				skeletonAnimation.state.AddAnimation(0, wave, false, 0);
			}
			skeletonAnimation.state.AddAnimation(0, idleAnimation, false, 0).Complete += UpdateIdleAnimation;
			if (animationCompleteCallback != null)
			{
				animationCompleteCallback(skeletonAnimation.AnimationName);
			}
		}
	}


	public void Raid()
	{
		idle = false;
		idleAnimation = "idle";
		// SetAnimation replaces the track with a looping idle that has no Complete handler, so
		// nothing re-queues.
		skeletonAnimation.state.SetAnimation(0, idleAnimation, true);
	}

	public void Attack()
	{
		skeletonAnimation.state.SetAnimation(0, "jump", false);
		skeletonAnimation.state.AddAnimation(0, "jump down", false, 0f);
		// The looping idle queued here carries no Complete handler.
		skeletonAnimation.state.AddAnimation(0, idleAnimation, true, 0f);

	}

	public void AttackFinish()
	{
		skeletonAnimation.state.SetAnimation(0, "jump down", false);
		skeletonAnimation.state.AddAnimation(0, idleAnimation, true, 0f);
	}

	public void Cry()
	{
		skeletonAnimation.state.SetAnimation(0, "cry", false);
		// Re-attaching UpdateIdleAnimation lets the idle chain resume after the one-shot
		// animation, as long as idle is still true.
		skeletonAnimation.state.AddAnimation(0, idleAnimation, false, 0f).Complete += UpdateIdleAnimation;
	}

	public void Jump()
	{
		skeletonAnimation.state.SetAnimation(0, "jump", false);
		skeletonAnimation.state.AddAnimation(0, idleAnimation, false, 0f).Complete += UpdateIdleAnimation;
	}

	public void Nod()
	{
		skeletonAnimation.state.SetAnimation(0, "yes", false);
		skeletonAnimation.state.AddAnimation(0, idleAnimation, false, 0f).Complete += UpdateIdleAnimation;
	}

	public void Wave()
	{
		skeletonAnimation.state.SetAnimation(0, "hey", false);
		skeletonAnimation.state.AddAnimation(0, idleAnimation, false, 0f).Complete += UpdateIdleAnimation;
	}

	public bool WaveWhenIdle
	{
		get { return waveWhenIdle; }
		set { waveWhenIdle = value; }
	}
}
