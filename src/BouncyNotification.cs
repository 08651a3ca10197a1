/*
 * Slides a tappable notice in from the left while it is enabled and either the daily bonus or the
 * mission reward flag is set, and slides it back out once that no longer holds. The flags are
 * public and Update reads them every frame. The daily bonus takes priority for both the label
 * shown and where a tap leads. The label bounces in an endless loop from Awake until the object is
 * destroyed.
 */
using UnityEngine;
using DG.Tweening;

public class BouncyNotification : MonoBehaviour {
	private GameObject label;
	
	public bool collectMissionsAvailable;
	public bool dailyBonusAvailable;
	
	public bool isEnabled;
	private bool isShowing;
	
	private Vector3 bouncyNotificationHidePos;
	private Vector3 bouncyNotificationShowPos;
	private Sequence labelSequence;

	// Use this for initialization
	private void Awake () {
		collectMissionsAvailable = 
		this.dailyBonusAvailable = false;
		this.isShowing = 
		isEnabled = false;
		
		bouncyNotificationShowPos = new Vector3(-0.3f * tk2dCamera.Instance.ScreenExtents.width, 0.29f * tk2dCamera.Instance.ScreenExtents.height);
		bouncyNotificationHidePos = new Vector3(-0.8f * tk2dCamera.Instance.ScreenExtents.width, 0.29f * tk2dCamera.Instance.ScreenExtents.height);
		transform.position = bouncyNotificationHidePos;
		
		label = transform.Find("Text").gameObject;
		GetComponent<tk2dUIItem>().OnClick +=OnButtonClicked;
		
		// Each loop waits 0.5 s, hops up and down twice by 0.1 in 0.1 s steps, then waits 1 s. The
		// moves are relative, so the label ends each loop where it started.
		labelSequence = DOTween.Sequence().SetLoops(-1);
		labelSequence.AppendInterval(0.5f);
		labelSequence.Append(label.transform.DOLocalMove(new Vector3(0.0f, 0.1f), 0.1f, false).SetRelative().SetEase(Ease.Linear));
		labelSequence.Append(label.transform.DOLocalMove(new Vector3(0.0f, -0.1f), 0.1f, false).SetRelative().SetEase(Ease.Linear));
		labelSequence.Append(label.transform.DOLocalMove(new Vector3(0.0f, 0.1f), 0.1f, false).SetRelative().SetEase(Ease.Linear));
		labelSequence.Append(label.transform.DOLocalMove(new Vector3(0.0f, -0.1f), 0.1f, false).SetRelative().SetEase(Ease.Linear));
		labelSequence.AppendInterval(1.0f);
		labelSequence.Play();
	}
	
	private void OnButtonClicked() {
		if (dailyBonusAvailable) {
			GameManager.Instance.islandView.GoToDailyBonus();
		} else if (collectMissionsAvailable) {
			GameManager.Instance.islandView.ShowAchievementsPopup();
		}
	}

	private void OnDestroy() {
		labelSequence.Kill();
	}
	
	public void EnableShow() {
		this.isEnabled = true;
	}
	
	public void DisableShow() {
		this.isEnabled = false;
	}
	
	private void Hide() {
		this.isShowing = false;
		
		DOTween.Kill(transform, false);
		transform.DOMove(bouncyNotificationHidePos, 0.5f).SetEase(Ease.OutCubic).OnComplete(() => {
		});
	}
	
	// Update is called once per frame
	private void Update () {
		// Text and icon are chosen only when the notice slides in. A flag change while it is shown
		// takes effect only after it hides and shows again.
		if (this.isEnabled && !this.isShowing) {
			if (collectMissionsAvailable || dailyBonusAvailable) {
				this.isShowing = true;
				
				DOTween.Kill(transform, false);
				transform.DOMove(bouncyNotificationShowPos, 0.5f).SetEase(Ease.OutBack);
				
				if (dailyBonusAvailable) {
					label.GetComponent<BasicTextLabel>().UpdateText("Play Daily Bonus!");
					this.transform.Find("Icon").GetComponent<tk2dSprite>().SetSprite("gem_with_ribbon");
				}
				else {
					label.GetComponent<BasicTextLabel>().UpdateText("Collect Rewards");
					this.transform.Find("Icon").GetComponent<tk2dSprite>().SetSprite("achievements_icon");
				}
			}
		}
		else if (this.isShowing && (!this.isEnabled || (!collectMissionsAvailable && !dailyBonusAvailable))) {
			Hide();
		}
	}
}
