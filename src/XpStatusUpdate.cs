using UnityEngine;
using Holoville.HOTween;

public partial class XpStatus {
	/// <summary>
	/// Shows the level and how far xp has gone into it. GameConfig.levelThresholds[i] is the xp
	/// that reaches level i + 1, so level 2 with thresholds 0, 10, 30 fills 10..30. While a level-up
	/// is pending the bar is full, the star grows and can be tapped, and the "level up" text bobs.
	/// </summary>
	public void UpdateXp(int xp, int level, bool justLeveledUp, bool pendingLevelUp, bool animate) {
		int[] thresholds = GameConfig.Instance.levelThresholds;
		int levelStart = thresholds[Mathf.Clamp(level - 1, 0, thresholds.Length - 1)];
		int nextLevelStart = thresholds[Mathf.Clamp(level, 0, thresholds.Length - 1)];
		xpGainedThisLevel = xp - levelStart;
		xpForNewLevel = nextLevelStart - levelStart;

		currentLevel = level;
		targetLevel = pendingLevelUp ? level + 1 : level;
		this.pendingLevelUp = pendingLevelUp;
		playerLevelTF.UpdateText(currentLevel.ToString());

		float percent = pendingLevelUp || xpForNewLevel <= 0 ? 1f : Mathf.Clamp01((float)xpGainedThisLevel / xpForNewLevel);
		if (animate) {
			TweenToValue(percent);
		} else {
			Percent = percent;
		}

		if (pendingLevelUp) {
			if (levelUpSequence == null) {
				// The text pops out from its place (with a fanfare when the level was just reached)
				// while the star grows, then keeps bobbing until the level-up is claimed.
				if (justLeveledUp) {
					MasterAudio.PlaySoundAndForget("level_up");
				}
				HOTween.Kill(levelUpText);
				levelUpText.localPosition = levelupTextOriginalPosition;
				ShowLevelUpText();
				levelUpSequence = new Sequence();
				levelUpSequence.Append(HOTween.To(star, 1.1f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutElastic, 0.4f, 0.2f)));
				levelUpSequence.AppendCallback(LoopLevelUpText);
				levelUpSequence.Play();
			}
		} else if (levelUpSequence != null) {
			levelUpSequence.Kill();
			levelUpSequence = null;
			HOTween.Kill(levelUpText);
			RetractLevelUpText();
			ResetStar();
		}
	}
}
