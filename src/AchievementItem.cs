/*
 * Drives one achievement row in the list. Init fills the text, the progress bar and the prize
 * icon, then picks one of three looks: already collected (checkmark, prize hidden), complete but
 * not yet collected (collect button wired, with an optional wiggle-and-grow tween sequence), or
 * still in progress (button hidden). A click on collect sends one network request. The reply
 * handler spawns resource particles, switches the row to the collected look and raises OnCollect
 * so the owning list can rearrange itself. collectStarted is shared between the click and reply
 * handlers to block repeat requests while one is pending.
 */
using UnityEngine;
using Holoville.HOTween;

public class AchievementItem : MonoBehaviour {

  /// <summary>
  /// Local pose of the prize while the achievement is still in progress; the completed pose sits
  /// higher and to the right, tilted by the completed rotation.
  /// </summary>
  static readonly Vector3 AchievementActivePrizePosition = new Vector3(6.2f, -1.62f, -0.02f);
  static readonly Vector3 AchievementCompletedPrizePosition = new Vector3(6.77f, -0.63f, -0.02f);

  static readonly float AchievementActivePrizeRotation = 0;
  static readonly float AchievementCompletedPrizeRotation = -12;

  public BasicTextLabel achievementText;
  public ProgressBar progressBar;

  public AchievementConfig achievementConfig;

  Transform collectButton;
  GameObject prizeContainer;

  bool collectStarted;
  public event System.Action<AchievementItem> OnCollect;

  public void Init(AchievementConfig achievementConfig, bool animateCollect, bool animateProgressBar) {
    this.achievementConfig = achievementConfig;
    achievementText.UpdateText(achievementConfig.Description, null);
    progressBar.MaxValue = achievementConfig.completionCondition.conditionValue;

    // Start time for the collect tweens: 0.5 s, plus 0.5 s when the bar animates, so the prize
    // moves only after the bar fills. With both animations on, the wiggle and first grow start at
    // 1.0 s, the settle at 1.35 s and the button shrink at 1.7 s.
    float progressAnimationDelay = 0.5f;
    if (animateProgressBar) {
      progressBar.Value = 0;
      // Clamped to the bar's maximum so an overshooting counter shows as full, e.g. an operand of
      // 12 against a condition value of 10 shows 10.
      progressBar.AnimatedValue = Mathf.Min(achievementConfig.completionCondition.OperandValue, achievementConfig.completionCondition.conditionValue);
      progressAnimationDelay += 0.5f;
    } else {
      progressBar.Value = Mathf.Min(achievementConfig.completionCondition.OperandValue, achievementConfig.completionCondition.conditionValue);
    }

    prizeContainer = transform.Find("PrizeContainer").gameObject;
    collectButton = transform.Find("CollectButton");
    prizeContainer.transform.Find("PrizeAmount").GetComponent<tk2dTextMesh>().text = Utils.NumberToShortString(achievementConfig.prizeAmount, 5);
    // Only the child icon whose name equals the prize type's enum name stays active; a prize type
    // matching none of these leaves every icon hidden.
    string[] prizeIcons = {"Energy", "Gems", "Spins", "Gold"};
    for (int i = 0; i < prizeIcons.Length; i++) {
      prizeContainer.transform.Find("PrizeIcon/" + prizeIcons[i]).gameObject.SetActive(prizeIcons[i] == achievementConfig.prizeType.ToString());
    }

    collectStarted = false;
    if (UserState.CurrentPlayer.IsAchievementCollected(achievementConfig.id)) {
      collectButton.transform.Find("ButtonInnerSprite").GetComponent<tk2dSprite>().SetSprite("white_checkmark");
      collectButton.transform.Find("ButtonInnerSprite").GetComponent<tk2dSprite>().color = new Color(0.5f, 1f, 0f, 1f);
      prizeContainer.SetActive(false);
    } else if (achievementConfig.completionCondition.Evaluate()) {
      // The click handler is subscribed only in the complete-but-uncollected state, so in-progress
      // and collected rows never send a request.
      collectButton.GetComponent<tk2dUIItem>().OnClick += OnCollectClicked;
      if (animateCollect) {
        collectButton.transform.localScale = Vector3.zero;
        prizeContainer.transform.localPosition = AchievementActivePrizePosition;
        prizeContainer.transform.localRotation = Quaternion.AngleAxis(AchievementActivePrizeRotation, Vector3.forward);

        // Ten yoyo loops of 0.035 s give a shake of about 0.35 s, the same length as the scale-up
        // that starts alongside it.
        HOTween.To(prizeContainer.transform, 0.035f,
            new TweenParms().Prop("localRotation", Quaternion.AngleAxis(AchievementCompletedPrizeRotation, Vector3.forward))
            .Ease(EaseType.EaseOutExpo).Delay(progressAnimationDelay).Loops(10, LoopType.YoyoInverse));
            
        HOTween.To(prizeContainer.transform, 0.35f, new TweenParms().Prop("localScale", 0.5f * Vector3.one).Ease(EaseType.EaseOutExpo).Delay(progressAnimationDelay));

        progressAnimationDelay += 0.35f;

        HOTween.To(prizeContainer.transform, 0.35f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutExpo).Delay(progressAnimationDelay));
        HOTween.To(prizeContainer.transform, 0.35f, new TweenParms().Prop("localPosition", AchievementCompletedPrizePosition).Ease(EaseType.EaseOutExpo).Delay(progressAnimationDelay));
        HOTween.To(prizeContainer.transform, 0.35f, new TweenParms().Prop("localRotation", Quaternion.AngleAxis(AchievementCompletedPrizeRotation, Vector3.forward)).Ease(EaseType.EaseOutExpo).Delay(progressAnimationDelay));

        HOTween.To(collectButton.transform, 0.35f, new TweenParms().Prop("localScale", 1.3f * Vector3.one).Ease(EaseType.EaseOutExpo).Delay(progressAnimationDelay));
        progressAnimationDelay += 0.35f;
        HOTween.To(collectButton.transform, 0.35f, new TweenParms().Prop("localScale", Vector3.one).Ease(EaseType.EaseOutExpo).Delay(progressAnimationDelay));
      } else {
        prizeContainer.transform.localScale = Vector3.one;
        prizeContainer.transform.localPosition = AchievementCompletedPrizePosition;
        prizeContainer.transform.localRotation = Quaternion.AngleAxis(AchievementCompletedPrizeRotation, Vector3.forward);
      }
    } else {
      collectButton.gameObject.SetActive(false);
      prizeContainer.transform.localPosition = AchievementActivePrizePosition;
      prizeContainer.transform.localRotation = Quaternion.AngleAxis(AchievementActivePrizeRotation, Vector3.forward);
    }
  }

  void OnCollectClicked() {
    // The condition is checked again at click time, and collectStarted drops further clicks until
    // the reply arrives.
    if (!collectStarted && achievementConfig.completionCondition.Evaluate()) {
      collectStarted = true;

      Utils.TweenButtonClicked(collectButton);

      // Automatic UI updates are switched back on two seconds after the reply.
      UIManager.Instance.DisableAutomaticUIUpdates();
      Singleton<NetworkManager>.Instance.CollectAchievementReward(achievementConfig.id, AchievementCollectionComplete);
      GameOpsUtils.ReportEvent("achievement_completed", "achievement_id", achievementConfig.id);
    }
  }

  void AchievementCollectionComplete(NetworkResponse response) {
    // Cleared on every reply, so after a failed request the player can click again.
    collectStarted = false;
    UIManager.Instance.transform.DelayedCall(2, UIManager.Instance.EnableAutomaticUIUpdates);
    if (response.IsSuccessful) {
      // The particle count is capped for display only: a prize of 250 spawns 10 particles, a prize
      // of 3 spawns 3.
      int resourceCount = Mathf.Clamp(achievementConfig.prizeAmount, 0, 10);
      ResourceParticleSpawner.SpawnResourceParticles(achievementConfig.prizeType, resourceCount, prizeContainer.transform.position,
        UIManager.Instance.GetResourceDefaultTargetPosition(achievementConfig.prizeType), 0f, 1f, 1f);

      // The row switches to the collected look and raises OnCollect only if the player state now
      // lists the achievement as collected, not merely because the response succeeded.
      if (UserState.CurrentPlayer.IsAchievementCollected(achievementConfig.id)) {
        collectButton.transform.Find("ButtonInnerSprite").GetComponent<tk2dSprite>().SetSprite("white_checkmark");
        collectButton.transform.Find("ButtonInnerSprite").GetComponent<tk2dSprite>().color = new Color(0.5f, 1f, 0f, 1f);
        prizeContainer.SetActive(false);
        if (OnCollect != null) {
          OnCollect(this);
        }
      }
    }
  }
}
