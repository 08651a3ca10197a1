/*
 * Popup showing the creature's stats. Show scales it in and fires an onboarding event. After a
 * level-up, it plays the unlock animation for the ability whose minimum level matches the new
 * level, then opens an ability-unlocked popup two seconds later. Hide closes the ability bubbles,
 * removes the underlay, brings the island view back and removes the popup. The isVisible flag
 * makes each of these run only once.
 */
using UnityEngine;
using DG.Tweening;
using Holoville.HOTween;

public class CreatureStatsPopup : MonoBehaviour 
{
	private GameObject closeButton;
	bool isVisible;
	
	void Awake()
	{
		transform.position = new Vector3(0, 0, 0);
		closeButton = transform.Find("CloseButton").gameObject;
		isVisible = false;
	}
	
	void Start()
	{
		GetComponent<tk2dUIItem>().OnClick += CloseClicked;
		closeButton.GetComponent<tk2dUIItem>().OnClick += CloseClicked;
	}
	
	void CloseClicked()
	{
		Utils.TweenButtonClicked(closeButton.transform);
		MasterAudio.PlaySoundAndForget("Button Click");
		Hide();
		GameOpsUtils.ReportEvent("button_clicked", "button", "creature_stats_close");
	}
	
	public void Show(bool justLeveledUp)
	{
		if (!isVisible)
		{
			transform.localScale = Vector3.zero;
			// The very short tween exists so that OnComplete fires the onboarding event right
			// after the popup shows.
			transform.DOScale(Vector3.one, 0.01f).OnComplete(OnShowComplete);
			isVisible = true;
		
			if (justLeveledUp)
			{
				foreach (var ability in GameConfig.Instance.abilityConfigs)
				{
					// Only the first ability whose minimum level equals the new creature level is
					// animated, because of the break.
					if (UserState.CurrentPlayer.creatureLevel == ability.Value.minLevel)
					{
						GetComponentInChildren<BuffsBox>().PlayUnlockAnimation(ability.Key);
						Utils.DelayedCall(transform, 2.0f, () => {
							GameObject abilityUnlockedPopup = (GameObject)Instantiate(Resources.Load("UI/AbilityUnlockedPopup"));
							abilityUnlockedPopup.GetComponent<AbilityUnlockedPopup>().Show(ability.Key);
						});
						break;
					}
				}
				
			}
		}

	}
	
	void OnShowComplete()
	{
		OnboardingManager.Singleton.OnEvent("AbilitiesShow");
	}
	
	public void Hide()
	{
		if (isVisible)
		{
			isVisible = false;
			GetComponentInChildren<BuffsBox>().Hide();
			UIManager.Instance.HidePopupUnderlay();
			GameManager.Instance.islandView.Show(true, true, 0.7f);
			// The popup is deactivated at once and destroyed five seconds later.
			gameObject.SetActive(false);
			Destroy(gameObject, 5);
		}

	}
}
