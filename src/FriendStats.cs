/*
 * A card that shows a visited friend's name, gold, defense score, level and picture, and pops in
 * with an elastic scale tween. Tapping the card shrinks it away and asks the parent
 * FriendsLeaderboardPopup to restore its view, so the card must sit under that popup.
 */
using UnityEngine;

public class FriendStats : MonoBehaviour {
	public BasicTextLabel userName;
	public BasicTextLabel goldField;
	public BasicTextLabel hitpointsField;
	public BasicTextLabel levelField;

	public void Hide() {
		Holoville.HOTween.HOTween.To(transform, 0.25f,
			new Holoville.HOTween.TweenParms()
				.Prop("localScale", Vector3.zero)
				.Ease(Holoville.HOTween.EaseType.EaseInBack));	

		transform.parent.GetComponent<FriendsLeaderboardPopup>().HideFriendIsland();	
	}

	public void Show(string userName, int goldBalance, int defenseScore, int level, Sprite profilePic) {
		transform.localScale = Vector3.zero;
		Holoville.HOTween.HOTween.To(transform, 0.6f,
			new Holoville.HOTween.TweenParms()
			.Prop("localScale", Vector3.one)
			.Ease(Holoville.HOTween.EaseType.EaseOutElastic, 0.15f, 0.4f));	

		this.userName.UpdateText(userName);
		// Gold is shown in the short form produced by Utils.NumberToShortString.
		goldField.UpdateText(Utils.NumberToShortString(goldBalance));
		hitpointsField.UpdateText(defenseScore.ToString());
		levelField.UpdateText(level.ToString());
		transform.Find("ProfileOverlay/ProfileImage").GetComponent<SpriteRenderer>().sprite = profilePic;

		// Removing the handler before adding it keeps exactly one Hide handler, because Show runs
		// again on each visit that reuses this card.
		GetComponentInChildren<tk2dUIItem>().OnClick -= Hide;
		GetComponentInChildren<tk2dUIItem>().OnClick += Hide;
	}
}
