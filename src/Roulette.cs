/*
 * Runs a prize-wheel screen. Awake builds one slice for each entry of
 * GameConfig.Instance.roulettePrizes, and Show slides the panel in. A press in the Idle state
 * spends one spin locally, asks NetworkManager for the result and keeps the wheel turning until
 * the reply arrives. StartWaitingSpin picks the reply up on its next loop: a success runs
 * StopWithTarget, HighlightPrize, SpinPrizeReceived and SpinCompleted as timed steps, and a
 * failure refunds the spin. Every rotation tween drives the single angle field, which Update
 * copies onto the wheel and blurs each frame. The State field gates input and bulb effects, and
 * Update swaps Idle and NoSpins as the spins balance crosses zero.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Boomlagoon.JSON;
using Holoville.HOTween;

public class Roulette : MonoBehaviour {
	
	/// <summary>
	/// Balances captured in SpinCompleted; ResourceUpdateHelper pushes them to the resource
	/// displays 1.5 seconds later.
	/// </summary>
	private int lastGold;
	private int lastEnergy;
	private int lastGems;
	
	private int timeToRefill;
	
	/// <summary>
	/// Whole turns in the StopWithTarget target, which is -360 times this count plus the slice
	/// offset. With 2 and an offset of 157.5 the target is -562.5.
	/// </summary>
	public int numberOfFullSpins = 2;
	/// <summary>
	/// Length of the first ease-out stop tween. HighlightPrize and the elastic settle tween both
	/// start at partOneDuration - 1 seconds.
	/// </summary>
	public float partOneDuration = 3f;
	public float endTweenTime = 3f;
	
	/// <summary>
	/// Target of the slide-in tween in Show; Dismiss slides back to HidePosition.
	/// </summary>
	private Vector3 ShowPosition = new Vector3(-0.1f, 2f);
	/// <summary>
	/// Set in Awake, from the tk2d camera's screen width.
	/// </summary>
	private Vector3 HidePosition;
	
	/// <summary>
	/// Degrees per prize slice: 360 divided by the prize count, so 8 prizes give 45.
	/// </summary>
	private float slotSectorAngle;
	
	/// <summary>
	/// Hidden lasts until Show reaches Idle, so OnButtonDown ignores presses until then. Idle and
	/// NoSpins accept presses, Spinning covers the wait for the server, and Stopping begins one
	/// second into StopWithTarget.
	/// </summary>
	private enum State {
		Hidden = 0,
		NoSpins = 1,
		Idle = 2,
		Spinning = 3,
		Stopping = 4
	}
	
	private State state;
	private List<GameObject> blurs;
	private GameObject wheel;
	/// <summary>
	/// goldSlices and goldPrizes are parallel lists with one entry per gold slice, in wheel order.
	/// goldPrizes keeps the unmultiplied amount so that UpdateSlots can apply a different
	/// multiplier later.
	/// </summary>
	private List<GameObject> goldSlices;
	private List<int> goldPrizes;
	
	private ProgressBar spinsBar;
	private tk2dTextMesh spinsBarTimerText;
	private Color spinsBarTimerColor;

	/// <summary>
	/// Set from the server reply. It indexes both the Slice children of the wheel and
	/// roulettePrizes.
	/// </summary>
	private int resultSlotIndex = -1;
	private PrizeType resultSlotType;
	private int resultSlotAmount;

	private bool startedDrag;
	
	/// <summary>
	/// Public so HOTween can tween it by name. The wheel is only turned through this value and
	/// UpdateRotations.
	/// </summary>
	public float angle = 0f;
	public float totalRotation;
	
	/// <summary>
	/// Null while a spin is awaited. SpinResultCallback fills it and StartWaitingSpin polls it.
	/// </summary>
	private NetworkResponse networkResponse;
	private GameObject buttonIcon;
	private float buttonDownTime;
	private bool buttonDown;
	private GameObject marker;
	private GameObject homeButton;
	private Sequence markerTweenSequence;

	private int MarkerMaxAngle = 45;
	
	/// <summary>
	/// Edge flag so the marker kick in UpdateRotations fires once per peg pass.
	/// </summary>
	private bool nearPeg;
	
	private void Awake() {
		// Starts the panel one screen width to the left, off-screen, until Show tweens it to
		// ShowPosition.
		transform.Translate(Vector3.left * tk2dCamera.Instance.ScreenExtents.width);
		HidePosition = new Vector3(-tk2dCamera.Instance.ScreenExtents.width, 2f);
		
		gemStoreOpen = false;
		
		resultSlotIndex = -1;
		
		angle = 0f;

		wheel = transform.Find("Wheel").gameObject;
		
		slotSectorAngle = 360f / GameConfig.Instance.roulettePrizes.Length;
		
		blurs = new List<GameObject>();
		blurs.Add(transform.Find("Blur1").gameObject);
		blurs.Add(transform.Find("Blur2").gameObject);
		blurs.Add(transform.Find("Blur3").gameObject);
		blurs.Add(transform.Find("Blur4").gameObject);
		HideBlurs();

		goldSlices = new List<GameObject>();
		goldPrizes = new List<int>();
		for (int i = 0; i < GameConfig.Instance.roulettePrizes.Length; ++i) {
			GameObject slice = (GameObject)GameObject.Instantiate(Resources.Load("Roulette/RouletteSlice"));
			slice.transform.parent = transform.Find("Wheel");
			slice.transform.localPosition = Vector3.zero;
			slice.name = "Slice" + i;
			// Slice i is turned back by (i + 0.5) sectors. With 45-degree sectors, slice 0 sits at
			// -22.5 and slice 1 at -67.5. A wheel angle of +(i + 0.5) sectors, mod 360, cancels
			// that turn.
			slice.transform.rotation = Quaternion.AngleAxis(-slotSectorAngle * (i + 0.5f), Vector3.forward);
			
			JSONObject prizeObject = GameConfig.Instance.roulettePrizes[i].Obj;
			PrizeType prizeType = (PrizeType)Enum.Parse(typeof(PrizeType), prizeObject.GetString("prizeType"));
			// Gift slices count as 1 here, but the switch below replaces their label with the word
			// Gift.
			int prizeValue = (prizeType == PrizeType.Gift) ? 1 : prizeObject.GetInt("prizeAmount");
			
			tk2dTextMesh sliceText = slice.transform.Find("Text").GetComponent<tk2dTextMesh>();
			sliceText.text = prizeValue.ToString();
			
			string spriteID = string.Empty;
			switch (prizeType) {
				case PrizeType.Gold:
					spriteID = "roulette_gold_icon";
					// Stored before the multiplier is applied: a base of 100 with a multiplier of
					// 1.5 shows 150 but stays 100 here.
					goldPrizes.Add(prizeValue);
					// Awake uses CurrentUpgradeValue; UpdateSlots later relabels with
					// GetBuffedUpgradeValue.
					float goldMultiplier = UserState.CurrentPlayer.CurrentUpgradeValue(UpgradeType.RouletteMultiplier);
					prizeValue = Mathf.FloorToInt(prizeValue * goldMultiplier);
					sliceText.text = Utils.NumberToShortString(prizeValue);
					goldSlices.Add(slice);
					slice.transform.Find("Icon").transform.localPosition -= new Vector3(0f, .05f);
					slice.transform.Find("Icon").transform.localScale = Vector3.one;
					break;
				case PrizeType.Energy:
					spriteID = "energy_icon";
					break;
				case PrizeType.Spins:
					spriteID = "spins_icon";
					break;
				case PrizeType.Gems:
					spriteID = "gem_icon";
					break;
				case PrizeType.Gift:
					spriteID = "gift_icon";
					sliceText.text = "Gift";
					break;
			}
			slice.transform.Find("Icon").GetComponent<tk2dSprite>().SetSprite(spriteID);
		}
		
		spinsBar = transform.Find("SpinsBar").GetComponent<ProgressBar>();
		spinsBarTimerText = spinsBar.transform.Find("TimerText").GetComponent<tk2dTextMesh>();
		spinsBarTimerColor = spinsBarTimerText.color;

		state = State.Hidden;
		
		GetComponentInChildren<tk2dUIItem>().OnDown += OnButtonDown;
		GetComponentInChildren<tk2dUIItem>().OnUp += OnButtonUp;

		buttonIcon = transform.Find("button/button_icon").gameObject;

		marker = transform.Find("Marker").gameObject;

		// Bulbs.
		for (int i = 0; i < 10; ++i) {
			// circleBulbs starts with R_9 down to R_0, and the next loop appends L_0 to L_9. This
			// gives the 20-bulb order that the chase in Update walks through.
			circleBulbs.Add(transform.Find(string.Format("bulbs/R_{0}", 9 - i)).GetComponent<PachinkoBulb>());
		}

		for (int i = 0; i < 10; ++i) {
			PachinkoBulb leftBulb = transform.Find("bulbs/L_" + i).GetComponent<PachinkoBulb>();
			PachinkoBulb rightBulb = transform.Find("bulbs/R_" + i).GetComponent<PachinkoBulb>();

			leftBulbs.Add(leftBulb);
			rightBulbs.Add(rightBulb);

			circleBulbs.Add(leftBulb);
		}

		// The index 10 bulbs are kept out of the chase and only flash while in NoSpins.
		leftPanelBulb = transform.Find("bulbs/L_10").GetComponent<PachinkoBulb>();
		rightPanelBulb = transform.Find("bulbs/R_10").GetComponent<PachinkoBulb>();
		goldBonusLabel =transform.Find("GoldBonusLabel").gameObject;
		goldBonusLabel.SetActive(false);
	}

	private void OnButtonDown() {
		// Only do stuff when the button is idle.
		if (state == State.Idle || state == State.NoSpins) {
			buttonDown = true;
			// The press time lets OnButtonUp keep the pressed sprite up for at least 0.15 seconds.
			buttonDownTime = Time.time;
			buttonIcon.GetComponent<tk2dSprite>().SetSprite("roulette_spin_button_pressed");
		}
	}

	private void OnButtonUp() {
		// We check for buttonDown to prevent touches going multiple times.
		if (buttonDown) {
			buttonDown = false;

			// Remaining part of a 0.15 second minimum press: a press held 0.05 seconds gives 0.1,
			// and a longer press gives 0.
			float delay = Mathf.Max(0f, 0.15f - Time.time + buttonDownTime);

			Utils.DelayedCall(transform, delay,
				() => {
					buttonIcon.GetComponent<tk2dSprite>().SetSprite("roulette_spin_button");
				}
			);

			switch (state) {
				case State.NoSpins:
					UIManager.Instance.HideActionBar();
					// A relative -10 degree nudge plays forward and back twice, then the IAP store
					// opens.
					HOTween.To(wheel.transform, 0.2f, new TweenParms().Prop("rotation", new Vector3(0f, 0f, -10f), true).Loops(2, LoopType.YoyoInverse).OnComplete(BuySpins));
					break;
				case State.Idle:
					// The cast truncates and C# % keeps the sign, so -725.3 becomes -5.
					angle = (int)angle % 360;
					state = State.Spinning;
					UIManager.Instance.HideActionBar();
					// Cleared before the request so StartWaitingSpin keeps looping until
					// SpinResultCallback supplies the new reply.
					networkResponse = null;
					StartWaitingSpin();
					// Automatic resource display updates stay off until ResourceUpdateHelper or
					// the failure path turns them back on.
					UIManager.Instance.DisableAutomaticUIUpdates();
					MasterAudio.PlaySoundAndForget("Roulette Loop");

					for (int i = 0; i < blurs.Count; ++i) {
						Color c = blurs[i].GetComponentInChildren<tk2dSprite>().color;
						c.a = 1f;
						HOTween.To(blurs[i].GetComponentInChildren<tk2dSprite>(), 0.5f, new TweenParms()
							.Prop("color", c)
							.Ease(EaseType.EaseOutBack));
					}
					
					// The marker swings to 45 degrees, then oscillates between 45 and 55 with
					// endless loops until StopWithTarget or TurnOff kills its tweens.
					HOTween.To(marker.transform, 0.1f, new TweenParms().Prop("localRotation", new Vector3(0f, 0f, MarkerMaxAngle)));
					HOTween.To(marker.transform, 0.1f, new TweenParms().Prop("localRotation", new Vector3(0f, 0f, MarkerMaxAngle + 10)).Delay(0.1f).Loops(-1, LoopType.YoyoInverse));

					// Restarts the Update bulb chase at the first bulb, from the current time.
					currBulbIndex = 0;
					nextBulbTime = Time.time;

					foreach (var bulb in circleBulbs) {
						HOTween.Kill(bulb);
						bulb.TurnOff();
					}

					// Spend the spins locally.
					--UserState.CurrentPlayer.spinsBalance;
					
					// Update the UI to show the result.
					spinsBar.Value = UserState.CurrentPlayer.spinsBalance;
					
					// Request the spin from the server.
					Singleton<NetworkManager>.Instance.SpinRoulette(SpinResultCallback);
					
					break;
			}
		}
	}
	
	/// <summary>
	/// Only Back is handled; it closes the screen and reports the click.
	/// </summary>
	private void handleActionBarClick(ActionButtonType button) {
		switch (button) {
		case ActionButtonType.Back:
			Dismiss();
			GameOpsUtils.ReportEvent("button_clicked", "button", "back");
			break;
		}
	}
	
	/// <summary>
	/// Greys every sprite and text, then returns the spins bar and its timer text to their normal
	/// colours so the bar stays readable. It also turns off all bulbs and eases the marker back to
	/// 0.
	/// </summary>
	private void TurnOff() {
		foreach (tk2dBaseSprite spriteToTint in GetComponentsInChildren<tk2dBaseSprite>()) {
			spriteToTint.color = Color.gray;
		}
		
		foreach (tk2dTextMesh textMeshToTint in GetComponentsInChildren<tk2dTextMesh>()) {
			textMeshToTint.color = Color.gray;
		}
		
		HideBlurs();
		
		foreach (tk2dBaseSprite spriteToTint in spinsBar.GetComponentsInChildren<tk2dBaseSprite>()) {
			spriteToTint.color = Color.white;
		}
		
		foreach (tk2dTextMesh textMeshToTint in spinsBar.GetComponentsInChildren<tk2dTextMesh>()) {
			textMeshToTint.color = Color.white;
		}
		
		spinsBarTimerText.color = spinsBarTimerColor;
		
		foreach (var bulb in circleBulbs) {
			bulb.TurnOff();
		}

		leftPanelBulb.TurnOff();
		rightPanelBulb.TurnOff();

		HOTween.Kill(marker.transform);
		HOTween.To(marker.transform, 0.3f, new TweenParms().Prop("localRotation", Vector3.zero).Ease(EaseType.EaseOutSine));
	}

	/// <summary>
	/// Undoes the TurnOff tint and turns the bulbs off; the marker is left as it is.
	/// </summary>
	private void TurnOn() {
		foreach (tk2dBaseSprite spriteToTint in GetComponentsInChildren<tk2dBaseSprite>()) {
			spriteToTint.color = Color.white;
		}
		
		foreach (tk2dTextMesh textMeshToTint in GetComponentsInChildren<tk2dTextMesh>()) {
			textMeshToTint.color = Color.white;
		}
		
		HideBlurs();
		
		foreach (tk2dBaseSprite spriteToTint in spinsBar.GetComponentsInChildren<tk2dBaseSprite>()) {
			spriteToTint.color = Color.white;
		}
		
		foreach (tk2dTextMesh textMeshToTint in spinsBar.GetComponentsInChildren<tk2dTextMesh>()) {
			textMeshToTint.color = Color.white;
		}
		
		spinsBarTimerText.color = spinsBarTimerColor;

		foreach (var bulb in circleBulbs) {
			bulb.TurnOff();
		}

		leftPanelBulb.TurnOff();
		rightPanelBulb.TurnOff();
	}

	/// <summary>
	/// Sets each blur sprite's alpha to 0 at once and kills that sprite's running fade tweens, so
	/// an earlier fade-in does not raise it again.
	/// </summary>
	private void HideBlurs() {
		for (int i = 0; i < blurs.Count; ++i) {
			Color blurColor = blurs[i].GetComponentInChildren<tk2dSprite>().color;
			blurColor.a = 0f;
			blurs[i].GetComponentInChildren<tk2dSprite>().color = blurColor;
			HOTween.Kill(blurs[i].GetComponentInChildren<tk2dSprite>());
		}
	}
	
	/// <summary>
	/// State stays Hidden until one of the Idle assignments below, so the button is ignored while
	/// the slots are being relabelled.
	/// </summary>
	public void Show() {
		UIManager.Instance.InitActionBar(handleActionBarClick, false, 1f, ActionButtonType.Back);
				
		UIManager.Instance.ShowResourceBars();

		UIManager.Instance.ShowPopupUnderlay(0.5f);
		
		HOTween.To(transform, 0.5f, new TweenParms().Prop("position", ShowPosition).Delay(0.5f).Ease(EaseType.EaseOutBack).OnComplete(OnShowComplete));

		spinsBar.AnimatedValue = UserState.CurrentPlayer.spinsBalance;

		// With a roulette buff active, the gold slices are relabelled one second in, and Idle
		// waits for that sequence plus one more second. activeRouletteBuff lets SpinCompleted
		// revert the labels once the buff ends.
		if (UserState.CurrentPlayer.HasActiveBuff(BuffType.RouletteMultiplier)) {
			activeRouletteBuff = true;
			Utils.DelayedCall(transform, 1f, 
				() => {
					float duration = UpdateSlots(true, true);

					Utils.DelayedCall(transform, duration + 1f,
						() => {
							state = State.Idle;
							lastIdleTime = Time.time;
							if (UserState.CurrentPlayer.spinsBalance > 0) {
								PlayBulbIdleAnimation(3);
							}
						}
					);
				}
			);
		} else {
			state = State.Idle;
			lastIdleTime = Time.time;
			if (UserState.CurrentPlayer.spinsBalance > 0) {
				PlayBulbIdleAnimation(3);
			}
		}
	}

	private void OnShowComplete(TweenEvent p_callbackData) {
		OnboardingManager.Singleton.OnEnterScreen(ScreenType.Roulette);
	}
	
	/// <summary>
	/// Plays the slot upgrade as a modal popup. It hides the spins bar, moves renderers to the
	/// Modal layer, slides the panel to the origin, then slides it off-screen left duration + 2
	/// seconds later and calls PopPopup when done.
	/// </summary>
	public void ShowUpgrade() {
		spinsBar.gameObject.SetActive(false);

		foreach (tk2dBaseSprite spriteToOrder in GetComponentsInChildren<tk2dBaseSprite>()) {
			spriteToOrder.GetComponent<Renderer>().sortingLayerName = "Modal";
		}
		
		foreach (tk2dTextMesh textMeshToOrder in GetComponentsInChildren<tk2dTextMesh>()) {
			textMeshToOrder.GetComponent<Renderer>().sortingLayerName = "Modal";
		}
		
		HideBlurs();
		
		UIManager.Instance.PushPopup(gameObject, true, null);
		
		HOTween.To(transform, 0.5f, new TweenParms().Prop("position", Vector3.zero).Delay(0.5f).Ease(EaseType.EaseOutBack));
		
		float duration = UpdateSlots(true, true);
		HOTween.To(transform, 0.5f, new TweenParms().Prop("position", Vector3.left * tk2dCamera.Instance.ScreenExtents.width).Delay(duration + 2f).Ease(EaseType.EaseInBack).OnComplete(UIManager.Instance.PopPopup));
	}
	
	/// <summary>
	/// Relabels each gold slice with its base prize times GetBuffedUpgradeValue. It returns the
	/// time after the last slice was scheduled, plus 0.3. With the label and 4 gold slices, the
	/// slices start at 1.0, 1.3, 1.6 and 1.9 seconds and 2.2 is returned. Without playSequence the
	/// texts change at once and 0 or 1 is returned.
	/// </summary>
	private float UpdateSlots(bool playSequence, bool displayLabel) {
		float delay = 0;

		if (displayLabel) {
			goldBonusLabel.transform.localScale = Vector3.zero;
			goldBonusLabel.SetActive(true);
			// The label pops in after 0.5 s, shakes for 2.5 s, shrinks from 1.7 s and is
			// deactivated at 2.6 s.
			HOTween.Punch(goldBonusLabel.transform, 1.2f, new TweenParms().Prop("localScale", Vector3.one).Delay(.5f), 0.5f, 0.2f);
			HOTween.Shake(goldBonusLabel.transform, 2.5f, new TweenParms().Prop("rotation", new Vector3(0f, 0f, 5f)), 1f, 0.15f);
			HOTween.To(goldBonusLabel.transform, 0.5f, new TweenParms().Prop("localScale", Vector3.zero).Ease(EaseType.EaseOutBack).Delay(1.7f));
			Utils.DelayedCall(transform, 2.6f, () => { goldBonusLabel.SetActive(false); });
			delay += 1f;
		}

		for (int i = 0; i < goldSlices.Count; ++i) {
			GameObject slice = goldSlices[i];
			int prizeValue = goldPrizes[i];
			float goldMultiplier = UserState.CurrentPlayer.GetBuffedUpgradeValue(UpgradeType.RouletteMultiplier);
			prizeValue = Mathf.FloorToInt(prizeValue * goldMultiplier);
			tk2dTextMesh textMesh = slice.transform.Find("Text").GetComponent<tk2dTextMesh>();
			
			if (playSequence) {
				Utils.DelayedCall(transform, delay,
							      () => {
									GameObject particles = Resources.Load("Roulette/RouletteUpgradePS") as GameObject;
									particles = Instantiate(particles) as GameObject;
									particles.transform.position = textMesh.transform.position;
									particles.transform.parent = slice.transform;
									particles.GetComponent<ParticleSystem>().Play();
				
									// Fades out over 0.2 s and swaps the text while invisible. It
									// then grows to 1.5x in gold over 0.5 s and returns to white
									// at normal scale over 0.5 s.
									Sequence sequence = new Sequence();
									sequence.Append(HOTween.To(textMesh, 0.2f, new TweenParms().Prop("color", new Color(1f, 1f, 1f, 0f))));
									sequence.AppendCallback(() => { textMesh.text = Utils.NumberToShortString(prizeValue); } );
									sequence.Append(HOTween.To(textMesh, 0.5f, new TweenParms().Prop("color", new Color(1f, 0.77333333f, 0.09777778f)).Prop("scale", new Vector3(1.5f, 1.5f))));
									sequence.Append(HOTween.To(textMesh, 0.5f, new TweenParms().Prop("color", Color.white).Prop("scale", Vector3.one)));
									sequence.Play();
								     });
				
				// Staggers the slices 0.3 seconds apart.
				delay += 0.3f;
			} else {
				textMesh.text = Utils.NumberToShortString(prizeValue);
			}
		}
		
		return delay;
	}
	
	/// <summary>
	/// Stops the store from opening twice. Only the store's close callback resets it.
	/// </summary>
	private bool gemStoreOpen = false;
	
	private void BuySpins() {
		if (!gemStoreOpen) {
			gemStoreOpen = true;
			GameManager.Instance.ShowIAPStore(ProductType.SpinsPack,
				delegate() {
					gemStoreOpen = false;
					UIManager.Instance.ShowActionBar(true, 0.5f);
				});
		}
	}
	
	/// <summary>
	/// Slides to HidePosition and destroys the object when done. The screen switch does not wait
	/// for that tween.
	/// </summary>
	private void Dismiss() {
		UIManager.Instance.DismissActionBar();
		UIManager.Instance.EnableAutomaticUIUpdates();
		UIManager.Instance.HidePopupUnderlay();

		HOTween.To(transform, 0.5f, new TweenParms().Prop("position", HidePosition).Ease(EaseType.EaseInBack).OnComplete(OnHideComplete));

		GameManager.Instance.GoToScreen(ScreenType.IslandView);
	}
	
	private void OnHideComplete() {
		Destroy(gameObject);
	}
	
	private void Update() {
		UpdateRotations();
		
		
		// Seconds until the next refill. The timer shows it only when it is positive and the
		// balance is below spinsMax; otherwise it gets -1.
		int time = UserState.CurrentPlayer.spinsRefillTime - GameState.Instance.EstimatedServerTime;
		spinsBar.TimerValue = (time > 0 && UserState.CurrentPlayer.spinsBalance < GameConfig.Instance.spinsMax ? time : -1);

		// While a spin runs, the bar keeps the value set when the button was released.
		if (state != State.Spinning && state != State.Stopping) {
			spinsBar.Value = UserState.CurrentPlayer.spinsBalance;
		}

		// Idle and NoSpins swap here whenever the balance crosses zero. This covers a spin that
		// leaves 0 and spins bought in the store.
		if (state == State.Idle && UserState.CurrentPlayer.spinsBalance <= 0) {
			state = State.NoSpins;
			lastNoSpinsTime = Time.time;
			TurnOff();
		} else if (state == State.NoSpins && UserState.CurrentPlayer.spinsBalance > 0) {
			state = State.Idle;
			lastIdleTime = Time.time;
			TurnOn();
		}

		// The chase lights at most one bulb per frame, scheduled 0.01 s apart. bulbsFinishing
		// keeps it going after Spinning ends until the index wraps to 0, so the last lap
		// completes.
		if (state == State.Spinning || bulbsFinishing) {
			if (Time.time > nextBulbTime) {
				circleBulbs[currBulbIndex].OnOff(0.1f, 0.3f, 0f);
				currBulbIndex = (currBulbIndex + 1) % circleBulbs.Count;
				nextBulbTime += 0.01f;
				if (currBulbIndex == 0) {
					bulbsFinishing = false;
				}
			}
		}

		// Check if we need to play the idle animation.
		if (state == State.Idle && Time.time > lastIdleTime + 5f) {
			lastIdleTime = Time.time;
			PlayBulbIdleAnimation(3);
		}

		// In NoSpins the two panel bulbs flash every 2.5 seconds.
		if (state == State.NoSpins && Time.time > lastNoSpinsTime + 2.5f) {
			lastNoSpinsTime = Time.time;

			leftPanelBulb.OnOff(0.1f, 0.3f, 1f);
			rightPanelBulb.OnOff(0.1f, 0.3f, 1f);
		}
	}
	
	private bool IsMouseInDragArea() {
		return false;
	}
	
	/// <summary>
	/// Turns from 0 to -360 in 0.3 s and calls itself on completion. Since 0 and -360 look the
	/// same, the wheel turns without a jump. The reply is checked only at each loop end, so it is
	/// handled up to 0.3 s after it arrives, with angle at -360.
	/// </summary>
	private void StartWaitingSpin() {
		if (networkResponse == null) {
			angle = 0f;
			HOTween.Kill(this);
			HOTween.To(this, 0.3f, new TweenParms().Prop("angle", -360).Ease(EaseType.Linear).OnComplete(StartWaitingSpin));
		} else {
			DelayedSpinResultCallback();
		}

	}
	
	/// <summary>
	/// Only stores the reply; all handling waits for the next loop of StartWaitingSpin.
	/// </summary>
	private void SpinResultCallback(NetworkResponse response) {
		networkResponse = response;
	}
	
	private void DelayedSpinResultCallback() {
		MasterAudio.StopAllOfSound("Roulette Loop");
		
		// On failure the wheel resets to 0, the spin deducted locally is given back, the automatic
		// UI updates come back on and the screen goes to NoSpins.
		if (networkResponse.IsSuccessful) {
			MasterAudio.PlaySoundAndForget("Roulette Spin End");
			
			JSONObject prizeObject = networkResponse.ResponseData.GetObject("prize");
			// prizeIndex selects the slice to land on. prizeType and prizeAmount drive the
			// particles and gift handling.
			resultSlotIndex = prizeObject.GetInt("prizeIndex");
			resultSlotType = (PrizeType)Enum.Parse(typeof(PrizeType), prizeObject.GetString("prizeType"));
			resultSlotAmount = prizeObject.GetInt("prizeAmount");

			StopWithTarget();
		} else {
			HOTween.Kill(this);
			angle = 0f;
			UpdateRotations();
			TurnOff();
			++UserState.CurrentPlayer.spinsBalance;
			UIManager.Instance.EnableAutomaticUIUpdates();
			state = State.NoSpins;
			lastNoSpinsTime = Time.time;
			UIManager.Instance.ShowActionBar(true, 0.5f);
			ErrorMessage.Display("Error", networkResponse.FailureReason);
		}
		
		Dictionary<string, object> parameters = new Dictionary<string, object>();
		parameters["success"] = networkResponse.IsSuccessful;
		parameters["reason"] = (networkResponse.IsSuccessful ? string.Empty : networkResponse.FailureReason);
		if (networkResponse.IsSuccessful) {
			// The analytics type and amount come from the local config entry for the index, not
			// from the server's amount.
			parameters["prize_type"] = GameConfig.Instance.roulettePrizes[resultSlotIndex].Obj.GetString("prizeType");
			parameters["prize_amount"] = GameConfig.Instance.roulettePrizes[resultSlotIndex].Obj.GetInt("prizeAmount");
		}
		GameOpsUtils.ReportEvent("spin", parameters);
	}
	
	private void StopWithTarget() {
		// Coming from StartWaitingSpin the angle is -360, which this turns into 0, so the target
		// is measured from a whole turn.
		angle = (int)angle % 360;
		
		// -360 per full spin, plus the centre of the result slice. With 2 spins, 45-degree sectors
		// and index 3 this gives -720 + 157.5 = -562.5, which mod 360 cancels that slice's -157.5
		// placement.
		totalRotation = -360 * numberOfFullSpins + slotSectorAngle * (resultSlotIndex + 0.5f);
		
		HOTween.Kill(this);
		
		// Randomize the stop position.
		float delta1 = UnityEngine.Random.Range(-16f, 16f);
		// delta2 has the sign of delta1 and 75 to 90 percent of its size, so delta1 = 10 gives 7.5
		// to 9. The wheel overshoots by delta1, then settles slightly nearer the slice centre.
		float delta2 = Mathf.Sign(delta1) * UnityEngine.Random.Range(Mathf.Abs(0.75f * delta1), Mathf.Abs(0.9f * delta1));
		
		HOTween.To(this, partOneDuration, new TweenParms()
		           .Prop("angle", totalRotation + delta1)
		           .Ease(EaseType.EaseOutQuint));
		// Starts partOneDuration - 1 seconds in (2 s with the defaults), overlapping the last
		// second of the first tween.
		HOTween.To(this, endTweenTime, new TweenParms()
		           .Prop("angle", totalRotation + delta2)
		           .Ease(EaseType.EaseOutElastic, 0.5f)
		           .Delay(partOneDuration - 1f));
		
		Utils.DelayedCall(transform, partOneDuration - 1f, HighlightPrize);
		
		for (int i = 0; i < blurs.Count; ++i) {
			Color c = blurs[i].GetComponentInChildren<tk2dSprite>().color;
			c.a = 0f;
			HOTween.To(blurs[i].GetComponentInChildren<tk2dSprite>(), 0.3f, new TweenParms().Prop("color", c).Ease(EaseType.EaseOutSine).Delay(0.01f));
		}
		
		// One second in, the marker stops swinging and the state becomes Stopping. This enables
		// the peg check in UpdateRotations and the final bulb lap.
		Utils.DelayedCall(transform, 1f,
			()=>{
				HOTween.Kill(marker.transform);
				HOTween.To(marker.transform, 0.3f, new TweenParms().Prop("localRotation", Vector3.zero).Ease(EaseType.EaseOutSine));
				state = State.Stopping;
				bulbsFinishing = true;
			});

		Utils.DelayedCall(transform, 2f, () => { PlayBulbPrizeAnimation(5); });
	}
	
	/// <summary>
	/// Flashes the result slice's text and punches it up on the Modal sorting layer for 1.4 s
	/// before returning it to the Roulette layer. It flies resource particles to the matching
	/// display and calls SpinPrizeReceived 0.2 s later.
	/// </summary>
	private void HighlightPrize() {
		MasterAudio.PlaySoundAndForget("Roulette Prize");
		
		tk2dTextMesh text = wheel.transform.Find("Slice" + resultSlotIndex).Find("Text").GetComponent<tk2dTextMesh>();
		
		// Four 0.2 s yoyo loops. If Update has switched to NoSpins by the end, TurnOff runs again
		// because this tween may have overwritten the grey tint.
		HOTween.To(text, 0.2f, new TweenParms().Prop("color", new Color(1f, 0.77333333f, 0.09777778f)).Ease(EaseType.EaseOutSine).Loops(4, LoopType.Yoyo).OnComplete(()=>{
			if (state == State.NoSpins) {
				TurnOff();
			}
		}));
		
		float originalTextScale = text.transform.localScale.x;
		float originalTextPosY = text.transform.localPosition.y;
		
		foreach (Renderer renderer in text.GetComponentsInChildren<Renderer>()) {
			renderer.sortingLayerName = "Modal";
		}
		
		float time = 0f;
		HOTween.Punch(text.transform, 0.7f, new TweenParms().Prop("localScale", 1.5f * originalTextScale * Vector3.one), 0.5f, 0.2f);
		HOTween.Punch(text.transform, 0.7f, new TweenParms().Prop("localPosition", (originalTextPosY + 0.5f) * Vector3.up), 0.5f, 0.2f);
		HOTween.Punch(text.transform, 0.7f, new TweenParms().Prop("rotation", Vector3.zero), 0.5f, 0.2f);
		time += 0.9f;
		HOTween.To(text.transform, 0.5f, new TweenParms().Prop("localScale", originalTextScale * Vector3.one).Ease(EaseType.EaseOutBack).Delay(time));
		HOTween.To(text.transform, 0.5f, new TweenParms().Prop("localPosition", originalTextPosY * Vector3.up).Ease(EaseType.EaseOutBack).Delay(time));
		HOTween.To(text.transform, 0.5f, new TweenParms().Prop("localRotation", Vector3.zero).Ease(EaseType.EaseOutBack).Delay(time));
		time += 0.5f;
		
		Utils.DelayedCall(transform, time, () => {
			foreach (Renderer renderer in text.GetComponentsInChildren<Renderer>()) {
				renderer.sortingLayerName = "Roulette";
			}
		});
		
		if (resultSlotType != PrizeType.Gift) {
			
			// Parses the prize type's name as a ResourceType. Spins particles fly to the spins bar
			// instead of the default target.
			ResourceType rType = (ResourceType) Enum.Parse(typeof(ResourceType), resultSlotType.ToString());
			Vector3 targetPosition = UIManager.Instance.GetResourceDefaultTargetPosition(rType);
			if (resultSlotType == PrizeType.Spins) {
				targetPosition = spinsBar.transform.position;
			}
			// The particle count is the amount clamped to 1..10: 250 gives 10 and 0 gives 1.
			ResourceParticleSpawner.SpawnResourceParticles(rType, Mathf.Clamp(resultSlotAmount, 1, 10), wheel.transform.Find("Slice" + resultSlotIndex).Find("Icon").position, targetPosition, 0.0f, 1.0f, 1.0f);
		}
		
		Utils.DelayedCall(transform, 0.2f, SpinPrizeReceived);
	}
	
	/// <summary>
	/// For a gift prize, opens a Gift at the slice icon. ShowOpenGift's callback finishes the spin,
	/// going through the slot upgrade first for a roulette multiplier buff. If no gift opened,
	/// SpinCompleted runs here directly.
	/// </summary>
	private void SpinPrizeReceived() {		
		bool giftOpened = false;
		
		if (resultSlotType == PrizeType.Gift) {
			JSONObject giftObject = networkResponse.ResponseData.GetObject("gift");
			PrizeType giftType = (PrizeType)Enum.Parse(typeof(PrizeType), giftObject.GetString("prizeType"));
			
			Gift gift = (GameObject.Instantiate(Resources.Load("UI/Gift")) as GameObject).GetComponent<Gift>();
			gift.transform.parent = transform;
			gift.Hide();
			gift.transform.position = wheel.transform.Find("Slice" + resultSlotIndex).Find("Icon").position;
			if (giftType == PrizeType.RouletteMultiplierBuff) {
				giftOpened = gift.ShowOpenGift(networkResponse, true, ShowSpinPrizeRouletteUpgrade);
			} else {
				giftOpened = gift.ShowOpenGift(networkResponse, true, SpinCompleted);
			}
		}
		
		if (!giftOpened) {
			SpinCompleted();
		}

		OnboardingManager.Singleton.OnEvent("SpinCompleted");
	}
	
	private bool activeRouletteBuff;
	private GameObject goldBonusLabel;

	/// <summary>
	/// Sets the buff flag so SpinCompleted can revert the labels later, then waits for the upgrade
	/// sequence plus 1 s.
	/// </summary>
	private void ShowSpinPrizeRouletteUpgrade() {
		activeRouletteBuff = true;
		float duration = UpdateSlots(true, true);
		Utils.DelayedCall(transform, duration + 1f, SpinCompleted);
	}
	
	/// <summary>
	/// Snapshots balances, shows the action bar and returns to Idle. If the buff shown on the slots
	/// has ended, it first reruns UpdateSlots without the label so gold prices drop back, and only
	/// goes Idle after that sequence.
	/// </summary>
	private void SpinCompleted() {
		lastGold = UserState.CurrentPlayer.goldBalance;
		lastEnergy = UserState.CurrentPlayer.energyBalance;
		lastGems = UserState.CurrentPlayer.gemsBalance;
		Utils.DelayedCall(transform, 1.5f, ResourceUpdateHelper);
		
		UIManager.Instance.ShowActionBar(true, 0f);
		
		if (activeRouletteBuff && !UserState.CurrentPlayer.HasActiveBuff(BuffType.RouletteMultiplier)) {
			activeRouletteBuff = false;
			Utils.DelayedCall(transform, 1f, 
				() => {
					float duration = UpdateSlots(true, false);
					
					Utils.DelayedCall(transform, duration, 
						() => {
							state = State.Idle;
							lastIdleTime = Time.time;
						}
					);
				}
			);
		} else {
			state = State.Idle;
			lastIdleTime = Time.time;
		}
	}
	
	private void ResourceUpdateHelper() {
		UIManager.Instance.goldDisplay.AnimatedValue = lastGold;
		UIManager.Instance.energyDisplay.AnimatedValue = lastEnergy;
		UIManager.Instance.gemsDisplay.AnimatedValue = lastGems;
		// Automatic updates come back only if no new spin started during the 1.5 s wait.
		if (state == State.Idle || state == State.NoSpins) {
			UIManager.Instance.EnableAutomaticUIUpdates();
		}
	}
	
	/// <summary>
	/// The blurs turn five times as fast as the wheel, in the opposite direction.
	/// </summary>
	private void UpdateRotations() {
		for (int i = 0; i < blurs.Count; ++i) {
			blurs[i].transform.rotation = Quaternion.AngleAxis(-angle * 5f, Vector3.forward);
		}

		wheel.transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

		if (state == State.Stopping) {
			// Offset into the current sector, in (-sector, 0] for negative angles. With 45-degree
			// sectors, -92 gives -2, which is within 5 degrees, so the marker kicks to 45 and back
			// once. The kick rearms when the offset reaches -5 or below.
			float currentPegAngle = (int)angle % slotSectorAngle;
			if (!nearPeg && currentPegAngle > -5f) {
				nearPeg = true;

				HOTween.Kill(marker.transform);
				HOTween.To(marker.transform, 0.3f, new TweenParms().Prop("localRotation", new Vector3(0f, 0f, MarkerMaxAngle)).Ease(EaseType.EaseOutExpo));
				HOTween.To(marker.transform, 0.3f, new TweenParms().Prop("localRotation", Vector3.zero).Ease(EaseType.EaseOutSine).Delay(0.3f));
			}
			if(nearPeg && currentPegAngle <= -5f) {
				nearPeg = false;
			}
		}
	}
	
	#region Bulbs.
	private List<PachinkoBulb> leftBulbs = new List<PachinkoBulb>();
	private List<PachinkoBulb> rightBulbs = new List<PachinkoBulb>();
	private List<PachinkoBulb> circleBulbs = new List<PachinkoBulb>();
	private PachinkoBulb leftPanelBulb;
	private PachinkoBulb rightPanelBulb;

	private int currBulbIndex;
	private float nextBulbTime;
	private bool bulbsFinishing;

	private float lastIdleTime;
	private float lastNoSpinsTime;

	/// <summary>
	/// Runs a light up and down both side columns together, 0.08 s per step. With 10 bulbs per side
	/// and times 3, the index goes 0..9, 8..0, 1..9: 28 steps, the last starting at 2.16 s.
	/// </summary>
	private void PlayBulbIdleAnimation(int times) {
		foreach (var bulb in circleBulbs) {
			HOTween.Kill(bulb);
			bulb.TurnOff();
		}

		int inc = 1;
		float time = 0f;
		int index = 0;
		for (int i = 0; i <= (leftBulbs.Count - 1) * times; ++i) {
			var currLeftBulb = leftBulbs[index];
			var currRightBulb = rightBulbs[index];
			Utils.DelayedCall(currLeftBulb.transform, time,
			() => { currLeftBulb.OnOff(0.1f, 0.3f, 0f); });
			Utils.DelayedCall(currRightBulb.transform, time,
			() => { currRightBulb.OnOff(0.1f, 0.3f, 0f); });

			// The direction flips before stepping at either end, so each end bulb lights once per
			// turn.
			if (index + inc == leftBulbs.Count || index + inc < 0) {
				inc *= -1;
			}

			index += inc;
			time += 0.08f;
		}
	}

	/// <summary>
	/// Cancels running bulb tweens, then flashes all 20 chase bulbs together, with the flashes 0.25
	/// s apart.
	/// </summary>
	private void PlayBulbPrizeAnimation(int times) {
		foreach (var bulb in circleBulbs) {
			HOTween.Kill(bulb);
			bulb.TurnOff();
		}

		float time = 0f;
		for (int i = 0; i < times; ++i) {
			foreach (var bulb in circleBulbs) {
				var currBulb = bulb;
				Utils.DelayedCall(currBulb.transform, time,
				() => { currBulb.OnOff(0.1f, 0.1f, 0f); });
			}

			time += 0.25f;
		}
	}
	#endregion
}
