/*
 * Shows the current island's name, icon and completion percentage in a box near the top of the
 * screen. Show places and scales the box in and sets the shown percent, optionally leaving out the
 * last upgrade. A later UpdatePercent call then tweens the number up to the real value, and Update
 * rewrites the label every frame from it.
 */
using UnityEngine;
using DG.Tweening;

public class IslandProgressBox : MonoBehaviour {
	BasicTextLabel progressText, nameText;

	int percentComplete;

	void Awake () {
		progressText = transform.Find("ProgressText").GetComponent<BasicTextLabel>();
		nameText = transform.Find("IslandName").GetComponent<BasicTextLabel>();
	}

	public void UpdatePercent() {
		if (UserState.CurrentPlayer.IslandCompletionPercent != percentComplete) {
			// animate percentage completed
			DOTween.To(()=> percentComplete, x=> percentComplete = x, UserState.CurrentPlayer.IslandCompletionPercent, 1f).SetEase(Ease.OutSine);
		}
	}

	public void Show(bool ignoreLastUpgrade = false) {
		// The box is placed at 36% of the camera's screen-extents height; for example, a height of
		// 10 puts it at y = 3.6.
		transform.position = new Vector3(0, tk2dCamera.Instance.ScreenExtents.height * 0.36f);

		transform.localScale = Vector3.zero;
		transform.DOScale(Vector3.one, 0.4f).SetEase(Ease.OutElastic, 0.15f, 0.6f);

		nameText.UpdateText (UserState.CurrentPlayer.currIslandConfig.displayName);
		transform.Find("icon").GetComponent<tk2dSprite>().SetSprite("Icon" + UserState.CurrentPlayer.currIslandConfig.name);

		if (ignoreLastUpgrade) {
			percentComplete = UserState.CurrentPlayer.IslandCompletionPercentWithoutLastUpgrade;
		}
		else {
			percentComplete = UserState.CurrentPlayer.IslandCompletionPercent;
		}
	}

	void Update() {
		progressText.UpdateText(percentComplete.ToString() + "% Complete");
	}

	public void Hide() {
		transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.OutSine).OnComplete(() => gameObject.SetActive(false));
	}
}
