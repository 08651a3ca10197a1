/*
 * Drives one sidebar entry, for either an ability or a buff. It shows an icon, a small timer
 * label, and a speech bubble with details. Init picks the mode and binds the click handlers.
 * Clicking toggles the bubble, and opening one bubble closes its siblings. For abilities, the
 * bubble's activate button sends a network request, and the reply reopens the bubble with fresh
 * text. Update refreshes the timer label each frame and closes a bubble that has been open for
 * more than 3 seconds. Most clicks and the activation result are reported as analytics events
 * built by EventParams.
 */
using System.Collections.Generic;
using UnityEngine;
using Holoville.HOTween;

public class SidebarItem : MonoBehaviour {
	public bool isAbility;
	public AbilityType abilityType;
	public BuffType buffType;
	
	private tk2dUIItem abilityButton;
	private tk2dUIItem activateButton;
	private GameObject timer;
	public Transform bubble;
	private float bubbleOpenTime;
	private bool abilityActivationInitiated;
	
	private void Awake() {
		timer = transform.Find("Timer").gameObject;
		bubble = transform.Find("Bubble");
		// A bubble scale of zero means closed and one means open; OnClick and Update read the X
		// scale to tell which.
		bubble.localScale = Vector3.zero;
		
		Transform iconsTransform = transform.Find("Icons");
		for (int idx = 0; idx < iconsTransform.childCount; idx++) {
			// Every icon starts hidden so that Init can enable just the child named after the enum
			// value.
			iconsTransform.GetChild(idx).gameObject.SetActive(false);
		}
	}
	
	public void Init(AbilityType abilityType) {
		isAbility = true;
		this.abilityType = abilityType;
		
		abilityButton = transform.GetComponent<tk2dUIItem>();
		abilityButton.OnClick += OnClick;
		
		activateButton = bubble.Find("ActivateButton").GetComponent<tk2dUIItem>();
		activateButton.OnClick += OnActivateClicked;
		
		// Cleared whenever Init runs, so a reused item does not keep the activate button hidden.
		abilityActivationInitiated = false;
		
		transform.Find("Icons").Find(abilityType.ToString()).gameObject.SetActive(true);
	}
	
	public void Init(BuffType buffType) {
		this.buffType = buffType;
		
		abilityButton = transform.GetComponent<tk2dUIItem>();
		abilityButton.OnClick += OnClick;
		
		transform.Find("Icons").Find(buffType.ToString()).gameObject.SetActive(true);
	}
	
	private void OnClick() {
		// Exact 1 or 0 checks mean a click during a scale tween does nothing.
		if (bubble.transform.localScale.x == 1) {
			HideBubble();
			
			Dictionary<string, object> eventParams = EventParams();
			eventParams["button"] = isAbility ? "ability_hide" : "buff_hide";
			GameOpsUtils.ReportEvent("button_clicked", eventParams);
		} else if (bubble.transform.localScale.x == 0) {
			ShowBubble();
			
			Dictionary<string, object> eventParams = EventParams();
			eventParams["button"] = isAbility ? "ability_show" : "buff_show";
			GameOpsUtils.ReportEvent("button_clicked", eventParams);
		}
	}
	
	private void OnActivateClicked() {
		// Re-checks that the ability is unlocked and not already active, so a repeat click after
		// activation sends no second request.
		if (UserState.CurrentPlayer.IsSpecialAbilityUnlocked(abilityType) && !UserState.CurrentPlayer.IsSpecialAbilityActive(abilityType)) {
			Singleton<NetworkManager>.Instance.ActivateSpecialAbility(abilityType, OnAbilityActivationComplete);
			GameObject particle = (GameObject) Instantiate(Resources.Load("Raid/LevelUpParticle"));
			particle.transform.parent = activateButton.transform.parent;
			particle.transform.localPosition = activateButton.transform.localPosition;
			// Set while the request is in flight; ShowBubble reads it to keep the activate button
			// hidden.
			abilityActivationInitiated = true;
			
			Dictionary<string, object> eventParams = EventParams();
			eventParams["button"] = "ability_activate";
			GameOpsUtils.ReportEvent("button_clicked", eventParams);
		}
		
	}
	
	private void OnAbilityActivationComplete(NetworkResponse response) {
		if (response.IsSuccessful) {
			// On success the bubble reopens, and its text is rebuilt from the now-active state.
			ShowBubble();
		}
		abilityActivationInitiated = false;
		
		Dictionary<string, object> eventParams = EventParams();
		eventParams["success"] = response.IsSuccessful;
		eventParams["reason"] = response.IsSuccessful ? string.Empty : response.FailureReason;
		GameOpsUtils.ReportEvent("ability_activate", eventParams);
	}
	
	public void ShowBubble() {
		// Searches the parent's children, which include this item, so itself is skipped before the
		// others are closed.
		foreach(SidebarItem item in transform.parent.GetComponentsInChildren<SidebarItem>()) {
            if (item != this) {
				item.HideBubble();
			}
		}
		
		HOTween.Kill(bubble);
		HOTween.To(bubble.transform, 0.4f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutElastic, 0.4f, 0.2f));
        
		// Update compares against this time to close the bubble after 3 seconds.
		bubbleOpenTime = Time.time;
		
		string text = string.Empty;
		if (isAbility) {
			AbilityConfig config = GameConfig.Instance.abilityConfigs[abilityType];
			string subtext = config.shortDescription;
			string main = config.title;
			
			// Picks one of three states: active, cooling down, or ready. Only the ready state
			// shows the activate button.
			if (UserState.CurrentPlayer.IsSpecialAbilityActive(abilityType)) {
				//activate button
				activateButton.gameObject.SetActive(false);
				
				// If an active ability has neither hasUses nor hasDuration, text stays empty.
				if (config.hasUses) {
					text = string.Format("{0}{1}\n{2}Active, {3} remaining", "^C024D71FF", config.activeDescription, "^c090f", UserState.CurrentPlayer.GetAbility(abilityType).usesLeft);
				} else if (config.hasDuration) {
					int secondsLeft = UserState.CurrentPlayer.GetAbility(abilityType).deactivateTime - GameState.Instance.EstimatedServerTime;
					string timeString = Utils.SecondsToTimerString(secondsLeft, true);
					text = string.Format("{0}{1}\n{2}{3} remaining", "^C024D71FF", config.activeDescription, "^c090f", timeString);
				}
			} else if (UserState.CurrentPlayer.SpecialAbilityCooldownLeft(abilityType) > 0) {
				//activate button
				activateButton.gameObject.SetActive(false);
				
				int secondsLeft = UserState.CurrentPlayer.SpecialAbilityCooldownLeft(abilityType);
				subtext = "Available again in " + Utils.SecondsToTimerString(secondsLeft, true);
				
				text = string.Format("{0}{1}\n{2}{3}", "^C523412FF", main, "^cf00f", subtext);
			} else {
				text = string.Format("{0}{1}\n{2}{3}", "^C523412FF", main, "^C024D71FF", config.shortDescription);
				
				//activate button
				activateButton.gameObject.SetActive(true);
			}
			
			if (abilityActivationInitiated) {
				activateButton.gameObject.SetActive(false);
			}
		} else {
			BuffStatus buffStatus = UserState.CurrentPlayer.GetBuff(buffType);
			
			string usesOrTimeLeft = string.Empty;
			if (buffStatus.usesLeft > 0) {
				// Singular form for exactly one: 1 gives "1 use" and 3 gives "3 uses".
				usesOrTimeLeft = buffStatus.usesLeft + (buffStatus.usesLeft == 1 ? " use" : " uses");
			} else {
				// Clamped so that an expired buff shows zero time rather than a negative value.
				int secondsLeft = Mathf.Max(0, buffStatus.expirationTime - GameState.Instance.EstimatedServerTime);
				usesOrTimeLeft = Utils.SecondsToTimerString(secondsLeft, true);
			}
			
			text = string.Format("{0}{1}\n{2}{3} remaining", "^C024D71FF", UserState.CurrentPlayer.GetBuff(buffType).Description, "^c090f", usesOrTimeLeft);
		}
		
		bubble.Find("BubbleText").GetComponent<tk2dTextMesh>().color = Color.white;
		bubble.Find("BubbleText").GetComponent<tk2dTextMesh>().text = text;
	}
	
	public void HideBubble() {
		HOTween.Kill(bubble);
		HOTween.To(bubble, 0.2f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutCubic));
	}
	
	private void Update() {
		// The bubble auto-closes only when fully open; one still scaling is left alone.
		if (Time.time - bubbleOpenTime > 3) {
			if (bubble.transform.localScale.x == 1) {
				HideBubble();
			}
		}
		
		if (isAbility) {
			AbilityConfig config = GameConfig.Instance.abilityConfigs[abilityType];
			// The timer is green while active, with the remaining time or "Active"; red with the
			// cooldown time; otherwise hidden.
			if (UserState.CurrentPlayer.IsSpecialAbilityActive(abilityType)) {
				timer.SetActive(true);
				
				string timeString = string.Empty;
				if (config.hasDuration) {
					int seconds = UserState.CurrentPlayer.GetAbility(abilityType).deactivateTime - GameState.Instance.EstimatedServerTime;
					timeString = Utils.SecondsToTimerString(seconds, false);
				} else if (config.hasUses) {
					timeString = "Active";
				}
            	
				timer.GetComponentInChildren<tk2dTextMesh>().text = timeString;
				timer.GetComponentInChildren<tk2dTextMesh>().color = new Color(0.24f, 0.63f, 0.24f);
			} else {
				int seconds = UserState.CurrentPlayer.SpecialAbilityCooldownLeft(abilityType);
				if (seconds > 0) {
					timer.SetActive(true);
					
					timer.GetComponentInChildren<tk2dTextMesh>().text = Utils.SecondsToTimerString(seconds, false);
					timer.GetComponentInChildren<tk2dTextMesh>().color = Color.red;
				} else {
					timer.SetActive(false);
				}
			}
		} else {
			// Buffs always show the label text from BuffStatus and never toggle the timer object.
			timer.GetComponentInChildren<tk2dTextMesh>().text = UserState.CurrentPlayer.GetBuff(buffType).timeOrUsesLeft;
		}
	}
	
	private Dictionary<string, object> EventParams() {
		Dictionary<string, object> eventParams = new Dictionary<string, object>();
		if (isAbility) {
			eventParams["ability_type"] = abilityType.ToString();
			eventParams["ability_unlocked"] = UserState.CurrentPlayer.IsSpecialAbilityUnlocked(abilityType);
			eventParams["ability_active"] = UserState.CurrentPlayer.IsSpecialAbilityActive(abilityType);
			eventParams["ability_cooldown"] = UserState.CurrentPlayer.SpecialAbilityCooldownLeft(abilityType);
		} else {
			eventParams["buff_type"] = buffType.ToString();
			// Negative once the buff has expired.
			eventParams["buff_time_left"] = UserState.CurrentPlayer.GetBuff(buffType).expirationTime - GameState.Instance.EstimatedServerTime;
		}
		
		return eventParams;
	}
}
