/*
 * Builds and animates a vertical stack of sidebar items for the current player, with unlocked
 * abilities on top and active buffs below. Awake fills the stack from the player's state, and
 * AddItem appends entries later. Show and Hide tween every item between an on-screen column and a
 * position to the right. Each frame, Update drops buffs that are no longer active. The two index
 * fields track where the next ability or buff slot begins, so insert, remove and position code
 * must keep them in step with the items list.
 */
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class SideBar : MonoBehaviour {
	/// <summary>
	/// Ordered top to bottom; an item's list index sets its Y offset, which is index times marginY.
	/// </summary>
	private List<GameObject> items = new List<GameObject>();
	/// <summary>
	/// Count of ability items, so it is also the insert position for the next ability.
	/// </summary>
	private int nextAbilityIndex;
	/// <summary>
	/// Count of all items, which is where the next buff goes; adding an ability pushes it down by
	/// one.
	/// </summary>
	private int nextBuffIndex;
	private float marginY;
	private bool isHidden;
	
	private void Awake() {
		isHidden = false;
		marginY = 1.5f;
		
		// Items are only positioned here, not animated; AddItemImpl skips locked abilities and
		// inactive buffs.
		foreach (AbilityStatus abilityStatus in UserState.CurrentPlayer.abilities) {
			AddItemImpl(abilityStatus.abilityType);
		}
		foreach (BuffStatus buffStatus in UserState.CurrentPlayer.buffs) {
			AddItemImpl(buffStatus.buffType);
		}
	}
	
	public void Show() {
		isHidden = false;
		
		int animOffset = 0;
		float delay = 0.1f;
		for (int idx = 0; idx < items.Count; idx++) {
			Vector3 targetPos = new Vector3(-0.025f * tk2dCamera.Instance.ScreenExtents.width, -idx * marginY);
			
			// Kills any running tween on the item, so Show and Hide never fight over one
			// transform.
			DOTween.Kill(items[idx].transform);
			items[idx].transform.DOLocalMove(targetPos, 0.5f).SetEase(Ease.OutBack, 1f).SetDelay(delay);
			
			// With animOffset at 0 the delays step by 0.1 s: 0.1, 0.2, 0.3 and so on.
			delay += 0.1f - 0.015f * animOffset;
		}
	}
	
	public void Hide(float delay) {
		isHidden = true;
		
		int animOffset = 0;
		// Walks bottom to top, so the lowest item leaves first.
		for (int idx = items.Count - 1; idx >= 0; idx--) {
			Vector3 targetPos = new Vector3(0.3f * tk2dCamera.Instance.ScreenExtents.width, -idx * marginY);

			DOTween.Kill(items[idx].transform);
			items[idx].transform.DOLocalMove(targetPos, 0.2f).SetEase(Ease.InBack, 1f).SetDelay(delay);
			
			delay += 0.1f - 0.015f * animOffset;
		}
	}
	
	private void Update() {
		// Collected first and removed afterwards, because items cannot change while the foreach
		// walks it.
		List<GameObject> buffsToRemove = new List<GameObject>();
		foreach (GameObject itemObj in items) {
			SidebarItem sbItem = itemObj.GetComponent<SidebarItem>();
			if (!sbItem.isAbility && !UserState.CurrentPlayer.GetBuff(sbItem.buffType).isActive) {
				sbItem.HideBubble();
				buffsToRemove.Add(itemObj);
			}
		}
		
		bool firstRound = true;
		foreach (GameObject itemObj in buffsToRemove) {
			// Each removed buff frees one slot below the abilities.
			nextBuffIndex--;
			items.Remove(itemObj);
			if (firstRound) {
				// Every removed item slides off and is destroyed; only the first calls Show to close
				// the gap.
				itemObj.transform.DOMoveX(0.7f * tk2dCamera.Instance.ScreenExtents.width, 0.3f).OnComplete(() => { Destroy(itemObj); Show(); });
				firstRound = false;
			} else {
				itemObj.transform.DOMoveX(0.7f * tk2dCamera.Instance.ScreenExtents.width, 0.3f).OnComplete(() => Destroy(itemObj));
			}
		}
	}
	
	public void AddItem(AbilityType abilityType) {
		AddItemImpl(abilityType);
		
		if (!isHidden) {
			Show();
		}
	}
	
	public void AddItem(BuffType buffType) {
		AddItemImpl(buffType);
		
		if (!isHidden) {
			Show();
		}
	}
	
	private void AddItemImpl(AbilityType abilityType) {
		if (UserState.CurrentPlayer.IsSpecialAbilityUnlocked(abilityType)) {
			GameObject abilityItem = Instantiate(Resources.Load("UI/AbilitySidebarItem")) as GameObject;
			abilityItem.transform.parent = transform;
			// Abilities are inserted before every buff, which shifts the buffs down one index.
			items.Insert(nextAbilityIndex, abilityItem);
			
			SidebarItem sbItem = abilityItem.GetComponent<SidebarItem>();
			sbItem.Init(abilityType);
			
			abilityItem.transform.localPosition = new Vector3(0.2f * tk2dCamera.Instance.ScreenExtents.width, -nextAbilityIndex * marginY);
			
			nextAbilityIndex++;
			nextBuffIndex++;
		}
	}
	
	private void AddItemImpl(BuffType buffType) {
		if (UserState.CurrentPlayer.HasActiveBuff(buffType)) {
			GameObject buffItem = Instantiate(Resources.Load("UI/BuffSidebarItem")) as GameObject;
			buffItem.transform.parent = transform;
			items.Add(buffItem);
			
			SidebarItem sbItem = buffItem.GetComponent<SidebarItem>();
			sbItem.Init(buffType);
			
			buffItem.transform.localPosition = new Vector3(0.2f * tk2dCamera.Instance.ScreenExtents.width, -nextBuffIndex * marginY);
			
			nextBuffIndex++;
		}
	}
}
