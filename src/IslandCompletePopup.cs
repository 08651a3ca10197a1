/*
 * Shows the reward for finishing an island and moves the player to the next world once the reward
 * is collected. Init fills in the gem and spin amounts from config, wires the button, plays the
 * entry tween, pushes the popup and spawns confetti. A collect click flies the rewards to their
 * bars, turns off UI updates and input, and asks the server to move on. The reply either closes
 * the popup and moves the island view, or shows the error and re-arms the button.
 */
using UnityEngine;
using DG.Tweening;

public class IslandCompletePopup : MonoBehaviour {
	tk2dUIItem collectButton;
	ParticleSystem ps;
	
	public void Init () {
		transform.Find("RewardText/GemAmount").GetComponent<BasicTextLabel>().UpdateText(GameConfig.Instance.islandCompleteGemReward.ToString());
		transform.Find("RewardText/SpinsAmount").GetComponent<BasicTextLabel>().UpdateText(GameConfig.Instance.islandCompleteSpinsReward.ToString());
		
		collectButton = transform.Find("CollectButton").GetComponent<tk2dUIItem>();
		collectButton.OnClick += OnCollectClicked;

		// animate it in
		Utils.JellyTween(transform, 0.01f, 1.5f, 1.2f);
		transform.localScale = Vector3.zero;
		transform.DOScale(Vector3.one, 1f).SetEase(Ease.OutElastic, 0.15f, 0.6f);

		UIManager.Instance.PushPopup(gameObject, true);

		// create particle system
		ps = (Instantiate (Resources.Load("Particles/ConfettiPS") as GameObject) as GameObject).GetComponent<ParticleSystem>();
	}

	private void OnCollectClicked() {
		Utils.TweenButtonClicked(collectButton.transform);
		collectButton.OnClick -= OnCollectClicked; // disable button so it stays highlighted until we transition

		Utils.ShowSparklesPS(new Vector3(0,-0.12f), collectButton.transform);

		// Show rewards
		if (GameConfig.Instance.islandCompleteGemReward > 0) {
			ResourceParticleSpawner.SpawnResourceParticles(ResourceType.Gems, GameConfig.Instance.islandCompleteGemReward,
				collectButton.transform.position,
				UIManager.Instance.GetResourceDefaultTargetPosition(ResourceType.Gems));
		}
		if (GameConfig.Instance.islandCompleteSpinsReward > 0) {
			ResourceParticleSpawner.SpawnResourceParticles(ResourceType.Spins, GameConfig.Instance.islandCompleteSpinsReward,
				collectButton.transform.position,
				UIManager.Instance.GetResourceDefaultTargetPosition(ResourceType.Spins));
		}

		// clear last session
		UserState.CurrentPlayer.eventsSinceLastSession = null;

		// make it stop updating
		UIManager.Instance.DisableAutomaticUIUpdates();
		UIManager.Instance.DisableUIInteractions();

		UIManager.Instance.HideSideBar(0.1f); // right away

		// Automatic UI updates turn back on by themselves after two seconds. UI interactions are
		// re-enabled in this class only on a failed server reply.
		Utils.DelayedCall(UIManager.Instance.transform, 2f, UIManager.Instance.EnableAutomaticUIUpdates);

		UIManager.Instance.ShowResourceBars();
		UIManager.Instance.ShowActionBar();

		NetworkManager.Instance.MoveToNextWorld(MoveToNextWorldComplete);
	}

	void MoveToNextWorldComplete(NetworkResponse response) {
		if (response.IsSuccessful) {
			// Tweens still running on the transform are stopped first, so the entry tween cannot
			// fight the scale-down.
			DOTween.Kill (transform);

			UIManager.Instance.PopPopup();

			transform.DOScale(Vector3.zero, 0.6f).SetEase(Ease.InBack);

			Destroy (gameObject, 2);
			UIManager.Instance.HidePopupUnderlay();

			// move back to planet
			Utils.DelayedCall(transform, 1f, () => {
				GameManager.Instance.islandView.MoveToNextWorld();
			});
		}
		else {
			// display error from event response
			ErrorMessage.Display("Error", response.FailureReason);

			// Subscribing the handler again lets the player retry the collect after the error.
			UIManager.Instance.EnableUIInteractions();
			collectButton.OnClick += OnCollectClicked;
		}
	}
}
