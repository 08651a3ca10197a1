/*
 * Drives the stats bubble for the current enemy target: name, gold, hit points, level and a
 * profile image, with raid and discard buttons whose clicks are forwarded to the
 * TargetSelectManager on the parent object. PlayUpdateAnimation runs a short sequence that shrinks
 * the bubble, refreshes its fields and grows it back, and Dismiss cancels that sequence and slides
 * the bubble away.
 */
using DG.Tweening;
using UnityEngine;

public class TargetStats : MonoBehaviour {

	public BasicTextLabel userName;
	public BasicTextLabel goldField;
	public BasicTextLabel hitpointsField;
	public BasicTextLabel levelField;

	public Transform bubbleContainer;

	private EnemyTarget target;
	private Sequence currSequence;
	private Vector3 bubbleContainerShowScale;

	private TargetSelectManager targetSelect;

	private tk2dUIItem attackButton;
	private tk2dUIItem discardButton;

    private void Awake() {
		// The authored scale is stored as the grow-to size, and the bubble starts hidden at zero
		// scale.
		bubbleContainerShowScale = bubbleContainer.localScale;
		bubbleContainer.localScale = Vector3.zero;

		attackButton = bubbleContainer.Find("TargetButtonRaid").GetComponent<tk2dUIItem>();
		attackButton.OnClick += OnAttackClicked;

		discardButton = bubbleContainer.Find("TargetButtonDiscard").GetComponent<tk2dUIItem>();
		discardButton.OnClick += OnDiscardClicked;

		bubbleContainer.Find("RaidCost").GetComponentInChildren<tk2dTextMesh>().text = GameConfig.Instance.attackEnergyCost.ToString();
		bubbleContainer.Find("DiscardCost").GetComponentInChildren<tk2dTextMesh>().text = GameConfig.Instance.discardEnergyCost.ToString();
	}

	private void OnDiscardClicked() {
		MasterAudio.PlaySoundAndForget("Button Click");
		Utils.TweenButtonClicked(discardButton.transform);
		// The manager is looked up on the parent at click time, which relies on the manager having
		// parented this object.
		transform.parent.GetComponent<TargetSelectManager>().DiscardEnemyClicked();
	}

	private void OnAttackClicked() {
		Utils.TweenButtonClicked(attackButton.transform);
		transform.parent.GetComponent<TargetSelectManager>().AttackEnemyClicked();
	}

	/// <summary>
	/// Timeline: the shrink starts at 0s, the fields update at 0.25s when the 0.25s shrink ends,
	/// and the grow starts at 0.45s.
	/// </summary>
	public void PlayUpdateAnimation(EnemyTarget target) {
		this.target = target;
		
		// Any earlier sequence is killed so quick target changes do not overlap their callbacks.
		if(currSequence != null) {
			currSequence.Kill(false);
		}

		currSequence = DOTween.Sequence();
		currSequence.AppendCallback(() => { Hide(); });
		currSequence.AppendInterval(0.25f);
		currSequence.AppendCallback(() => { UpdateBubble(); });
		currSequence.AppendInterval(0.2f);
		currSequence.AppendCallback(() => { Show(); });
		currSequence.Play();
	}

	public void Hide() {
		Debug.Log("hide bubble");
		// Kills a running grow so the shrink starts from the current scale.
		bubbleContainer.DOKill();
		bubbleContainer.DOScale(Vector3.zero, 0.25f).SetEase(Ease.InBack);
	}

	public void Show() {
		bubbleContainer.DOScale(bubbleContainerShowScale, 0.6f).SetEase(Ease.OutElastic, 0.15f, 0.4f);
	}

	private void UpdateBubble() {
		var profileImages = bubbleContainer.Find("ProfileOverlay/ProfileImage");
		// The profile image is chosen by (creatureLevel + goldReward) modulo the image count. For
		// example, level 3 with 120 gold and 4 images gives 123 % 4 = 3, so the fourth image
		// shows. With no images the loop does not run.
		int i = target.state.creatureLevel + target.goldReward;
        for (int j = 0; j < profileImages.childCount; j++)
            profileImages.GetChild(j).gameObject.SetActive(i % profileImages.childCount == j);
		
		userName.UpdateText(target.userName, null);
		goldField.UpdateText(Utils.NumberToShortString(target.goldReward, 5), null);
		hitpointsField.UpdateText(target.hitPoints.ToString(), null);
		levelField.UpdateText(target.state.creatureLevel.ToString(), null);
	}

	public void Dismiss() {
		// Killing the sequence stops a pending Show from reopening the bubble during the exit.
		if(currSequence != null) {
			currSequence.Kill(false);
		}
		bubbleContainer.DOScale(Vector3.zero, 0.25f).SetEase(Ease.InBack);
		// Slides the whole panel 5 units down relative to where it is, alongside the bubble
		// shrink.
		transform.DOLocalMove(new Vector3(0, -5), 0.4f).SetRelative(true).SetEase(Ease.InBack);
	}
}
