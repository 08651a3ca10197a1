/*
 * Runs one raid against a target player: taps on a fullscreen button stop an attack bar, each stop
 * becomes one round's damage, and the summed result is sent to the server and shown in an animated
 * popup. Init must run before StartRaid, since StartRaid reads the target state and raid data that
 * Init stores. RaidState gates input: StartRaid sets Waiting after one second, a tap launches an
 * attack, and AttackLaunchComplete leads through a camera shake to AttackFinishComplete, which
 * either rearms the bar or calls RaidCompleted. RaidCompleteCallback fills the popup from the
 * server reply. The Done button either fetches new targets and leaves, or, in the tutorial after a
 * failed raid, starts a new raid on the same target and restarts the whole cycle.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

public class RaidManager : MonoBehaviour 
{
	private Creature creature;
	private RaidState raidState;
	/// <summary>
	/// Attacks finished in the current raid; reset to 0 in StartRaid and compared with
	/// numberOfAttacks after each hit.
	/// </summary>
	private int attackRound;
	private GameObject attackBarObj;
	private AttackBar attackBar;
	private UserState targetUserState;
	private int continuesPurchased;
	/// <summary>
	/// Multiplier applied to the bar's slot value; StartRaid sets it to 1, so each hit's damage is
	/// the rounded slot value.
	/// </summary>
	private int currDamage;
	/// <summary>
	/// The player's own health captured in Init, before the raid, so the popup and the defense
	/// tween can compare it with the raid's base damage.
	/// </summary>
	private int currDefenseRating;
	/// <summary>
	/// Set in Init to 3, or 4 while the ExtraHit ability is active.
	/// </summary>
	private int numberOfAttacks;
	private GameObject fullscreenButton;
	public int damageCounter;

	/// <summary>
	/// Values follow the raid's order: Waiting accepts a tap, AttackLaunched to AttackRecover cover
	/// one hit, Completed shows results, and Dismissed blocks repeated Done clicks.
	/// </summary>
	private enum RaidState
	{
		Init,
		Waiting,
		AttackLaunched,
		AttackFinish,
		AttackRecover,
		Completed,
		Dismissed
	};

	/// <summary>
	/// These statics read tk2dCamera.Instance when the class is first used, so the camera must
	/// exist by then. The hide position is one screen height up, off the top; the show position is
	/// 0.375 of that height.
	/// </summary>
	public static Vector3 attackBarHidePos = tk2dCamera.Instance.ScreenExtents.height * Vector3.up;
	public static Vector3 attackBarShowPos = 0.375f * tk2dCamera.Instance.ScreenExtents.height * Vector3.up;
	public static float raidUITweenDelay = 0.3f;

	public RaidScreenData raidData;
	public RaidResultData raidResultData;
	/// <summary>
	/// Time the server call was sent; the popup waits until at least two seconds after it.
	/// </summary>
	private float raidCompleteTime;
	private float attackBarCompleteDelay;
	private GameObject raidResultPopup;
	private tk2dUIItem doneButton;
	/// <summary>
	/// Time of the Done click, used to hold the screen change for at least one second.
	/// </summary>
	private float fetchTargetsTime;
	/// <summary>
	/// Starts fully transparent and dims to 25% alpha behind the result popup.
	/// </summary>
	private tk2dSprite overlay;

	private void Awake()
	{
		raidState = RaidState.Init;

		GameObject overlayObj = Instantiate(Resources.Load("Raid/RaidResultOverlay")) as GameObject;
		overlayObj.transform.parent = transform;
		overlay = overlayObj.GetComponent<tk2dSprite>();
		overlay.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
	}

	public void Init(RaidScreenData data)
	{
		raidData = data;
		// Snapshot of the player's own health, kept fixed through the raid.
		currDefenseRating = UserState.CurrentPlayer.health;
		targetUserState = new UserState();
		// The target's state is parsed from the "targetUser" object of the raid-start reply.
		targetUserState.InitFromJson(data.networkResponse.ResponseData.GetObject("targetUser"), false);
		data.target.islandContainer.transform.parent = transform;

		raidResultData = new RaidResultData();
		numberOfAttacks = UserState.CurrentPlayer.IsSpecialAbilityActive(AbilityType.ExtraHit) ? 4 : 3;
	}

	public void StartRaid()
	{
		currDamage = 1;
		damageCounter = 0;

		UIManager.Instance.DisableAutomaticUIUpdates();

		// The bar, creature and button are created once and reused; the retry paths destroy the
		// bar first, so it is rebuilt with the new target's defense.
		if (!attackBarObj)
		{
			attackBarObj = Instantiate(Resources.Load("Raid/AttackBar")) as GameObject;
			attackBarObj.transform.parent = transform;
			attackBarObj.transform.position = attackBarHidePos;
			attackBar = attackBarObj.GetComponent<AttackBar>();
			attackBar.DefenseValue = targetUserState.health;
			attackBar.userNameText.text = UserState.CurrentPlayer.userName;
			attackBar.targetNameText.text = targetUserState.userName;
			attackBar.Run();
		}
		if (!creature)
		{
			creature = (Instantiate(Resources.Load("Creature/Red")) as GameObject).GetComponentInChildren<Creature>();
			creature.Init(UserState.CurrentPlayer);
			raidData.target.islandContainer.GetComponent<IslandManager>().SetCreature(creature);
			Vector3 srcPos = creature.transform.position;
			// The creature starts one screen height up and bounces back down to its spawned
			// position over one second.
			creature.transform.position = new Vector3(0.0f, tk2dCamera.Instance.ScreenExtents.height);
			creature.transform.DOMove(srcPos, 1.0f).SetEase(Ease.OutBounce, 0.3f, 0.6f);
		}
		creature.Raid();

		attackRound = 0;

		ShowRaidUI(raidUITweenDelay);

		UIManager.Instance.DismissActionBar();

		if (!fullscreenButton)
		{
			fullscreenButton = Instantiate(Resources.Load("UI/FullscreenButton")) as GameObject;
			fullscreenButton.transform.parent = transform;
			fullscreenButton.GetComponent<tk2dUIItem>().OnDown += OnFullscreenButtonClick;
		}

		// Taps are ignored until this delayed switch to Waiting, one second after the raid starts.
		Utils.DelayedCall(transform, 1.0f, delegate
		{
			raidState = RaidState.Waiting;
		});
	}

	private void OnRaidPrepareComplete()
	{
		OnboardingManager.Singleton.OnEvent("RaidPrepareComplete");
	}

	private void ShowRaidUI(float delay)
	{
		attackBarObj.transform.DOMove(attackBarShowPos, 0.5f).SetEase(Ease.OutCubic).SetDelay(delay).OnComplete(OnRaidPrepareComplete);
	}

	/// <summary>
	/// A tap in Waiting launches one attack. After a failed raid in the tutorial, a tap in
	/// Completed starts a new raid.
	/// </summary>
	private void OnFullscreenButtonClick()
	{
		if (raidState == RaidState.Waiting)
		{
			raidState = RaidState.AttackLaunched;
			attackBar.Stop();
			creature.Attack();
			MasterAudio.PlaySoundAndForget("Raid Jump");
		}
		else if (raidState == RaidState.Completed && !UserState.CurrentPlayer.tutorialCompleted && !raidResultData.raidSucceeded)
		{
			Destroy(attackBarObj);
			attackBarObj = null;
			// Init blocks further taps until the restarted raid reaches Waiting.
			raidState = RaidState.Init;
			RetryRaid();
		}
	}

	private void DoneButtonClicked()
	{
		// Guards against a second click while the dismissal is already running.
		if (raidState == RaidState.Dismissed)
		{
			return;
		}
		raidState = RaidState.Dismissed;
		// Same retry condition as the fullscreen tap; every other outcome slides the popup away
		// and loads new targets.
		if (!UserState.CurrentPlayer.tutorialCompleted && !raidResultData.raidSucceeded)
		{
			Destroy(attackBarObj);
			attackBarObj = null;
			RetryRaid();
		}
		else
		{
			UIManager.Instance.HideCurrentPlayerBar();
			UIManager.Instance.HideResourceBars();
			raidResultPopup.transform.DOMove(tk2dCamera.Instance.ScreenExtents.height * Vector3.down, 0.5f).SetEase(Ease.InBack).SetDelay(0.2f);
			overlay.DOColor(new Color(0.0f, 0.0f, 0.0f, 0.0f), 0.3f).SetEase(Ease.OutExpo);
			fetchTargetsTime = Time.time;
			Singleton<NetworkManager>.Instance.FetchRaidTargets(FetchRaidTargetsCompleted);
		}
		Utils.TweenButtonClicked(doneButton.transform);
	}

	private void FetchRaidTargetsCompleted(NetworkResponse response)
	{
		// Pads the wait so at least one second passes after the click. A reply 0.3 s after the
		// click waits 0.7 s more; a reply after 1.5 s waits none.
		float delay = Mathf.Max(0.0f, 1.0f - Time.time + fetchTargetsTime);
		Utils.DelayedCall(transform, delay, delegate
		{
			if (response.IsSuccessful)
			{
				TargetScreenData data = new TargetScreenData();
				data.networkResponse = response;
				data.targetIndex = raidData.targetIndex;
				GameManager.Instance.GoToScreen(ScreenType.TargetSelect, data);
			}
			else
			{
				ErrorMessage.Display("Error", response.FailureReason, null);
				GameManager.Instance.GoToScreen(ScreenType.IslandView, null);
			}
			// Runs on both success and failure, after the next screen is requested.
			Dismiss();
		});
	}

	public void AttackLaunchComplete()
	{
		raidState = RaidState.AttackFinish;
		MasterAudio.PlaySoundAndForget("Raid Attack", 1f, null, 0.9f);
		// The particle spawns at 0.8 s and the shake starts at 0.7 s and lasts one second, so
		// AttackFinishComplete runs about 1.7 s after this call.
		Utils.DelayedCall(transform, 0.8f, delegate
		{
			GameObject p = (GameObject)Instantiate(Resources.Load("Raid/AttackParticle"));
			p.transform.position = creature.transform.position;
			// The particle object is destroyed once its system's duration ends.
			Destroy(p, p.GetComponent<ParticleSystem>().duration);
		});
		Camera.main.DOShakePosition(1.0f, 0.6f, 20, 90)
			.SetDelay(0.7f)
			.OnComplete(AttackFinishComplete);
	}

	private void AttackFinishComplete()
	{
		// With currDamage 1, a slot value of 2.6 gives damage 3; the raw multiplier and the
		// rounded damage are both logged per round.
		int damage = Mathf.RoundToInt(attackBar.SlotValue * currDamage);
		raidResultData.attackMultipliers.Add(attackBar.SlotValue);
		raidResultData.attackDamage.Add(damage);

		attackRound++;
		// With 3 attacks, rounds 1 and 2 rearm after 0.7 s and the third ends the raid.
		if (attackRound < numberOfAttacks)
		{
			raidState = RaidState.AttackRecover;
			Utils.DelayedCall(transform, 0.7f, delegate
			{
				AttackRecoverComplete();
			});
		}
		else
		{
			RaidCompleted();
		}
	}

	private void AttackRecoverComplete()
	{
		attackBar.Run();
		raidState = RaidState.Waiting;
		OnboardingManager.Singleton.OnEvent("AttackReady");
	}

	public void RaidCompleted()
	{
		int baseDamage = 0;
		// Base damage counts only the first three hits, so a fourth ExtraHit hit and the buff
		// bonus raise only the total. Damages 3, 2, 4, 5 with bonus 2 give base 9 and total 16.
		for (int i = 0; i < Mathf.Min(raidResultData.attackDamage.Count, 3); i++)
		{
			baseDamage += raidResultData.attackDamage[i];
		}

		int totalDamage = 0;
		foreach (int d in raidResultData.attackDamage)
		{
			totalDamage += d;
		}

		int attackBonus = (int)UserState.CurrentPlayer.GetBuffValue(BuffType.AttackRatingIncrement);
		totalDamage += attackBonus;

		raidResultData.baseDamage = baseDamage;
		raidResultData.totalDamage = totalDamage;
		// Success needs the total to be strictly greater than the target's health; a tie fails.
		raidResultData.raidSucceeded = totalDamage > targetUserState.health;

		// Stays off until Dismiss turns it back on, so the bar keeps the old value while the
		// result animates.
		UIManager.Instance.currentPlayerBar.defenseScore.autoUpdateDefenseRating = false;
		float attackCompleteDelay = 0.0f;
		if (attackBonus > 0)
		{
			// AddAttackBonus returns how long the bonus animation takes, and the server call waits
			// that long.
			attackCompleteDelay = attackBar.AddAttackBonus(attackBonus);
		}
		Utils.DelayedCall(transform, attackCompleteDelay, delegate
		{
			raidCompleteTime = Time.time;

			OnboardingManager.Singleton.OnEvent("RaidComplete");
			// Only baseDamage is sent, not the bonus-inflated total.
			Singleton<NetworkManager>.Instance.CompleteRaid(raidResultData.raidSucceeded, baseDamage, RaidCompleteCallback);

			// The island slides away only when no tutorial retry will follow; a retry keeps it on
			// screen.
			if (UserState.CurrentPlayer.tutorialCompleted || raidResultData.raidSucceeded)
			{
				raidData.target.islandContainer.transform.DOMove(tk2dCamera.Instance.ScreenExtents.height * Vector3.down, 0.5f).SetEase(Ease.InBack).SetDelay(0.7f);
			}
			attackBar.transform.DOMove(attackBarHidePos, 0.5f).SetEase(Ease.InBack).SetDelay(0.7f);
		});
		// The fullscreen button stays active only in the tutorial-failure case, where a tap
		// retries.
		if (UserState.CurrentPlayer.tutorialCompleted || raidResultData.raidSucceeded)
		{
			fullscreenButton.gameObject.SetActive(false);
		}
	}

	private void ReportRaidCompletedEvent()
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		int damageSum = 0;
		for (int i = 0; i < raidResultData.attackDamage.Count; ++i)
		{
			// Keys run damage_0, damage_1 and on, one per recorded hit.
			parameters[string.Format("damage_{0}", i)] = raidResultData.attackDamage[i];
			damageSum += raidResultData.attackDamage[i];
		}
		parameters["damage_sum"] = damageSum;

		// Gold is reported as 0 on a failed raid, whatever the server returned.
		parameters["gold_collected"] = raidResultData.raidSucceeded ? raidResultData.goldCollected : 0;
		parameters["xp_earned"] = raidResultData.xpEarned;
		parameters["level_up"] = raidResultData.creatureLeveledUp;
		parameters["raid_succeeded"] = raidResultData.raidSucceeded;

		Dictionary<string, object> targetStates = targetUserState.ToDictionary("target");
		foreach (KeyValuePair<string, object> entry in targetStates)
		{
			// Target fields are merged last, so a key they share with the entries above replaces
			// it.
			parameters[entry.Key] = entry.Value;
		}

		GameOpsUtils.ReportEvent("raid_complete", parameters);
	}

	private void RaidCompleteCallback(NetworkResponse response)
	{
		// On a failed reply the raid is dropped and the island view is loaded instead of a result.
		if (!response.IsSuccessful)
		{
			ErrorMessage.Display("Error", response.FailureReason, null);
			GameManager.Instance.GoToScreen(ScreenType.IslandView, null);
			Dismiss();
			return;
		}
		raidState = RaidState.Completed;

		raidResultData.goldCollected = response.ResponseData.GetInt("goldCollected");
		raidResultData.xpEarned = response.ResponseData.GetInt("xpEarned");
		raidResultData.creatureLeveledUp = response.ResponseData.GetBoolean("creatureLeveledUp");

		ReportRaidCompletedEvent();

		// The popup is built once and reused on retries; the Done button starts 5 units low and is
		// raised later only when no retry follows.
		if (!raidResultPopup)
		{
			raidResultPopup = Instantiate(Resources.Load("Raid/RaidResultPopup")) as GameObject;
			raidResultPopup.transform.parent = transform;
			raidResultPopup.transform.position = tk2dCamera.Instance.ScreenExtents.height * Vector3.down;
			doneButton = raidResultPopup.transform.Find("DoneButton").GetComponent<tk2dUIItem>();
			doneButton.OnClick += DoneButtonClicked;
			doneButton.transform.localPosition += 5 * Vector3.down;
		}

		tk2dSprite title = raidResultPopup.transform.Find("Title").GetComponent<tk2dSprite>();
		title.SetSprite(raidResultData.raidSucceeded ? "raid_popup_title_win" : "raid_popup_title_lose");

		tk2dSprite creature = raidResultPopup.transform.Find("Creature").GetComponent<tk2dSprite>();
		creature.SetSprite(raidResultData.raidSucceeded ? "raid_popup_creature_win" : "raid_popup_creature_lose");
		Vector3 creatureSrcPos = raidResultData.raidSucceeded ? new Vector3(2.03f, 4.47f) : new Vector3(0.28f, 4.68f);
		Vector3 creatureDstPos = raidResultData.raidSucceeded ? new Vector3(2.89f, 6.18f) : new Vector3(0.28f, 6.2f);
		creature.transform.localPosition = creatureSrcPos;
		// The creature sprite starts at scale zero and grows in after the popup arrives.
		creature.transform.localScale = Vector3.zero;

		tk2dTextMesh attackScore = raidResultPopup.transform.Find("AttackText").GetComponent<tk2dTextMesh>();
		attackScore.text = raidResultData.totalDamage.ToString();
		// Yellow marks a total that exceeds the base damage because of the fourth hit or the buff
		// bonus.
		if (raidResultData.totalDamage > raidResultData.baseDamage)
		{
			attackScore.color = Color.yellow;
		}

		tk2dTextMesh defenseScore = raidResultPopup.transform.Find("DefenseText").GetComponent<tk2dTextMesh>();
		defenseScore.text = targetUserState.health.ToString();

		tk2dTextMesh goldValueText = raidResultPopup.transform.Find("Gold/Text").GetComponent<tk2dTextMesh>();
		tk2dTextMesh goldBonusText = raidResultPopup.transform.Find("Gold/Bonus/Text").GetComponent<tk2dTextMesh>();
		tk2dTextMesh xpValueText = raidResultPopup.transform.Find("XP/Text").GetComponent<tk2dTextMesh>();
		tk2dTextMesh xpBonusText = raidResultPopup.transform.Find("XP/Bonus/Text").GetComponent<tk2dTextMesh>();
		tk2dTextMesh defenseValueText = raidResultPopup.transform.Find("Defense/Text").GetComponent<tk2dTextMesh>();

		float goldBonusFactor = UserState.CurrentPlayer.GetBuffedUpgradeValue(UpgradeType.StealBonus);
		// Backs the bonus out of the collected gold: 110 gold with factor 0.1 shows a base of 100.
		int goldBaseValue = Mathf.RoundToInt(raidResultData.goldCollected / (1.0f + goldBonusFactor));
		float xpBonusFactor = UserState.CurrentPlayer.GetBuffValue(BuffType.XpMultiplier);
		// A multiplier of 0 means no buff, which also avoids dividing by zero; 200 XP with
		// multiplier 2 shows a base of 100.
		int xpBaseValue = (xpBonusFactor == 0f) ? raidResultData.xpEarned : Mathf.RoundToInt(raidResultData.xpEarned / xpBonusFactor);

		// Shows how far the base damage exceeds the player's old health, never below 0: base 9
		// against health 6 shows 3.
		defenseValueText.text = Utils.NumberToShortString(Mathf.Max(0, raidResultData.baseDamage - currDefenseRating), 5);
		goldValueText.text = Utils.NumberToShortString(goldBaseValue, 5);
		goldBonusText.text = string.Format("{0:##%}", goldBonusFactor);  // 10%
		// The bonus badges are hidden at scale zero until ApplyBonus grows them.
		goldBonusText.transform.parent.transform.localScale = Vector3.zero;
		xpValueText.text = Utils.NumberToShortString(xpBaseValue, 5);
		xpBonusText.text = string.Format("x{0:0.#}", xpBonusFactor);  // x2
		xpBonusText.transform.parent.transform.localScale = Vector3.zero;

		// The popup appears at least two seconds after the server call; a reply after 0.5 s waits
		// 1.5 s.
		float delay = Mathf.Max(0.0f, 2.0f - Time.time + raidCompleteTime);
		overlay.DOColor(new Color(0.0f, 0.0f, 0.0f, 0.25f), 0.5f).SetEase(Ease.OutExpo).SetDelay(delay);
		raidResultPopup.transform.DOMove(Vector3.down, 0.7f).SetEase(Ease.OutBack, 0.5f).SetDelay(delay);
		// From here, delay is a running timeline that each later animation stage adds to.
		delay += 0.5f;

		creature.transform.DOLocalMove(creatureDstPos, 0.2f).SetEase(Ease.OutExpo).SetDelay(delay);
		creature.transform.DOScale(Vector3.one, 0.7f).SetEase(Ease.OutElastic, 0.2f, 0.7f).SetDelay(delay);

		if (raidResultData.raidSucceeded)
		{
			title.transform.DOPunchRotation(new Vector3(0.0f, 0.0f, 5.0f), 1.0f, 6, 0.6f).SetDelay(delay);
			title.transform.DOLocalMove(new Vector3(0.0f, 0.2f, 0.0f), 0.5f).SetRelative().SetEase(Ease.OutExpo).SetLoops(2, LoopType.Yoyo).SetDelay(delay);
		}
		else
		{
			title.transform.DOLocalMove(new Vector3(0.0f, 0.1f), 0.1f).SetRelative().SetEase(Ease.Linear).SetLoops(4, LoopType.Yoyo).SetDelay(delay + 0.8f);
		}

		delay += 1.5f;

		// The Done button is raised only when the result ends the raid; a tutorial failure leaves
		// it hidden and retries by tap.
		if (UserState.CurrentPlayer.tutorialCompleted || raidResultData.raidSucceeded)
		{
			doneButton.transform.DOLocalMove(5 * Vector3.up, 0.5f).SetRelative().SetEase(Ease.OutBack, 0.5f).SetDelay(delay);
		}

		{
			bool animateTotalScore = false;
			// The gold bonus animates only on success. When both bonuses run, the XP one starts
			// 0.5 s later, and any bonus adds 1.5 s to the timeline.
			if (raidResultData.raidSucceeded && goldBonusFactor > 0)
			{
				animateTotalScore = true;
				ApplyBonus(goldValueText.transform.parent.gameObject, goldBaseValue, raidResultData.goldCollected, delay);
			}
			if (xpBonusFactor > 0)
			{
				delay += animateTotalScore ? 0.5f : 0.0f;
				animateTotalScore = true;
				ApplyBonus(xpValueText.transform.parent.gameObject, xpBaseValue, raidResultData.xpEarned, delay);
			}
			delay += animateTotalScore ? 1.5f : 0.0f;
		}

		Utils.DelayedCall(transform, delay, UIManager.Instance.ShowCurrentPlayerBar);
		Utils.DelayedCall(transform, delay, UIManager.Instance.ShowResourceBars);
		// Automatic UI updates resume one second after the bars return.
		delay += 1.0f;
		Utils.DelayedCall(transform, delay, UIManager.Instance.EnableAutomaticUIUpdates);

		Utils.DelayedCall(transform, delay, delegate
		{
			UIManager.Instance.currentPlayerBar.xpBar.UpdateXpForLocalPlayer(raidResultData.creatureLeveledUp);

			// The defense display counts up from the old health to the base damage only when the
			// raid dealt more than that health.
			if (raidResultData.baseDamage > currDefenseRating)
			{
				Utils.TweenText(UIManager.Instance.currentPlayerBar.defenseScore.defenseText,
					currDefenseRating, raidResultData.baseDamage, 0.7f, true, 0f);
			}
		});

		delay += 1.0f;
		Utils.DelayedCall(transform, delay, delegate
		{
			OnboardingManager.Singleton.OnEvent(raidResultData.raidSucceeded ? "RaidWin" : "RaidLose");
		});
	}

	/// <summary>
	/// Pops the bonus badge at delay, then counts the value from base to target over one second
	/// starting 0.2 s later. Meanwhile the number grows to 1.2 scale and shrinks back at delay plus
	/// one second.
	/// </summary>
	private void ApplyBonus(GameObject prize, int baseValue, int targetValue, float delay)
	{
		tk2dTextMesh valueText = prize.transform.Find("Text").GetComponent<tk2dTextMesh>();
		Transform bonusObj = prize.transform.Find("Bonus");
		bonusObj.DOScale(Vector3.one, 0.3f).SetDelay(delay).SetEase(Ease.OutBack);

		Utils.TweenText(valueText, baseValue, targetValue, 1.0f, false, delay + 0.2f);
		valueText.transform.DOScale(1.2f * Vector3.one, 0.8f).SetDelay(delay + 0.2f).SetEase(Ease.Linear);
		valueText.transform.DOScale(Vector3.one, 0.2f).SetDelay(delay + 1.0f).SetEase(Ease.Linear);
	}

	public void Dismiss()
	{
		// Kills tweens targeting any child component or this object before the object is destroyed
		// 0.1 s later.
		foreach (Component component in transform.GetComponentsInChildren<Component>())
		{
			DOTween.Kill(component);
		}
		DOTween.Kill(gameObject);

		// Restores the updates that RaidCompleted switched off.
		UIManager.Instance.currentPlayerBar.defenseScore.autoUpdateDefenseRating = true;
		UIManager.Instance.HideCurrentPlayerBar();
		Destroy(gameObject, 0.1f);
	}

	private void RetryRaid()
	{
		// Requests a new raid against the same target, by its user ID.
		Singleton<NetworkManager>.Instance.InitiateRaid(raidData.target.state.userID, false, InitiateAttackCompleted);
	}

	private void InitiateAttackCompleted(NetworkResponse response)
	{
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["success"] = response.IsSuccessful;
		parameters["reason"] = response.IsSuccessful ? string.Empty : response.FailureReason;
		GameOpsUtils.ReportEvent("raid_init", parameters);

		if (!response.IsSuccessful)
		{
			ErrorMessage.Display("Raid Failed", response.FailureReason, "Ok");
			// Completed with a failed result lets a later fullscreen tap call RetryRaid again.
			raidState = RaidState.Completed;
			return;
		}
		RaidScreenData data = new RaidScreenData();
		data.networkResponse = response;
		data.target = raidData.target;
		data.targetIndex = raidData.targetIndex;
		// Re-running Init replaces the target state and result data and re-reads the player's
		// health before the popup slides away and StartRaid runs.
		Init(data);

		fullscreenButton.gameObject.SetActive(true);
		raidResultPopup.transform.DOMove(tk2dCamera.Instance.ScreenExtents.height * Vector3.down, 0.7f).SetEase(Ease.InBack);
		overlay.DOColor(new Color(0.0f, 0.0f, 0.0f, 0.0f), 0.3f).SetEase(Ease.OutExpo);

		UIManager.Instance.HideResourceBars();
		UIManager.Instance.HideCurrentPlayerBar();
		StartRaid();
	}
}
