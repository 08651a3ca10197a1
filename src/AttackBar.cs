/*
 * Runs a timing-bar attack minigame. Awake clones a "Fill" template into one coloured sprite per
 * configured slot, and a looping yoyo tween drives XPos between 0 and 1 while UpdatePosition moves
 * the marker to match. Stop freezes that tween and calls OnBarStop. OnBarStop turns the marker's
 * distance from the centre into a slot, plays feedback, raises AttackValue on the first three
 * stops and notifies the parent RaidManager. AddAttackBonus adds further points one at a time on
 * staggered delayed calls and returns how long they take.
 */
using Holoville.HOTween;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using LoopType = DG.Tweening.LoopType;
using Tweener = DG.Tweening.Tweener;
using System;

public class AttackSlot {
	public int Multiplier;
	public float limit;
	public GameObject slotObj;
}

public class AttackBar : MonoBehaviour {
	public float XPos {
		get;
		set;
	}

	public int SlotValue {
		get;
		set;
	}

	public int AttackValue {
		// Backing field is shown through attackTextMesh, so every assignment, including each tween
		// step, refreshes the on-screen number.
		get {
			return attackValue;
		}

		set {
			this.attackValue = value;
			this.attackTextMesh.text = this.attackValue.ToString();
		}
	}

	public int DefenseValue {
		get {
			return this.defenseValue;
		}
		set {
			this.defenseValue = value;
			// The text mesh is looked up again on every set, because statsRight only exists after
			// Awake has run.
			this.statsRight.transform.Find("StatText").GetComponent<tk2dTextMesh>().text = this.defenseValue.ToString();
		}
	}

	Transform marker;
	GameObject back;
	GameObject frame;
	GameObject statsLeft;
	GameObject statsRight;
	float fillWidth;
	tk2dTextMesh scoreTextMesh;
	tk2dTextMesh attackTextMesh;
	tk2dTextMesh attackBonusTextMesh; // Text for attack points gained
	float markerMinPositionX;
	float markerMaxPositionX;
	float velocity;
	int currDamage;
	float totalSlotLength;
	public tk2dTextMesh userNameText;
	public tk2dTextMesh targetNameText;
	Tweener posTweener;

	List<int> slotValues = new List<int>();
	int attackValue;
	int defenseValue;

	public AnimationCurve curve;

	void Awake() {
		back = transform.Find("Back").gameObject;
		frame = transform.Find("Frame").gameObject;
		GameObject fill = transform.Find("Fill").gameObject;
		// Fill is moved under the frame before its bounds are read and before it is cloned, so
		// every slot shares the frame as parent and the fill's position.
		fill.transform.parent = frame.transform;
		// The marker stops at 95% of the half-width, so fillPercentage in OnBarStop stays below
		// 0.95 and the last slot, whose cumulative share is 1, is always reachable.
		markerMaxPositionX = 0.95f * fill.GetComponent<tk2dSprite>().GetBounds().extents.x;
		fillWidth = fill.GetComponent<tk2dSprite>().GetBounds().size.x;
		markerMinPositionX = -markerMaxPositionX;
		// Make attack bonus text invisible
		transform.Find("StatsLeft/BonusText").localScale = Vector3.zero;

		// Fill
		int sortingOrder = back.GetComponent<tk2dSprite>().SortingOrder + GameConfig.Instance.attackBarConfig.slots.Count;
		int currSortingOrder = sortingOrder;
		totalSlotLength = 0;
		foreach (AttackBarSlotConfig slot in GameConfig.Instance.attackBarConfig.slots) {
			totalSlotLength += slot.length;
		}
		float position = 0;
		foreach (AttackBarSlotConfig slot in GameConfig.Instance.attackBarConfig.slots) {
			position += slot.length;
			GameObject slotObj = Instantiate(fill) as GameObject;
			slotObj.transform.parent = frame.transform;
			slotObj.transform.position = fill.transform.position;
			// Each clone is scaled to its cumulative share of the total length and grows from the
			// centre, so the innermost slot is the shortest. Later, wider clones get lower sorting
			// orders so the narrower ones stay visible on top.
			slotObj.transform.localScale = new Vector3(position / totalSlotLength, slotObj.transform.localScale.y, slotObj.transform.localScale.z);
			slotObj.GetComponent<tk2dSprite>().color = slot.color;
			slotObj.GetComponent<tk2dSprite>().SortingOrder = --currSortingOrder;
		}
		Destroy(fill);

		// Frame
		frame.GetComponent<tk2dSprite>().SortingOrder = ++sortingOrder;
		marker = transform.Find("Frame/Marker");
		marker.GetComponent<tk2dSprite>().SortingOrder = ++sortingOrder;
		scoreTextMesh = transform.Find("Frame/ScoreText").GetComponent<tk2dTextMesh>();
		scoreTextMesh.color = new Color(1, 1, 1, 0);
		scoreTextMesh.SortingOrder = ++sortingOrder;

		//stats
		statsLeft = transform.Find("StatsLeft").gameObject;
		statsRight = transform.Find("StatsRight").gameObject;
		attackTextMesh = statsLeft.transform.Find("StatText").GetComponent<tk2dTextMesh>();
		attackTextMesh.text = "0";
		attackBonusTextMesh = transform.Find("StatsLeft/BonusText").GetComponent<tk2dTextMesh>();
		attackBonusTextMesh.gameObject.SetActive(false);
		userNameText = statsLeft.transform.Find("Name/NameText").GetComponent<tk2dTextMesh>();
		targetNameText = statsRight.transform.Find("Name/NameText").GetComponent<tk2dTextMesh>();

		velocity = GameConfig.Instance.attackBarConfig.velocity;
		// Tweens XPos toward 1 over 1/velocity seconds, reversing forever. OnUpdate pushes every
		// step to the marker.
		posTweener = DOTween.To(() => XPos, x => XPos = x, 1, 1f / velocity)
			.SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo).OnUpdate(UpdatePosition);
		// Jumps to a random time between 0 and 1 second into the loop and plays from there.
		posTweener.Goto(UnityEngine.Random.value, true);
		currDamage = 1;
	}

	void Start() {
		Run();
	}

	public void Run() {
		posTweener.timeScale = 1;
	}

	void UpdatePosition() {
		// Maps XPos linearly, so 0 gives the left limit, 1 the right limit and 0.5 the centre.
		float markerXPos = markerMinPositionX + XPos * (markerMaxPositionX - markerMinPositionX);
		marker.localPosition = new Vector3(markerXPos, marker.localPosition.y, marker.localPosition.z);
	}

	public void Stop() {
		// Setting timeScale to 0 freezes the tween instead of killing it, so Run can resume it by
		// restoring 1.
		posTweener.timeScale = 0;
		OnBarStop();
	}

	void OnBarStop() {
		// Distance from the centre as a fraction of the half-width. For example, a marker at x =
		// 0.3 × fillWidth/2 gives 0.3; with slot lengths 1, 1 and 2 (cumulative 0.25, 0.5 and 1)
		// it lands in the second slot.
		float fillPercentage = Mathf.Abs(2f * marker.localPosition.x / fillWidth);
		float length = 0f;
		int index = 0;
		AttackBarSlotConfig slot = null;
		foreach (AttackBarSlotConfig currSlot in GameConfig.Instance.attackBarConfig.slots) {
			length += currSlot.length;
			if (fillPercentage < length / totalSlotLength) {
				this.SlotValue = currSlot.damage;
				slot = currSlot;
				break;
			}
			index++;
		}
		slotValues.Add(SlotValue);
		// The innermost slot, or any spot closer to the centre than 0.2, counts as a great hit.
		if (index == 0)
			MasterAudio.PlaySoundAndForget("Raid GreatAttack");
		else if (fillPercentage < 0.2f)
			MasterAudio.PlaySoundAndForget("Raid GreatAttack");
		else if (fillPercentage < 0.4f)
			MasterAudio.PlaySoundAndForget("Raid Good");
		else
			MasterAudio.PlaySoundAndForget("Raid Bad");
		scoreTextMesh.text = Mathf.RoundToInt(currDamage * SlotValue).ToString();
		scoreTextMesh.color = new Color(slot.color.r, slot.color.g, slot.color.b, 0);
		// Better hits, nearer the centre, get a bigger pop that lasts longer. For example, f = 0.3
		// gives a scale of 2.2 and a duration of 1.05.
		float scale = (1 - fillPercentage) * 1f + 1.5f;
		float duration = (1 - fillPercentage) * 0.5f + 0.7f;
		Vector3 targetMove = new Vector3(
			scoreTextMesh.transform.localPosition.x, 
			1.5f, 
			scoreTextMesh.transform.localPosition.z
		);
		scoreTextMesh.transform.DOLocalMove(targetMove, 2f * duration, false)
			.SetLoops(2, LoopType.Yoyo).SetEase(Ease.InQuad);
		scoreTextMesh.transform.DOScale(Vector3.one * scale, duration)
			.SetEase(Ease.OutBack).SetLoops(2, LoopType.Yoyo);
		scoreTextMesh.DOColor(slot.color, duration).SetLoops(2, LoopType.Yoyo).SetEase(Ease.InSine);

		if (fillPercentage < 0.6f) {
			float punchRotation = (1 -fillPercentage) * 10f + 5f;
			scoreTextMesh.transform.DOPunchRotation(new Vector3(0, 0, punchRotation), duration, 10, 1.5f);
			// This angle changes sign at f = 0.4. For example, f = 0.3 gives 2.5 and f = 0.5 gives
			// −2.5.
			punchRotation = (1 - fillPercentage / 0.4f) * 10f;
			base.transform.DOPunchRotation(new Vector3(0, 0, punchRotation), duration, 15, 0.3f);
			float punchPosition = (1 - fillPercentage) * 0.4f + 0.2f;
			base.transform.DOPunchPosition(new Vector3(punchPosition, 0), duration, 15, 0.2f)
				.SetRelative();
		}

		// slotValues already holds this stop, so only the first three stops add to AttackValue.
		if (slotValues.Count < 4) {
			DOTween.To(() => AttackValue, x => AttackValue = x, AttackValue + SlotValue, 0.5f)
				.SetEase(Ease.Linear).SetDelay(duration - 0.2f);
			attackTextMesh.transform.DOLocalMoveY(0.1f, 0.3f).SetRelative()
				.SetLoops(2, LoopType.Yoyo).SetEase(Ease.InOutQuad).SetDelay(duration - 0.2f);
		}
		// Runs at once, without waiting for the tweens above to finish.
		base.transform.parent.GetComponent<RaidManager>().AttackLaunchComplete();
	}

	void OnDestroy() {
		posTweener.Kill(false);
		// Also kills the tweens whose target is this component, such as the AttackValue counter.
		DOTween.Kill(this, false);
	}

	public float AddAttackBonus(int bonus) {
		attackBonusTextMesh.gameObject.SetActive(true);
		float waitTime = 1f;
		// Schedules one delayed call per bonus point at 1.0, 1.4, 1.8 … seconds. For example, a
		// bonus of 3 fires at 1.0, 1.4 and 1.8 and returns 2.2; a bonus of 0 only shows the text
		// and returns 1.
		for (int i = 0; i < bonus; i++) {
			Utils.DelayedCall(transform, waitTime, delegate() {
				// Reads AttackValue when the call fires, so each step shows the value the next
				// increment will produce.
				attackBonusTextMesh.text = (AttackValue + 1).ToString();
				attackBonusTextMesh.transform.localScale = new Vector3(5, 5, 1);
				Color transparent = attackBonusTextMesh.color;
				transparent.a = 0;
				attackBonusTextMesh.color = transparent;
				transparent.a = 1;
				attackBonusTextMesh.transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.InExpo);
				attackBonusTextMesh.DOColor(Color.yellow, 0.3f).SetEase(Ease.InExpo).OnComplete(delegate() {
					// Copies the bonus text's starting RGB onto the attack text with full alpha.
					attackTextMesh.color = transparent;
					AttackValue++;
					HOTween.Shake(transform, 0.3f, new TweenParms()
						.Prop("rotation", new Vector3(0, 0, 1)), 2, 0.15f);
					HOTween.Shake(transform, 0.3f, new TweenParms()
						.Prop("position", new Vector3(0.1f, 0), true), 0.1f, 0.12f);
					HOTween.Shake(statsLeft.transform, 0.3f, new TweenParms()
						.Prop("rotation", new Vector3(0, 0, 8)), 2, 0.15f);
					HOTween.Shake(statsLeft.transform, 0.3f, new TweenParms()
						.Prop("position", new Vector3(0.2f, 0), true), 0.1f, 0.12f);
				});
			});
			waitTime += 0.4f;
		}
		return waitTime;
	}
}
