/*
 * Shows a karma score and switches the bar background by the score's sign, between an angel sprite
 * and a devil sprite, each in a short or long variant.
 */
using UnityEngine;

public class KarmaBar : MonoBehaviour {
	public bool ShortStyle { get; set; }

	float karma;
	public float Karma {
		get { return karma; }
		set {
			karma = value;
			scoreField.UpdateText(karma.ToString());
			
			// A karma of zero counts as angel.
			if (ShortStyle)
				backgroundSprite.SetSprite(karma >= 0 ? "karma_bar_bg_angel" : "karma_bar_bg_devil");
			else
				backgroundSprite.SetSprite(karma >= 0 ? "karma_bar_bg_long_angel" : "karma_bar_bg_long_devil");
		}
	}

	BasicTextLabel scoreField;
	tk2dSprite backgroundSprite;
	
	void Awake () {
		backgroundSprite = transform.Find("KarmaContainer").GetComponent<tk2dSprite>();
		scoreField = transform.GetComponentInChildren<BasicTextLabel>();
	}
}
