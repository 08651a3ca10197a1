/*
 * At session start, shows how many raids the player fought off and pays one gem for each
 * successful defence. Init writes the count with singular or plural wording, shows the gem amount,
 * wires the collect button and tweens the box in. Collect flies the gems to the bar, clears the
 * session events and asks the server to grant the reward. The reply closes the box.
 */
using UnityEngine;
using DG.Tweening;

public class SessionStartWinsItem : MonoBehaviour {
	tk2dUIItem collectButton;

	public void Init() {
		if (UserState.CurrentPlayer.eventsSinceLastSession.defendedSuccessfully == 1) {
			transform.Find("messageText").GetComponent<tk2dTextMesh>().text = "You have defended your island from 1 other player!";
		}
		else {
			transform.Find("messageText").GetComponent<tk2dTextMesh>().text = string.Format("You have defended your island from {0} other players!",
				UserState.CurrentPlayer.eventsSinceLastSession.defendedSuccessfully);
		}

		transform.Find("RewardText/GemAmount").GetComponent<BasicTextLabel>().UpdateText(UserState.CurrentPlayer.eventsSinceLastSession.defendedSuccessfully.ToString());

		collectButton = transform.Find("CollectButton").GetComponent<tk2dUIItem>();
		collectButton.OnClick += OnCollectClicked;

		// animate it in
		Utils.JellyTween(transform, 0.01f, 1.5f, 1.2f);
		transform.localScale = Vector3.zero;
		transform.DOScale(Vector3.one, 1f).SetEase(Ease.OutElastic, 0.15f, 0.6f);
	}
	
	private void OnCollectClicked() {
   		Utils.TweenButtonClicked(collectButton.transform);

		collectButton.OnClick -= OnCollectClicked; // disable button so it stays animated until popup closes

		Utils.ShowSparklesPS(new Vector3(0,-0.12f), collectButton.transform);

   		// The gem count is the defence count, read here before the session events are cleared
   		// below.
   		ResourceParticleSpawner.SpawnResourceParticles(ResourceType.Gems, UserState.CurrentPlayer.eventsSinceLastSession.defendedSuccessfully,
			collectButton.transform.position,
			UIManager.Instance.GetResourceDefaultTargetPosition(ResourceType.Gems)
		);

		// clear last session
		UserState.CurrentPlayer.eventsSinceLastSession = null;

		// GemRewardCollected ignores whether the request succeeded and simply closes the box.
		NetworkManager.Instance.CollectSessionStartGemReward(GemRewardCollected);
	}

	private void Close() {
		DOTween.Kill(transform);

		transform.DOScale(Vector3.zero, 0.6f).SetEase(Ease.InBack);
		
		Destroy (gameObject, 2);
		UIManager.Instance.HidePopupUnderlay();

		// The island view comes back one second into the 0.6-second scale-down, and the object
		// itself is destroyed two seconds after Close.
		Utils.DelayedCall(transform, 1f, () => {
			GameManager.Instance.islandView.Show(true, true, 0.5f);
		});
	}

	private void GemRewardCollected(NetworkResponse response) {
		Close();
	}
}
