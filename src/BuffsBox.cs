/*
 * Builds and drives the creature's ability and buff icons. BuffsBox creates one AbilityItem per
 * ability config, calls Init on it with itself and adds it to a layout container. Clicking an
 * AbilityItem toggles its info bubble, and showing a bubble tells the box, which hides every other
 * bubble. Each frame, an AbilityItem closes a bubble that has been open for more than three
 * seconds and refreshes its timer text from the player's state. BuffItem shows one buff icon and,
 * each frame, that buff's remaining uses or time.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;
using DG.Tweening;

public class AbilityItem : MonoBehaviour 
{
	public AbilityType abilityType;
	private tk2dUIItem abilityButton;
	private GameObject timer;
	public Transform bubble;
	/// <summary>
	/// Time.time when the bubble was last shown. Update uses it to close the bubble automatically.
	/// </summary>
	float bubbleOpenTime;
	
	/// <summary>
	/// Set only when Init receives a box. ShowBubble dereferences it, so ShowBubble must not run on
	/// an item that was given no box.
	/// </summary>
	private BuffsBox buffsBox;
	
	void Awake()
	{
		// The bubble starts at scale zero because OnClick treats a scale of exactly 0 as closed
		// and exactly 1 as open.
		bubble = transform.Find("Bubble");
		bubble.localScale = Vector3.zero;
	}
	
	private void OnClick()
	{
		// The scale is exactly 0 or 1 only after a tween has finished, so a click during an open
		// or close animation does nothing.
		if (bubble.transform.localScale.x == 1f)
		{
			HideBubble();
		}
		else if (bubble.transform.localScale.x == 0f)
		{
			var abilityConfig = GameConfig.Instance.abilityConfigs[abilityType];

			string bubbleText;
			// A locked ability shows the level that unlocks it instead of its description.
			if (!UserState.CurrentPlayer.IsSpecialAbilityUnlocked(abilityType))
			{
				bubbleText = string.Format("^C024D71FF{0}\n^cf00fUnlocks at level {1}", abilityConfig.title, abilityConfig.minLevel);
			}
			else
			{
				string titleText = abilityConfig.title;
				// If an ability is active, the active tag is shown and the cooldown check is
				// skipped.
				if (UserState.CurrentPlayer.IsSpecialAbilityActive(abilityType))
				{
					titleText += "^c090f (Active)";
				}
				else if (UserState.CurrentPlayer.SpecialAbilityCooldownLeft(abilityType) > 0)
				{
					titleText += "^cf00f (Cooldown)";
				}
				
				bubbleText = string.Format("^C024D71FF{0}\n^C024D71FF{1}", titleText, abilityConfig.shortDescription);
			}
			
			bubble.Find("BubbleText").GetComponent<tk2dTextMesh>().color = Color.white;
			bubble.Find("BubbleText").GetComponent<tk2dTextMesh>().text = bubbleText;
				
			ShowBubble();				
		}
		
	}
	
	
	public void ShowBubble()
	{		
		// The box is told first so the other bubbles start closing while this one opens.
		buffsBox.OnAbilityClicked(this);
		
		// Any tween still running on the bubble is stopped, so a half-finished close does not
		// fight the open.
		HOTween.Kill(bubble);
		HOTween.To(bubble.transform, 0.4f, new TweenParms()
					.Prop("localScale", Vector3.one * 1f)
					.Ease(EaseType.EaseOutElastic, 0.4f, 0.2f));
		
		bubbleOpenTime = Time.time;
	}
	
	public void HideBubble()
	{
		HOTween.Kill(bubble);
		HOTween.To(bubble, 0.2f, new TweenParms()
					.Prop("localScale", Vector3.zero)
					.Ease(EaseType.EaseOutCubic));
	}
	

	
	void Update()
	{
		// For example, a bubble shown at 10.0 s and fully open is closed on the first frame after
		// 13.0 s. A bubble that is still mid-tween is left alone.
		if (Time.time - bubbleOpenTime > 3)
		{
			if (bubble.transform.localScale.x == 1f)
				HideBubble();
		}
		
		var abilityConfig = GameConfig.Instance.abilityConfigs[abilityType];
		// show time left
		if (UserState.CurrentPlayer.IsSpecialAbilityActive(abilityType))
		{
			timer.SetActive(true);
			string timeString = string.Empty;
			if (abilityConfig.hasDuration)
			{
				// The deactivate time and the estimated server time are both in server seconds, so
				// their difference is the number of seconds left.
				int timeLeft = UserState.CurrentPlayer.GetAbility(abilityType).deactivateTime - GameState.Instance.EstimatedServerTime;
				timeString = Utils.SecondsToTimerString(timeLeft);
			}
			else if (abilityConfig.hasUses)
			{
				// A use-based ability has no end time, so it shows only a label.
				timeString = "Active";
			}
				
			timer.GetComponentInChildren<tk2dTextMesh>().text = timeString;
			timer.GetComponentInChildren<tk2dTextMesh>().color = new Color(0.24f,0.63f,0.24f);
		}
		else 
		{
			// When the ability is not active, the timer shows the cooldown in red, or is hidden if
			// there is no cooldown left.
			int timeToCooldownEnd = UserState.CurrentPlayer.SpecialAbilityCooldownLeft(abilityType);
			if (timeToCooldownEnd > 0)
			{
				timer.SetActive(true);
				timer.GetComponentInChildren<tk2dTextMesh>().text = Utils.SecondsToTimerString(timeToCooldownEnd);
				timer.GetComponentInChildren<tk2dTextMesh>().color = Color.red;
			}
			else
			{
				timer.SetActive(false);
			}
		}
	}
	
	/// <summary>
	/// Update reads the timer found here, so Init must run before the first Update. If buffsBox is
	/// null, the item only displays and does not react to clicks.
	/// </summary>
	public void Init(AbilityType abilityType, BuffsBox buffsBox)
	{
		this.abilityType = abilityType;
		timer = transform.Find("Timer").gameObject;
		abilityButton = GetComponent<tk2dUIItem>();
		if (buffsBox != null)
		{
			this.buffsBox = buffsBox;
			abilityButton.OnClick += OnClick;
		}
		
		InitIcon();
	}
	
	void InitIcon()
	{	
		// Every icon is hidden first. Then the child whose name matches the ability enum is shown,
		// and the lock is removed, but only if the ability is unlocked. A locked ability keeps the
		// lock and has no timer.
		var icons = transform.Find("Icons");
		// Hide all icons
		for (int i = 0; i < icons.childCount; i++)
		{
			icons.GetChild(i).gameObject.SetActive(false);
		}
		
		if (UserState.CurrentPlayer.IsSpecialAbilityUnlocked(this.abilityType))
		{
			icons.Find(this.abilityType.ToString()).gameObject.SetActive(true);
			transform.Find("lock").gameObject.SetActive(false);
			
			timer.SetActive(true);
		}
		else 
		{
			timer.SetActive(false);
		}
	}
	
	/// <summary>
	/// Shows the lock over hidden icons. After the delay, the lock shakes and shrinks. One second
	/// after that, a particle effect plays, the icons come back, and InitIcon removes the lock if
	/// the ability is now unlocked.
	/// </summary>
	public void UnlockWithAnimation(float delay = 1.2f)
	{
		var lockIcon = transform.Find("lock");
		var icons = transform.Find("Icons");
		lockIcon.gameObject.SetActive(true);
		icons.gameObject.SetActive(false);
		
		Utils.DelayedCall(transform, delay, () => {
			// rub lock
			HOTween.To(lockIcon, 1f, new TweenParms()
				.Prop("localPosition", Vector3.up, true)
				.Ease(UIManager.Instance.animationCurves.strongShake));
			
			// shrink
			HOTween.To(lockIcon, 1f, new TweenParms()
				.Prop("localScale", Vector3.one * 0.9f)
				.Ease(EaseType.EaseOutQuart));
		});
		
		Utils.DelayedCall(transform, delay + 1f, () => {	
			var levelUpParticle = (GameObject) Instantiate(Resources.Load("Raid/LevelUpParticle"));
			levelUpParticle.transform.parent = transform;
			levelUpParticle.transform.localPosition = new Vector3(0.7f, -0.7f, levelUpParticle.transform.localPosition.z);
			
			// show icons
			icons.gameObject.SetActive(true);
			InitIcon();
			
			// The particle object is destroyed once its system's duration has passed.
			Destroy(levelUpParticle, levelUpParticle.GetComponent<ParticleSystem>().duration);
		});
		
	}
}

public class BuffItem : MonoBehaviour 
{
	BuffType buffType;
	private tk2dUIItem buffButton;
	private tk2dTextMesh timer;
	/// <summary>
	/// True from Awake. Setting it to false stops the per-frame refresh, so text passed to
	/// UpdateTimer stays in place.
	/// </summary>
	public bool updateTimer;
	
	void Awake()
	{
		updateTimer = true;
	}
	
	void Update()
	{
		// Expects the player to hold a buff of this type. The text comes from
		// BuffStatus.timeOrUsesLeft.
		if (updateTimer)
			UpdateTimer(UserState.CurrentPlayer.GetBuff(buffType).timeOrUsesLeft);
	}
	
	public void UpdateTimer(string newTime)
	{
		timer.text = newTime;
	}
	
	public void Init(BuffType buffType)
	{
		this.buffType = buffType;
		// Update writes to this label, so Init must run before the first Update.
		timer = transform.Find("Timer").GetComponentInChildren<tk2dTextMesh>();
		
		var icons = transform.Find("Icons");
		// Hide all icons
		for (int i = 0; i < icons.childCount; i++)
		{
			icons.GetChild(i).gameObject.SetActive(false);
		}
		
		icons.Find(this.buffType.ToString()).gameObject.SetActive(true);
	}
	
	public void HideTimer()
	{
		// The timer is scaled to zero rather than disabled, so Update can keep setting its text
		// while it is invisible.
		transform.Find("Timer").localScale = Vector3.zero;
	}
		
}


public class BuffsBox : MonoBehaviour
{
	private tk2dUILayoutContainer abilitiesLayoutContainer;

	List<AbilityItem> items;
	
	void Awake()
	{
		abilitiesLayoutContainer = transform.Find("AbilityItems").GetComponent<tk2dUILayoutContainer>();
		items = new List<AbilityItem>();
		
		Debug.Log(abilitiesLayoutContainer);
		// Creates one item per ability config key, in the order the dictionary enumerates them.
		// The layout is refreshed after each item is added.
		foreach (var abilityTypeValue in GameConfig.Instance.abilityConfigs)
		{
			tk2dUILayout layoutObject = ((GameObject) Instantiate(Resources.Load("UI/AbilityItem"))).GetComponent<tk2dUILayout>();
			AbilityItem abilityItem = layoutObject.GetComponent<AbilityItem>();
			abilityItem.Init(abilityTypeValue.Key, this);
			
			items.Add(abilityItem);
			
			abilitiesLayoutContainer.AddLayout(layoutObject, tk2dUILayoutItem.FixedSizeLayoutItem());
			abilitiesLayoutContainer.Refresh();
		}

	}
	
	
	/// <summary>
	/// Closes every bubble except the one that was clicked.
	/// </summary>
	public void OnAbilityClicked(AbilityItem abilityItem)
	{
		foreach (var item in items)
		{
			if (item != abilityItem)
			{
				item.HideBubble();
			}
		}
	}
	
	
	public void PlayUnlockAnimation(AbilityType abilityType)
	{
		// Searches the layout items instead of the list, so each layout item must carry an
		// AbilityItem. Every match plays the unlock animation after 0.7 s.
		for (int i = 0; i < abilitiesLayoutContainer.layoutItems.Count; i++)
		{
			var abilityItem = abilitiesLayoutContainer.layoutItems[i].gameObj.GetComponent<AbilityItem>();
			if (abilityItem.abilityType == abilityType)
			{
				abilityItem.UnlockWithAnimation(0.7f);
			}
		}
	}

	/// <summary>
	/// Closes all bubbles. CreatureStatsPopup calls this when it hides.
	/// </summary>
	public void Hide()
	{
		foreach (var item in items)
		{
			item.HideBubble();
		}
	}
}
