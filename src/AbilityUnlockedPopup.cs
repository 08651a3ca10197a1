/*
 * Shows an animated popup for a newly unlocked ability. Show scales it in from zero, adds an
 * AbilityItem icon with the configured title and short description, and pushes it onto the
 * UIManager popup stack with Hide as the callback. Hide can be reached from the close button or
 * from that callback, and it adds the ability to the side bar, pops the popup and destroys the
 * object.
 */
using UnityEngine;
using Holoville.HOTween;

public class AbilityUnlockedPopup : MonoBehaviour {

	GameObject closeButton;
	AbilityType abilityType;
	
	void Awake() {
		// Puts the popup at the world origin before Show places its children relative to it.
		transform.position = new Vector3(0, 0, 0);
		
		closeButton = transform.Find("CloseButton").gameObject;
		closeButton.GetComponent<tk2dUIItem>().OnClick += CloseClicked;
	}
	
	void CloseClicked() {
		Utils.TweenButtonClicked(closeButton.transform);
		MasterAudio.PlaySoundAndForget("Button Click");
		Hide();
	}
	
	public void Show(AbilityType abilityType) {
		this.abilityType = abilityType;
		
		transform.localScale = Vector3.zero;
		HOTween.To(transform, 0.3f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutBack, 0.5f));
		
		AbilityItem abilityItem = ((GameObject)Instantiate(Resources.Load("UI/AbilityItem"))).GetComponent<AbilityItem>();
		abilityItem.Init(abilityType, null);
		
		abilityItem.transform.parent = transform;
		abilityItem.transform.localScale = Vector3.one * 1.1f;
		abilityItem.transform.localPosition = new Vector3(-1.2f, 0.94f);
		
		transform.Find("AbilityDescription").GetComponent<tk2dTextMesh>().text = GameConfig.Instance.abilityConfigs[abilityType].shortDescription;
		transform.Find("AbilityTitle").GetComponent<tk2dTextMesh>().text = GameConfig.Instance.abilityConfigs[abilityType].title;
		
		// Set the popup underneath the current popup, but have the app processing events to allow user to close
		UIManager.Instance.PushPopup(gameObject, true, Hide);
	}
	
	/// <summary>
	/// Reads the abilityType stored by Show, so Show must run before this.
	/// </summary>
	public void Hide() {
		UIManager.Instance.AddSideBarItem(abilityType);
		UIManager.Instance.PopPopup();
		Destroy(gameObject);
	}
}
