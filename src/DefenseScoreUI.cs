/*
 * Shows the player's health as a defense rating. It saves the last shown value in PlayerPrefs so
 * it can animate any drop that happened while the game was closed. Awake shows the old value,
 * enlarged. AnimateDecay, called later, counts the value down, floats a red "-N" label and shrinks
 * the display back. Update follows live health changes only after that animation has finished.
 */
using UnityEngine;
using Holoville.HOTween;
using Holoville.HOTween.Plugins;

public class DefenseScoreUI : MonoBehaviour 
{
	public BasicTextLabel defenseText;
	public bool autoUpdateDefenseRating;

	private bool offlineDecayAnimated;
	private bool offlineDecayAnimating;

	private int offlineDecay;
	private int currentHealth;

	void Awake()
	{
		defenseText = GetComponentInChildren<BasicTextLabel>();

		currentHealth = UserState.CurrentPlayer.health;
		// When nothing has been saved yet, the current health is used, so the decay is zero.
		int lastOnlineDefenseRating = PlayerPrefs.GetInt("lastOnlineDefenseRating", currentHealth);

		// For example, a saved 1200 and a current 1150 give a decay of 50, so 1200 is shown at 1.2
		// scale. A rise in health gives a negative decay, so the current value is shown instead.
		offlineDecay = lastOnlineDefenseRating - currentHealth;
		if (offlineDecay > 0)
		{
			// start bigger to make room for the animation
			defenseText.UpdateText(lastOnlineDefenseRating.ToString());
			transform.localScale = 1.2f * Vector3.one;
		}
		else
		{
			defenseText.UpdateText(currentHealth.ToString());
		}

		autoUpdateDefenseRating = true;
		// Saved at once, so the next launch measures its decay from this value.
		PlayerPrefs.SetInt("lastOnlineDefenseRating", currentHealth);
	}

	void Update()
	{
		// Before AnimateDecay has run and finished, health changes are not shown.
		if (autoUpdateDefenseRating
			&& offlineDecayAnimated && !offlineDecayAnimating
			&& currentHealth != UserState.CurrentPlayer.health)
		{
			currentHealth = UserState.CurrentPlayer.health;
			defenseText.TweenToValue(currentHealth, 0.5f);

			PlayerPrefs.SetInt("lastOnlineDefenseRating", currentHealth);
		}
	}

	public void AnimateDecay()
	{
		// Runs only once. With no decay, it just lets Update start tracking health.
		if (!offlineDecayAnimated)
		{
			offlineDecayAnimated = true;
			if (offlineDecay > 0)
			{
				offlineDecayAnimating = true;

				defenseText.TweenToValue(UserState.CurrentPlayer.health, 0.5f, 1);
				Utils.DelayedCall(transform, 1, () => {

					var damageLabel = ((GameObject) Instantiate(Resources.Load("UI/GenericLabel"))).GetComponent<BasicTextLabel>();
					damageLabel.UpdateText("-" + offlineDecay, null);
					damageLabel.SetColor(new Color(253.0f / 255f, 28.0f / 255f, 58.0f / 255f), null, null);
					damageLabel.gameObject.transform.parent = transform;
					damageLabel.gameObject.transform.position = defenseText.transform.position;

					HOTween.To(damageLabel.gameObject.transform, 2, new TweenParms().Prop("localPosition", new PlugVector3Y(-1f, true)).Ease(EaseType.EaseOutSine));
					HOTween.To(damageLabel.FrontText, 0.7f, new TweenParms().Prop("color", Color.clear).Delay(1.3f));

					HOTween.To(transform, 0.5f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutExpo));
				});
				// Half a second after the label appears, Update resumes tracking health.
				Utils.DelayedCall(transform, 1.5f, () => {
					offlineDecayAnimating = false;					
				});
			}
		}
	}
}
