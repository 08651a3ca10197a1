/*
 * Drives an XP bar whose fill, level star and "level up" text are animated with HOTween. Writing
 * Percent sets the fill clip, so HOTween can tween it by name. A click on the star claims a
 * pending level-up through NetworkManager, but only on the island view. The response then runs a
 * timed chain of delayed calls: the bar shakes, the text pops and the particles and rewards burst,
 * the creature nods and the UI comes back, and automatic UI updates resume last. UI interactions,
 * automatic updates and the action bar are switched off before the claim and switched back on by
 * that chain.
 */
using UnityEngine;
using System.Collections.Generic;
using Holoville.HOTween;
using Boomlagoon.JSON;

public partial class XpStatus : MonoBehaviour {

	/// <summary>
	/// Its clipTopRight.x is the visible width of the fill sprite, written only through Percent.
	/// </summary>
	tk2dClippedSprite fillSprite;
	BasicTextLabel playerLevelTF;

	int currentLevel;
	int targetLevel;
	float currValue;
	public AnimationCurve maskPositionCurve;
	Transform levelUpText;
	Transform star;
	/// <summary>
	/// This is the resting scale the star returns to after the level-up animations.
	/// </summary>
	float starScale = .85f;

	public int xpForNewLevel;
	public int xpGainedThisLevel;

	bool pendingLevelUp;
	Sequence levelUpSequence;

	// Use this for initialization
	void Awake ()
	{
	
		fillSprite = transform.Find("fill").GetComponent<tk2dClippedSprite>();

		levelUpText = transform.Find("LevelUpText");
		levelUpText.gameObject.SetActive(false);

		star = transform.Find("Star");
		star.GetComponentInChildren<tk2dUIItem>().OnClick += OnStarClicked;
		playerLevelTF = star.Find("LevelField").GetComponent<BasicTextLabel>();
	
		levelupTextOriginalPosition = levelUpText.localPosition;
	}

	/// <summary>
	/// The property's name is passed to HOTween as the string "Percent", so renaming it breaks
	/// every tween that targets it.
	/// </summary>
	public float Percent
	{
		get
		{
			return currValue;
		}
		set
		{
			currValue = value;
			// The value is mapped onto 0.2–1 of the sprite width, so 20% always shows. For
			// example, 0 gives x = 0.2, 0.5 gives 0.6 and 1 gives 1.0.
			fillSprite.clipTopRight = new Vector2(0.2f + 0.8f * currValue , 1f);
		}
	}

	void TweenToValue(float v)
	{
		HOTween.To(this, 1f, new TweenParms().Prop("Percent", v).Ease(EaseType.EaseOutQuint));
	}

	void OnStarClicked()
	{
		//If there is a pending level up, let the star be clicked

		if(pendingLevelUp && GameManager.Instance.currentScreen == ScreenType.IslandView)
		{
			// The flag is cleared before the request, so a second click while the claim is in
			// flight sends nothing.
			pendingLevelUp = false;

			// All three are undone by the delayed calls in OnClaimLevelUpComplete, after the
			// level-up animation.
			UIManager.Instance.DisableUIInteractions();
			UIManager.Instance.DisableAutomaticUIUpdates();
			UIManager.Instance.HideActionBar();
			Singleton<NetworkManager>.Instance.ClaimLevelUp(OnClaimLevelUpComplete);
		}
	}

	public void UpdateXpForLocalPlayer(bool justLeveledUp)
	{
		UpdateXp(UserState.CurrentPlayer.creatureXP, UserState.CurrentPlayer.creatureLevel, justLeveledUp, UserState.CurrentPlayer.pendingLevelUp, true);
	}

	Vector3 levelupTextOriginalPosition;
	void OnClaimLevelUpComplete(NetworkResponse response)
	{
		MasterAudio.PlaySoundAndForget("level_up_collected", 1f, 1f, 1.5f, null);
		// The star is snapped to rest at once, discarding any scale or rotation left by earlier
		// tweens.
		star.localScale = Vector3.one * starScale;
		star.rotation = Quaternion.Euler(Vector3.zero);

		if(levelUpSequence != null)
		{
			levelUpSequence.Kill();
		}
		HOTween.To(this, 1f, new TweenParms().Prop("Percent" , 1).Ease(EaseType.EaseOutQuint));
		float levelUpAnimationDuration = 1.4f;

		// The position is captured before the relative shake so the second delayed call can put
		// the bar back exactly.
		Vector3 originalBarLocalPosition = transform.localPosition;

		//Shake local position to show motion

		HOTween.To(transform, levelUpAnimationDuration, new TweenParms().Prop("localPosition", Vector3.up, true).Ease (UIManager.Instance.animationCurves.strongShake));
		HOTween.To(transform, levelUpAnimationDuration, new TweenParms().Prop("localScale", Vector3.one * 0.9f).Ease (UIManager.Instance.animationCurves.minorShakeCurve));
		// Counted before the two later delays are computed, so they wait for every reward burst.
		int rewardCount = new List<KeyValuePair<string, JSONValue>>(response.ResponseData.GetObject("rewards")).Count;

		// This runs once the 1.4 s shake ends. It pops the text and then shrinks it to zero 1.4 s
		// later, spawns a particle effect that destroys itself after its duration, and resets the
		// fill to 0 before refreshing it from the player's saved XP.
		Utils.DelayedCall(transform, levelUpAnimationDuration, () =>
     	{

			if(levelUpSequence != null)
			{
				levelUpSequence.Kill();
				levelUpSequence = null;
				HOTween.Kill(levelUpText);
			}

			HOTween.To(levelUpText, 1.1f, new TweenParms().Prop("localScale", Vector3.one * 1.7f).Prop("localPosition", Vector3.down * .3f, true).Ease(EaseType.EaseOutElastic, 0.4f, 0.2f));
			HOTween.To(levelUpText, 0.35f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseInBack).Delay(levelUpAnimationDuration));

			GameObject p = (GameObject) Instantiate(Resources.Load("Raid/LevelUpParticle"));

			p.transform.parent = transform;
			p.transform.localPosition = Vector3.zero;
			Destroy(p, p.GetComponent<ParticleSystem>().duration);

			playerLevelTF.UpdateText(currentLevel.ToString());
			Percent = 0f;
			UIManager.Instance.currentPlayerBar.xpBar.UpdateXpForLocalPlayer(false);

			JSONObject rewards = response.ResponseData.GetObject("rewards");
			int rewardIndex = 0;
			foreach(KeyValuePair<string, JSONValue> pair in rewards)
			{
				// Each reward key must be a ResourceType member name, or Enum.Parse throws. The
				// burst shows 0 to 5 particles and starts 0.3 s after the previous one, so the
				// third reward (index 2) starts at 0.6 s.
				ResourceType currentResource = (ResourceType) System.Enum.Parse(typeof(ResourceType), pair.Key);
				ResourceParticleSpawner.SpawnResourceParticles(currentResource, Mathf.Clamp(pair.Value.Int , 0, 5), transform.position, 
				                                               UIManager.Instance.GetResourceDefaultTargetPosition(currentResource), 
				                                               rewardIndex * 0.3f, 1f, 0.5f);
				rewardIndex++;
			}

			return;
		});

		// The bar restore waits for the reward bursts. With two rewards it fires at 1.4 + 2.2 + 2
		// × 1.5 = 6.6 s. UI interactions are re-enabled here, 2.3 s after the creature nods, only
		// when the island view is showing.
		Utils.DelayedCall(transform, levelUpAnimationDuration + 2.2f + rewardCount * 1.5f, () =>
      	{
			if(GameManager.Instance.currentScreen == ScreenType.IslandView)
			{
				GameManager.Instance.islandView.islandManager.creature.Nod();

				Utils.DelayedCall(transform, 2.3f, () =>
				{
					UIManager.Instance.EnableUIInteractions();
					GameManager.Instance.islandView.ShowCreatureStats(true);
					return;
				});
			}
	        transform.localPosition = originalBarLocalPosition;
			transform.rotation = Quaternion.Euler(Vector3.zero);
			UIManager.Instance.ShowActionBar(true, 0.5f);

	        return;
		});

		// Automatic updates resume last, 5.2 s plus 1.5 s a reward after the claim response, past
		// every other delayed step.
		Utils.DelayedCall(transform, levelUpAnimationDuration + 3.8f + rewardCount * 1.5f, UIManager.Instance.EnableAutomaticUIUpdates);
	}

	/// <summary>
	/// The text is dropped by 1.5 units relative to its position and grown to 1.8×.
	/// RetractLevelUpText moves it back up by the same 1.5.
	/// </summary>
	void ShowLevelUpText()
	{
		levelUpText.gameObject.SetActive(true);
		HOTween.To(levelUpText, 1.1f, new TweenParms().Prop("localPosition", new Vector3(0, -1.5f, 0), true).Ease(EaseType.EaseOutElastic, 0.4f, 0.2f));
		HOTween.To(levelUpText, 1.1f, new TweenParms().Prop("localScale", Vector3.one * 1.8f).Ease(EaseType.EaseOutElastic, 0.4f, 0.2f));
	}

	void ResetStar()
	{
		// The star is eased back to starScale with no rotation over 0.7 s.
		HOTween.To(star, 0.7f, new TweenParms().Prop("localScale", Vector3.one * starScale).Prop("rotation", Vector3.zero).Ease(EaseType.EaseInOutBack, 2, 0.2f));
	}

	void RetractLevelUpText()
	{
		HOTween.To(levelUpText, 0.5f, new TweenParms().Prop("localPosition", new Vector3(0, 1.5f, 0), true).Ease(EaseType.EaseOutBack));
		HOTween.To(levelUpText, 0.5f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack, 3, 0.5f));
	}

	/// <summary>
	/// Both tweens loop forever (-1) and run until a kill on levelUpText. The rotation wobble
	/// starts 1.1 s later, so it is out of step with the 2.2 s bob.
	/// </summary>
	void LoopLevelUpText()
	{
		levelUpText.gameObject.SetActive(true);
		HOTween.To(levelUpText, 2.2f, new TweenParms().Prop("localScale", Vector3.one * 1.1f).Prop("localPosition", Vector3.up * .7f, true).Ease(UIManager.Instance.animationCurves.minorShakeCurve).Loops(-1, LoopType.YoyoInverse));
		
		HOTween.To(levelUpText, 1.2f, new TweenParms().Prop("rotation", new Vector3(0, 0, -20), true).Ease(UIManager.Instance.animationCurves.minorShakeCurve).Loops(-1, LoopType.YoyoInverse).Delay(1.1f));
	}
}
