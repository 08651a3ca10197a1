/*
 * Shows the server's enemy targets side by side, one screen width apart, with the chosen index
 * centred, and feeds the current target's stats to a TargetStats bubble. Attack and discard clicks
 * check energy, then call the network. A successful raid hands the selected target to the Raid
 * screen. A successful discard drops the island and rebuilds the list with Show from the discard
 * response. The actionInitiated flag blocks new clicks while a request or transition is in
 * progress, and the null check on selectedTarget lets only the first successful callback act.
 */
using UnityEngine;
using System.Collections.Generic;

using Boomlagoon.JSON;

using DG.Tweening;

//
// Handles initialization, navigation, selection and discarding of both normal enemies(bots) as well as players
// Expects a specific set of views to be available - this is managed by the GameSetup-1 prefab.
// Callers should use 'Show' directly for setup plus any specific customizations either before or after.
// This not as clean as the BlobManager related screens. The first BlobManager screen (IslandView)
// is setup with TargetSelect as a child and caller invokes. This is because it's such a small 
// part of the overall game and we don't need full blown state management just for the target select
//
public class TargetSelectManager : MonoBehaviour {
	/// <summary>
	/// Index into currEnemies of the target currently centred on screen and acted on by attack and
	/// discard.
	/// </summary>
	private List<EnemyTarget> currEnemies;
	private int currEnemyIndex;
	private EnemyTarget selectedTarget;

	// We keep the original data around so that we can dynamically recreate islands vs creating / storing them all ahead of time
	private JSONArray targetData;

	/// <summary>
	/// Set while a request or transition is in progress; Show clears it 0.7s later.
	/// </summary>
	private bool actionInitiated = false;
	/// <summary>
	/// Local position and scale applied to each island inside its container.
	/// </summary>
	private Vector3 enemyTargetPosition;
	private Vector3 enemyTargetScale;

	private TargetStats targetStats;

	private bool scrolling = false;
	private Vector3 scrollBeginPosition;
	private float scrollBeginTime;
	private int scrollBeginEnemyIndex = 0;

	private NetworkResponse actionResponse;

	private void Awake () {
		enemyTargetPosition = new Vector3(0.0f, 1.26f);
		enemyTargetScale = new Vector3(0.8f, 0.8f, 1.0f);

		// Target Stats is the component that holds target name, level, hp. 
		// Here we create it once and spin it off into battle
		targetStats = ((GameObject)Instantiate(Resources.Load("Raid/TargetStats"))).GetComponent<TargetStats>();
		targetStats.transform.parent = this.transform;
		targetStats.transform.position = Vector3.down * 3.0f;
	}

	private void RefetchTargetsCompleted(NetworkResponse response) {
		var data = new TargetScreenData();
		data.networkResponse = response;
		Show(data);
	}

	//-------------------------------------------------------------------------

	private void ActionBarButtonHandler(ActionButtonType button) {
		// GoHome and Back both dismiss every island, including any selected one, and return to
		// IslandView.
		switch (button) {
		case ActionButtonType.GoHome:
		case ActionButtonType.Back:
			Dismiss(true);
			GameManager.Instance.GoToScreen(ScreenType.IslandView);
			GameOpsUtils.ReportEvent("button_clicked", new object[] { "button", "back" });
			break;
		}
	}

	//-----------------------------------------------------------------------------------------

	public void Show(TargetScreenData data) {
		UIManager.Instance.ShowTargetSelectBackground();
		UIManager.Instance.InitActionBar(ActionBarButtonHandler, false, 1f, ActionButtonType.Back);
		UIManager.Instance.SetActionBarAnimationCompleteOnboardingEventName("TargetsReady");

		targetData = data.networkResponse.ResponseData.GetArray("targets");
		// With no targets, currEnemies is set to an empty list so later loops in EventParams and
		// DismissTargets iterate nothing.
		if (targetData == null || targetData.Length == 0) {
			ErrorMessage.Display("No Targets", "There are currently no available targets. Please come back later", null);

			currEnemies = new List<EnemyTarget>();
			return;
		}

		// On a repeat Show (the Reset after a discard), the old islands are animated away before
		// the new ones are built.
		if (currEnemies != null) {
			DismissTargets(true);
		}

		currEnemyIndex = data.targetIndex;

		// PARSE enemy players from server
		currEnemies = ParseTargets(targetData);
		// An index past the new list falls back to 0. For example, after discarding target 2 of 3
		// and getting back 2 targets, index 2 becomes 0.
		if (currEnemyIndex >= currEnemies.Count) {
			currEnemyIndex = 0;	
		}

		// Populate target bubble with current ENEMY stats
		targetStats.PlayUpdateAnimation(currEnemies[currEnemyIndex]);

		// Position enemy islands off screen to the side - easier to use non-Vector2 space here 
		// to do offsets
		for (int i = 0; i < currEnemies.Count; ++i) {
			
			EnemyTarget enemyTarget = currEnemies[i];
			// Setup island as idle mode and position in correct location
			// This calls out to Island Manager factory to create island using server passed back numbers
			enemyTarget.island.transform.localPosition = enemyTargetPosition;
			enemyTarget.island.transform.localScale = enemyTargetScale;

			// Each container starts one screen height below its final spot and offset by its
			// distance from the current index. With index 1, target 0 starts one width to the left
			// and one height down.
			Vector3 translation = new Vector3((i - currEnemyIndex) * tk2dCamera.Instance.ScreenExtents.width, -tk2dCamera.Instance.ScreenExtents.height);
			enemyTarget.islandContainer.transform.position += translation;
		}

		// With offsetX 0 this moves each container to its recorded position plus the horizontal
		// offset only, so the islands rise into view with OutBack easing.
		ScrollEnemies(currEnemyIndex, 0.0f, Ease.OutBack);
		// The 0.7s delay matches the default scroll duration, so clicks re-enable once the islands
		// land.
		Utils.DelayedCall(this.transform, 0.7f, delegate() { actionInitiated = false; });

		GameOpsUtils.ReportEvent("target_select", EventParams());
	}

	//-----------------------------------------------------------------------------------------------------------
	private List<EnemyTarget> ParseTargets(JSONArray targetsArray) {
		// Builds one UserState and one island per JSON entry, parented under this manager.
		var targets = new List<EnemyTarget>();
		foreach (JSONValue targetValue in targetsArray) {
			var state = new UserState();
			state.InitFromJson(targetValue.Obj, false);

			var islandContainer = IslandManager.CreateIsland(state.currIsland, true, state);
			islandContainer.transform.parent = this.transform;

			var target = new EnemyTarget();
			target.islandContainer = islandContainer;
			target.island = islandContainer.transform.Find("Island").gameObject;
			target.userName = state.userName;
			target.goldReward = state.goldBalance;
			target.hitPoints = state.health;
			target.state = state;
			// Recorded before Show adds its entry offset, so it is the resting point that
			// ScrollEnemies and DismissTargets offset from.
			target.islandContainerPosition = islandContainer.transform.position;

			targets.Add(target);
		}
		return targets;
	}

	//-----------------------------------------------------------------------------------------
	private void ScrollEnemies(int index, float delay, Ease easeType, float duration = 0.7f, float offsetX = 0) {
	
		// Target x is the resting position plus (i - index) screen widths plus offsetX. The entry
		// at index sits at its resting spot.
		for (int i = 0; i < currEnemies.Count; ++i) {
			var enemyTarget = currEnemies[i];
			var translation = new Vector3((i - index) * tk2dCamera.Instance.ScreenExtents.width + offsetX, 0);
			
			// Stops the container's running move tweens first, so the new DOMove does not fight an
			// earlier one.
			enemyTarget.islandContainer.transform.DOKill(false);
			enemyTarget.islandContainer.transform.DOMove(enemyTarget.islandContainerPosition + translation, duration).SetEase(easeType).SetDelay(delay);
		}
	}
	
	public void AttackEnemyClicked() {
		if (actionInitiated == false) {
			MasterAudio.PlaySoundAndForget("Button Click");
			AttackEnemy();

			var d = EventParams();
			d["button"] = "target_raid";
			d["target_index"] = currEnemyIndex;
			GameOpsUtils.ReportEvent("button_clicked", d);
		}
	}

	private void AttackEnemy() {
		// Not enough energy opens a purchase popup for the shortfall. For example, a cost of 5
		// with a balance of 3 asks for 2. Its callback calls AttackEnemy again, which repeats the
		// check. actionInitiated stays false in this branch.
		if (UserState.CurrentPlayer.energyBalance < GameConfig.Instance.attackEnergyCost) {
			BuyResourcesPopup popup = UIManager.Instance.GetBuyResourcesPopup();
			popup.InitForMissingResources(0, GameConfig.Instance.attackEnergyCost - UserState.CurrentPlayer.energyBalance, // delegate
											delegate() { AttackEnemy(); },
											null);
		}
		else {
			// The flag and hidden action bar stay in place until InitiateAttackCompleted restores
			// them on failure or the screen is dismissed on success.
			actionInitiated = true;
			UIManager.Instance.HideActionBar();
			NetworkManager.Instance.InitiateRaid(currEnemies[currEnemyIndex].state.userID, false, InitiateAttackCompleted);
		}
	}

	public void InitiateAttackCompleted(NetworkResponse response) {
		var d = EventParams();
		d["success"] = response.IsSuccessful;
		d["reason"] = response.IsSuccessful ? string.Empty : response.FailureReason;
		GameOpsUtils.ReportEvent("raid_init", d);

		// On failure the flag and action bar are restored so the player can try again.
		if (!response.IsSuccessful) {
			actionInitiated = false;
			UIManager.Instance.ShowActionBar(true, 0.5f);
			ErrorMessage.Display("Raid Failed", response.FailureReason, "Ok");
			return;
		}

		// Only the first successful callback acts, because selectedTarget stays set until
		// DismissTargets clears it.
		if (selectedTarget == null) {
			selectedTarget = currEnemies[currEnemyIndex];
			ZoomToSelectedTarget();
			
			var data = new RaidScreenData();
			data.networkResponse = response;
			data.target = selectedTarget;
			data.targetIndex = currEnemyIndex;
			GameManager.Instance.GoToScreen(ScreenType.Raid, data);
			// Passing false keeps the selected island while the others slide away; the manager
			// object itself is destroyed after 0.7s.
			Dismiss(false);
		}
	}
	
	public void DiscardEnemyClicked() {
		if (actionInitiated == false) {
			DiscardEnemy();

			var d = EventParams();
			d["button"] = "target_discard";
			d["target_index"] = currEnemyIndex;
			GameOpsUtils.ReportEvent("button_clicked", d);
		}
	}

	/// <summary>
	/// Same energy check as AttackEnemy, using the discard cost. The stats bubble is hidden before
	/// the request is sent.
	/// </summary>
	private void DiscardEnemy() {
		if (UserState.CurrentPlayer.energyBalance < GameConfig.Instance.discardEnergyCost) {
			BuyResourcesPopup popup = UIManager.Instance.GetBuyResourcesPopup();
			popup.InitForMissingResources(0, GameConfig.Instance.discardEnergyCost - UserState.CurrentPlayer.energyBalance, // delegate
											delegate() { DiscardEnemy(); },
											null);
		}
		else {
			actionInitiated = true;
			UIManager.Instance.HideActionBar();
			targetStats.Hide();
			NetworkManager.Instance.DiscardTarget(currEnemies[currEnemyIndex].state.userID, DiscardEnemyCompleted);
		}
	}

	private void DiscardEnemyCompleted(NetworkResponse response) {
		var d = EventParams();
		d["success"] = response.IsSuccessful;
		d["reason"] = response.IsSuccessful ? string.Empty : response.FailureReason;
		GameOpsUtils.ReportEvent("target_discard", d);
		
		if (!response.IsSuccessful) {
			actionInitiated = false;
			UIManager.Instance.ShowActionBar(true, 0.5f);
			ErrorMessage.Display("Discard Failed", response.FailureReason, "OK");
			return;
		}

		// The response is kept in actionResponse so Reset can rebuild the screen from it.
		if (selectedTarget == null) {
			selectedTarget = currEnemies[currEnemyIndex];
			actionResponse = response;

			Vector3 offset = new Vector3(0.3f, 0);
			// Shake: 10 yoyo loops of 0.05s with a relative 0.3 x offset, lasting 0.5s. The drop
			// below starts just as the shake ends.
			currEnemies[currEnemyIndex].islandContainer.transform.DOMove(offset, 0.05f).SetRelative(true).SetEase(Ease.InOutCubic).SetLoops(10, LoopType.Yoyo);
			currEnemies[currEnemyIndex].islandContainer.transform.DOMove(tk2dCamera.Instance.ScreenExtents.height * Vector3.down, 0.7f).SetRelative(true).SetEase(Ease.InExpo).SetDelay(0.5f);

			// At 1.5s the 0.5s shake and the 0.7s drop are done, and Reset rebuilds the list.
			Utils.DelayedCall(this.transform, 1.5f, delegate() { this.Reset(); });
		}
	}

	/// <summary>
	/// Show reads the new "targets" array from the discard response and keeps the current index,
	/// subject to its range check.
	/// </summary>
	private void Reset() {
		var data = new TargetScreenData();
		data.networkResponse = actionResponse;
		data.targetIndex = currEnemyIndex;

		Show(data);
	}

	private void ZoomToSelectedTarget() {
		// Fades the selected creature's alpha to 0 over 0.35s while its island moves to world (0,
		// -1) and scales to 0.9.
		var targetCreature = selectedTarget.islandContainer.GetComponentInChildren<IslandManager>().creature;
		DOTween.To(() => targetCreature.Color,
					x => targetCreature.Color = x,
					new Color(1, 1, 1, 0),
					0.35f);

		var island = selectedTarget.island.transform;
		island.DOKill(false);
		island.DOMove(Vector3.down, 0.6f).SetEase(Ease.OutSine);
		island.DOScale(Vector3.one * 0.9f, 0.6f).SetEase(Ease.OutSine);
	}

	private void DismissTargets(bool dismissSelectedTarget) {
		for(int i = 0; i < currEnemies.Count; ++i) {
			var enemyTarget = currEnemies[i];
			// With dismissSelectedTarget false, the selected target's island is left in place.
			// Every other container slides one screen height down from its current horizontal
			// offset.
			if(dismissSelectedTarget || enemyTarget != selectedTarget) {
				var translation = new Vector3((i - currEnemyIndex) * tk2dCamera.Instance.ScreenExtents.width, -tk2dCamera.Instance.ScreenExtents.height);
				enemyTarget.islandContainer.transform.DOKill(false);
				enemyTarget.islandContainer.transform.DOMove(enemyTarget.islandContainerPosition + translation, 0.7f).SetEase(Ease.InBack);

				// Destruction is delayed by the same 0.7s as the slide, so the animation finishes
				// first.
				Destroy(enemyTarget.islandContainer, 0.7f);
			}
		}

		// The list and selection are cleared in every case, so a later Show starts fresh.
		currEnemies.Clear();
		selectedTarget = null;
	}

	public void Dismiss(bool dismissSelectedTarget) {
		UIManager.Instance.DismissActionBar();
		DismissTargets(dismissSelectedTarget);
		targetStats.Dismiss();

		// Destroyed after 0.7s, once the slide-out tweens finish.
		Destroy(this.gameObject, 0.7f);
	}

	/// <summary>
	/// Merges every target's state dictionary, using the prefix "target_" plus its index; a later
	/// entry overwrites any duplicate key. An empty list gives an empty dictionary.
	/// </summary>
	private Dictionary<string, object> EventParams() {
		var d = new Dictionary<string, object>();
		for (int i = 0; i < currEnemies.Count; ++i) {
			var p = currEnemies[i].state.ToDictionary(string.Format("target_{0}", i));
			foreach (var kvp in p) {
				d[kvp.Key] = kvp.Value;
			}
		}

		return d;
	}
}
